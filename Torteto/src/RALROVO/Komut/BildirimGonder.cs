using System;
using System.Linq;
using System.Threading;
using Torteto;

namespace RALROVO.Komut
{
    /// <summary>
    /// SMS'in yanında çalışan ek komut: isteğe bağlı gecikmeden sonra bildirimi (tür, yoklama, kişi,
    /// terminal, kurum) sunucuya verir.
    /// </summary>
    class BildirimGonder : Komut
    {
        public SunucuServisi Sunucu { get; set; }
        public VeritabaniServisi Veritabani { get; set; }
        public Uygulama Uygulama { get; set; }
        readonly MESAJTURU MesajTuru;
        readonly string YoklamaId;
        readonly string KisiId;
        readonly TimeSpan? Gecikme;

        public BildirimGonder(MESAJTURU mesajTuru, string yoklamaId, string kisiId, TimeSpan? gecikme)
        {
            MesajTuru = mesajTuru;
            YoklamaId = yoklamaId;
            KisiId = kisiId;
            Gecikme = gecikme;
        }

        public override void Calistir()
        {
            if (Gecikme != null)
                Thread.Sleep(Gecikme.Value);

            // Kurum, kişinin sınıfının '@' öncesinden okunur; kişi yoksa terminalin kurum kodu.
            var Kisi = KisiId == null ? null : Veritabani.KisiBul(KisiId);
            string KurumKodu = Kisi != null && Kisi.Sinifi.Contains('@') ? Kisi.Sinifi.Split('@').First() : Uygulama.TerminalKurumKodu;

            bool Gonderildi = Sunucu.BildirimGonder(MesajTuru.ToString(), YoklamaId, KisiId, Uygulama.TerminalNo, KurumKodu);
            LogTut(Gonderildi ? "Bildirim gönderildi: " + MesajTuru : "Bildirim gönderilemedi at line: " + MesajTuru);
        }
    }
}
