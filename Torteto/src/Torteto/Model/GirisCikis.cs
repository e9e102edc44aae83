/*
 * Represents one entry or exit movement, built from a database row by VeritabanindanOlustur and
 * mapped to snake_case JSON names by Newtonsoft.Json attributes. The factory fills the string
 * columns and derives the direction, then parses three time columns. Each time that fails to parse
 * keeps its default: MinValue for HareketZamani and null for the two nullable times. The computed
 * properties split these times into date and time-of-day parts.
 */
using Newtonsoft.Json;
using System;
using System.Data;
using System.Text;

namespace Torteto.Model
{
    public class GirisCikis
    {
        [JsonProperty(PropertyName = "hareket_resmi_var")]
        public bool HareketResmiVar { get; set; } = false;
        public DateTime? GondermeZamani { get; set; }
        public DateTime? KontrolZamani { get; set; }

        [JsonProperty(PropertyName = "hareket_turu")]
        public GirisCikisTuru HareketTuru { get; set; }

        public bool Giris => HareketTuru == GirisCikisTuru.Giris;

        /// <summary>
        /// True for any ID except the empty string, so a whitespace-only ID counts as present.
        /// </summary>
        public bool GirisCikisIDVar => ID != "";

        /// <summary>
        /// False for a null, empty or whitespace-only KurumID.
        /// </summary>
        public bool KurumIDVar => !string.IsNullOrEmpty(KurumID) && !string.IsNullOrWhiteSpace(KurumID);
        public bool GondermeZamaniVar => GondermeZamani != null;
        public DateTime HareketTarihi => HareketZamani.Date;
        public TimeSpan HareketSaati => HareketZamani.TimeOfDay;
        /// <summary>
        /// Both send-time parts are null when GondermeZamani is null, so callers need no separate
        /// check before reading them.
        /// </summary>
        public DateTime? GondermeTarihi => GondermeZamaniVar ? GondermeZamani.Value.Date : (DateTime?)null;
        public TimeSpan? GondermeSaati => GondermeZamaniVar ? GondermeZamani.Value.TimeOfDay : (TimeSpan?)null;

        public static GirisCikis VeritabanindanOlustur(IDataReader Kayit)
        {
            DateTime tarihSaatTemp, gondermeZamaniTemp, kontrolZamaniTemp;
            var GirisCikis = new GirisCikis
            {
                ID = Kayit.GetString("ID", ""),
                KurumID = Kayit.GetString("KURUMID", ""),
                KayitNo = Kayit.GetString("KAYITNO", ""),
                HareketZamani = DateTime.MinValue,
                YoklamaAdi = Kayit.GetString("YOKLAMAADI", ""),
                TerminalNo = Kayit.GetString("TERMINALNO", ""),
                HareketKaynagi = Kayit.GetString("HAREKETKAYNAGI", ""),
                KartOkuyucu = Kayit.GetString("KARTOKUYUCU", ""),
                OkumaSuresi = Kayit.GetString("OKUMASURESI", ""),
                HareketTuru = Kayit.GetString("GIRISCIKIS", "") == "Giriş" ? GirisCikisTuru.Giris : GirisCikisTuru.Cikis
            };

            // Date and time sit in separate columns and are joined with a space before parsing. If
            // either part is unusable the parse fails and HareketZamani stays MinValue.
            if (DateTime.TryParse(Kayit.GetString("TARIH", "") + " " + Kayit.GetString("SAAT", ""), out tarihSaatTemp))
                GirisCikis.HareketZamani = tarihSaatTemp;

            if (DateTime.TryParse(Kayit.GetString("GONDERMEZAMANI", ""), out gondermeZamaniTemp))
                GirisCikis.GondermeZamani = gondermeZamaniTemp;

            if (DateTime.TryParse(Kayit.GetString("KONTROLZAMANI", ""), out kontrolZamaniTemp))
                GirisCikis.KontrolZamani = kontrolZamaniTemp;

            return GirisCikis;
        }

        [JsonProperty(PropertyName = "id")]
        public string ID { get; set; } = "";

        [JsonProperty(PropertyName = "kurum_id")]
        public string KurumID { get; set; } = "";

        [JsonProperty(PropertyName = "rehber_id")]
        public string KayitNo { get; set; } = "";

        [JsonProperty(PropertyName = "terminal_no")]
        public string TerminalNo { get; set; } = "";

        [JsonProperty(PropertyName = "yoklama_adi")]
        public string YoklamaAdi { get; set; } = "";

        [JsonProperty(PropertyName = "hareket_kaynagi")]
        public string HareketKaynagi { get; set; } = "";

        [JsonProperty(PropertyName = "okuyucu_no")]
        public string KartOkuyucu { get; set; } = "";

        [JsonProperty(PropertyName = "okuma_suresi")]
        public string OkumaSuresi { get; set; } = "";
        
        /// <summary>
        /// This also feeds HareketTarihi and HareketSaati, which return MinValue's date and a zero
        /// time when no time was parsed.
        /// </summary>
        [JsonProperty(PropertyName = "zaman")]
        public DateTime HareketZamani { get; set; } = DateTime.MinValue;
    }
}
