namespace RALROVO.Komut
{
    // ISKELET (issue 6)
    class MonitorAcKapat : Komut
    {
        public MonitorAcKapat(bool ac) { throw new System.NotImplementedException(); }
        public override void Calistir() { throw new System.NotImplementedException(); }
    }
}
