using Torteto;
namespace RALROVO.Komut
{
    // ISKELET (issue 6)
    class ServisProgramiGuncelle : Komut
    {
        public ServisProgramiGuncelle(string programAdi, SunucuServisi sunucu, BilgisayarServisi bilgisayar) { throw new System.NotImplementedException(); }
        public override void Calistir() { throw new System.NotImplementedException(); }
    }
}
