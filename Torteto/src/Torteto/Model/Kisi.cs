/*
 * Holds a student or staff record with parent phones, SMS preferences and last movement details,
 * built from one database row. VeritabanindanOlustur trims every text column and treats only 1 as
 * true for flags. The factory does not set Cinsiyeti, so it keeps Bilinmiyor. Computed properties
 * decode stored codes such as SMS opt-in values and a combined day-and-name text for the last
 * missed roll call.
 */
using System;
using System.Data;
using System.Text;

namespace Torteto.Model
{
    public class Kisi
    {
        public bool Yatili { get; set; } = false;
        public bool OzelIzinKarti { get; set; } = false;
        public bool HerGiristeSMS { get; set; } = false;
        public bool HerCikistaSMS { get; set; } = false;
        public string KayitNo { get; set; } = "";
        public string Adi { get; set; } = "";
        public string Soyadi { get; set; } = "";
        public string Numarasi { get; set; } = "";
        public string KurumID { get; set; } = "";
        public string KartID { get; set; } = "";
        public string GeciciKartID { get; set; } = "";
        public string Sinifi { get; set; } = "";
        public Cinsiyet Cinsiyeti { get; set; } = Cinsiyet.Bilinmiyor;
        public KisiTuru Turu { get; set; } = KisiTuru.Bilinmiyor;
        public GirisCikisTuru SonHareketYonu { get; set; } = GirisCikisTuru.Giris;
        public TimeSpan? SonHareketZamani { get; set; } = null;
        public string Veli { get; set; } = "";
        public string BabaCeptelefonu { get; set; } = "";
        /// <summary>
        /// The values 1 and 2 both count as receiving SMS in the SMSAlir properties; other codes,
        /// including this default 0, do not.
        /// </summary>
        public string BabaSMSGonder { get; set; } = "0";
        public string AnneCeptelefonu { get; set; } = "";
        public string AnneSMSGonder { get; set; } = "0";
        public string UcuncuSahisYakinlik { get; set; } = "Diğer";
        public string UcuncuSahisCeptelefonu { get; set; } = "";
        public string UcuncuSahisSMSGonder { get; set; } = "0";
        public string SonHareketMuafiyeti { get; set; } = "";
        public string SonKatilmadigiYoklama { get; set; } = "";
        public bool OkuldanAyrilan => Sinifi.Contains("OKULDAN_AYRILANLAR");
        public bool AnneSMSAlir => AnneSMSGonder == "1" || AnneSMSGonder == "2";
        public bool BabaSMSAlir => BabaSMSGonder == "1" || BabaSMSGonder == "2";
        public bool UcuncuSahisSMSAlir => UcuncuSahisSMSGonder == "1" || UcuncuSahisSMSGonder == "2";
        public bool Ogrenci => Turu == KisiTuru.Ogrenci;
        public bool Personel => Turu == KisiTuru.Personel;
        /// <summary>
        /// Expects a fixed 10-character day prefix followed by the roll call name, so more than 10
        /// characters means a name is present.
        /// </summary>
        public bool SonKatilmadigiYoklamaVar => SonKatilmadigiYoklama.Length > 10;
        /// <summary>
        /// Throws for strings shorter than 10 characters, and exactly 10 characters gives an empty
        /// name; for a 15-character value it returns the last 5.
        /// </summary>
        public string SonKatilmadigiYoklamaAdi => SonKatilmadigiYoklama.Substring(10);
        /// <summary>
        /// Parses the first 10 characters and returns null when they are not a date, but throws
        /// when the string is shorter than 10.
        /// </summary>
        public DateTime? SonKatilmadigiYoklamaGunu { get { if (DateTime.TryParse(SonKatilmadigiYoklama.Substring(0, 10), out var zaman)) return zaman; return null; } }

        public static Kisi VeritabanindanOlustur(IDataReader Kayit)
        {
            TimeSpan sonHareketZamaniTemp;

            var Kisi = new Kisi
            {
                KayitNo = Kayit.GetString("KAYITNO", "").Trim(),
                Adi = Kayit.GetString("ADI", "").Trim(),
                Soyadi = Kayit.GetString("SOYADI", "").Trim(),
                AnneCeptelefonu = Kayit.GetString("VELI2CEPTEL", "").Trim(),
                AnneSMSGonder = Kayit.GetString("VELI2SMSGONDER", "").Trim(),
                BabaCeptelefonu = Kayit.GetString("VELI1CEPTEL", "").Trim(),
                BabaSMSGonder = Kayit.GetString("VELI1SMSGONDER", "").Trim(),
                GeciciKartID = Kayit.GetString("GECICIKARTID", "").Trim(),
                HerGiristeSMS = Kayit.GetString("HERGIRISTESMS", "").Trim() == "1",
                HerCikistaSMS = Kayit.GetString("HERCIKISTASMS", "").Trim() == "1",
                KartID = Kayit.GetString("KARTID", "").Trim(),
                Numarasi = Kayit.GetString("OGRENCINO", "").Trim(),
                Sinifi = Kayit.GetString("SINIFI", "").Trim(),
                SonHareketMuafiyeti = Kayit.GetString("SONHAREKETMUAFIYETI", "").Trim(),
                SonKatilmadigiYoklama = Kayit.GetString("SONGELMEDIGIYOKLAMA", "").Trim(),
                Turu = Kayit.GetString("KAYITTURU", "").Trim() == "ogrenci" ? KisiTuru.Ogrenci : KisiTuru.Personel,
                OzelIzinKarti = Kayit.GetString("OZELIZINKARTI", "").Trim() == "1",
                UcuncuSahisCeptelefonu = Kayit.GetString("VELI3CEPTEL", "").Trim(),
                UcuncuSahisYakinlik = Kayit.GetString("VELI3YAKINLIK", "").Trim(),
                UcuncuSahisSMSGonder = Kayit.GetString("VELI3SMSGONDER", "").Trim(),
                Veli = Kayit.GetString("VELI", "").Trim(),
                Yatili = Kayit.GetString("YATILI", "").Trim() == "1",
                SonHareketYonu = Kayit.GetString("SONHAREKETYONU", "").Trim() == "GİRİŞ" ? GirisCikisTuru.Giris : GirisCikisTuru.Cikis
            };

            // Stored as a time of day, for example 08:30 parses to 8 hours 30 minutes; unparsable
            // text leaves SonHareketZamani null.
            if (TimeSpan.TryParse(Kayit.GetString("SONHAREKETZAMANI", "").Trim(), out sonHareketZamaniTemp))
                Kisi.SonHareketZamani = sonHareketZamaniTemp;

            return Kisi;
        }
    }
}
