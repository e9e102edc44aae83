using System;
using Torteto;
namespace RALROVO.Komut
{
    // ISKELET (issue 6/7)
    class BildirimGonder : Komut
    {
        public SunucuServisi Sunucu { get; set; }
        public VeritabaniServisi Veritabani { get; set; }
        public Uygulama Uygulama { get; set; }
        public BildirimGonder(MESAJTURU mesajTuru, string yoklamaId, string kisiId, TimeSpan? gecikme) { throw new NotImplementedException(); }
        public override void Calistir() { throw new NotImplementedException(); }
    }
}
