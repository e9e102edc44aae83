/*
 * Builds a status report for this terminal, sends it to the server, and then asks the server for a
 * pending computer command for this machine. Error counts come from the command's own log under
 * "ralrovo" and from TPLog under "tp". The disk serial and MAC address are read once and reused
 * for both server calls, so the status row and the command lookup use the same identity. TPLog
 * must be set before Calistir for its errors to be counted.
 */
using System.Collections.Generic;
using Torteto;

namespace RALROVO.Komut
{
    /// <summary>
    /// Terminalin durumunu (kimlik, disk seri no, MAC, açılış bilgisi, bugünkü log hata sayıları,
    /// karekod.exe'nin kaydettiği hatalar) sunucuya gönderir, ardından bekleyen bilgisayar komutunu alır.
    /// </summary>
    class DurumGonder : Komut
    {
        public ILog TPLog { get; set; }
        readonly string KurumKodu;
        readonly string TerminalNo;
        readonly string TerminalTuru;
        readonly bool Acilis;
        readonly BilgisayarServisi Bilgisayar;
        readonly VeritabaniServisi Veritabani;
        readonly SunucuServisi Sunucu;

        public DurumGonder(string kurumKodu, string terminalNo, string terminalTuru, bool acilis, BilgisayarServisi bilgisayar, VeritabaniServisi veritabani, SunucuServisi sunucu, Uygulama uygulama)
        {
            KurumKodu = kurumKodu;
            TerminalNo = terminalNo;
            TerminalTuru = terminalTuru;
            Acilis = acilis;
            Bilgisayar = bilgisayar;
            Veritabani = veritabani;
            Sunucu = sunucu;
        }

        public override void Calistir()
        {
            // A log that is not assigned leaves its key out of the dictionary instead of adding a
            // zero.
            var HataSayilari = new Dictionary<string, int>();
            if (Log != null)
                HataSayilari["ralrovo"] = Log.HataSayisi();
            if (TPLog != null)
                HataSayilari["tp"] = TPLog.HataSayisi();

            string HDDSeriNo = Bilgisayar.HDDSeriNo(), MACAdresi = Bilgisayar.MACAdresi();
            bool Gonderildi = Sunucu.DurumBilgisiGonder(KurumKodu, TerminalNo, TerminalTuru, HDDSeriNo, MACAdresi, Acilis, HataSayilari, Veritabani.HatalariOku(TerminalNo));
            LogTut(Gonderildi ? "Durum gönderildi" : "Durum gönderilemedi at line");

            // This runs even when the status was not sent. BilgisayarKomutuGetir catches its own
            // errors, and its result is ignored here.
            Sunucu.BilgisayarKomutuGetir(HDDSeriNo, MACAdresi);
        }
    }
}
