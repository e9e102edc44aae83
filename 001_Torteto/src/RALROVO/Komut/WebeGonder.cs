using Torteto;
namespace RALROVO.Komut
{
    // ISKELET (issue 6/8)
    class WebeGonder : Komut
    {
        public WebeGonder(string kurumKodu, string terminalTuru, VeritabaniServisi veritabani, SunucuServisi sunucu) { throw new System.NotImplementedException(); }
        public override void Calistir() { throw new System.NotImplementedException(); }
    }
}
