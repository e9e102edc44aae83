using Torteto;
namespace RALROVO.Komut
{
    // ISKELET (issue 6/10)
    class DurumGonder : Komut
    {
        public ILog TPLog { get; set; }
        public DurumGonder(string kurumKodu, string terminalNo, string terminalTuru, bool acilis, BilgisayarServisi bilgisayar, VeritabaniServisi veritabani, SunucuServisi sunucu, Uygulama uygulama) { throw new System.NotImplementedException(); }
        public override void Calistir() { throw new System.NotImplementedException(); }
    }
}
