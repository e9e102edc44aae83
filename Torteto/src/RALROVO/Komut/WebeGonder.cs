/*
 * Sends the movements the local database still holds as unsent. Only when the server call succeeds
 * is that same list marked as sent; on failure nothing is marked and the same rows go again on the
 * next run. The server inserts with INSERT IGNORE, so resending rows it already has does not store
 * them twice.
 */
using Torteto;

namespace RALROVO.Komut
{
    /// <summary>
    /// Sunucuya henüz gönderilmemiş giriş-çıkış hareketlerini gönderir ve gönderilmiş olarak işaretler.
    /// </summary>
    class WebeGonder : Komut
    {
        readonly string KurumKodu;
        readonly string TerminalTuru;
        readonly VeritabaniServisi Veritabani;
        readonly SunucuServisi Sunucu;

        public WebeGonder(string kurumKodu, string terminalTuru, VeritabaniServisi veritabani, SunucuServisi sunucu)
        {
            KurumKodu = kurumKodu;
            TerminalTuru = terminalTuru;
            Veritabani = veritabani;
            Sunucu = sunucu;
        }

        public override void Calistir()
        {
            var Hareketler = Veritabani.GonderilmemisHareketler();
            if (Hareketler.Count == 0)
            {
                LogTut("Gönderilecek hareket yok");
                return;
            }

            if (!Sunucu.HareketleriGonder(KurumKodu, TerminalTuru, Hareketler))
            {
                LogTut("Hareketler gönderilemedi at line");
                return;
            }

            Veritabani.GonderildiIsaretle(Hareketler);
            LogTut($"{Hareketler.Count} hareket gönderildi");
        }
    }
}
