namespace RALROVO.Komut
{
    // ISKELET (issue 6)
    internal class VigentKartOkuyucu : KartOkuyucu
    {
        public VigentKartOkuyucu(string port, string comKontrol, string adres) { throw new System.NotImplementedException(); }
        protected override void SeriPortOku() { throw new System.NotImplementedException(); }
        public override void Calistir() { throw new System.NotImplementedException(); }
    }
}
