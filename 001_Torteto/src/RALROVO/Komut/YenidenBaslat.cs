namespace RALROVO.Komut
{
    // ISKELET (issue 6)
    class YenidenBaslat : Komut
    {
        public override void Calistir() { throw new System.NotImplementedException(); }
    }
}
