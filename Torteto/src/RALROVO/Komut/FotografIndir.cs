/*
 * Downloads each person's photo from the server into the local photo folder, counts successes and
 * logs each failure by record number. The constructor turns a comma-separated list of record
 * numbers into a trimmed list. When that list is null, Calistir asks the database for every record
 * number. Veritabani, Uygulama and both path properties must be set before Calistir.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Torteto;

namespace RALROVO.Komut
{
    /// <summary>
    /// Kişilerin fotoğraflarını sunucudaki &lt;kurum&gt;/&lt;kayitNo&gt;.jpg yolundan OgrenciResmiKlasoru'na indirir.
    /// Liste verilmezse (ya da boşsa) rehberdeki herkesinkini indirir.
    /// </summary>
    class FotografIndir : Komut
    {
        public VeritabaniServisi Veritabani { get; set; }
        public Uygulama Uygulama { get; set; }
        public string OgrenciResmiSunucuYolu { get; set; }
        public string OgrenciResmiKlasoru { get; set; }
        private readonly List<string> KayitNolar;

        public FotografIndir(string kayitNolarVirgulle = null)
        {
            // Null or whitespace input gives null, which means everyone. Example: " 12, ,7 " gives
            // ["12", "7"]. An input of only commas gives an empty but non-null list, so the
            // everyone fallback is not taken.
            KayitNolar = string.IsNullOrWhiteSpace(kayitNolarVirgulle) ? null : kayitNolarVirgulle.Split(',').Select(KayitNo => KayitNo.Trim()).Where(KayitNo => KayitNo != "").ToList();
        }

        public override void Calistir()
        {
            var Kisiler = Veritabani.KisiListesi(KayitNolar ?? Veritabani.KayitNolar());
            LogTut($"{Kisiler.Count} kişinin fotoğrafı indirilecek");

            int Indirilen = 0;
            foreach (var Kisi in Kisiler)
            {
                // Kurum, sınıfın '@' öncesinden okunur (SMSGonder gibi); yoksa kişinin kurum id'si.
                string KurumID = Kisi.Sinifi.Contains('@') ? Kisi.Sinifi.Split('@').First() : Kisi.KurumID;
                // The server path is plain concatenation, so OgrenciResmiSunucuYolu must end with
                // a separator. Example: class "5@A" and record 42 give <path>5/42.jpg, saved
                // locally as 42.jpg.
                if (Uygulama.DosyaIndir(OgrenciResmiSunucuYolu + KurumID + "/" + Kisi.KayitNo + ".jpg", Path.Combine(OgrenciResmiKlasoru, Kisi.KayitNo + ".jpg"), true))
                    Indirilen++;
                else
                    LogTut("Fotoğraf indirilemedi: " + Kisi.KayitNo);
            }

            LogTut($"{Indirilen}/{Kisiler.Count} fotoğraf indirildi");
        }
    }
}
