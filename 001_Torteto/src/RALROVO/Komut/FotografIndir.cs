using Torteto;
namespace RALROVO.Komut
{
    // ISKELET (issue 6/8)
    class FotografIndir : Komut
    {
        public VeritabaniServisi Veritabani { get; set; }
        public Uygulama Uygulama { get; set; }
        public string OgrenciResmiSunucuYolu { get; set; }
        public string OgrenciResmiKlasoru { get; set; }
        public FotografIndir(string kayitNolar = null) { throw new System.NotImplementedException(); }
        public override void Calistir() { throw new System.NotImplementedException(); }
    }
}
