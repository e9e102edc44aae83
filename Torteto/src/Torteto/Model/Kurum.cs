/*
 * Holds an institution's settings: its identity, whether it works with cards or fingerprints, its
 * SMS credentials, and which entry and exit SMS messages to send with their texts.
 * VeritabanindanOlustur reads one row, trims every text column it reads directly and treats only 1
 * as true for flags. It builds the nested SMS credentials from the same row. The synchronisation
 * time stays null unless its column parses.
 */
using System;
using System.Data;
using System.Text;

namespace Torteto.Model
{
    public class Kurum
    {
        public string KurumID { get; set; } = "";
        public string KurumAdi { get; set; } = "";
        public string Il { get; set; } = "";
        public string Ilce { get; set; } = "";
        public string KBMKurumKodu { get; set; } = "";
        public bool KartIleCalis { get; set; } = false;
        public bool ParmakIziIleCalis { get; set; } = false;
        /// <summary>
        /// This is a public field, not a property; the factory replaces this empty instance with
        /// one built from the current row.
        /// </summary>
        public SMSKullanicisi SMSBilgileri = new SMSKullanicisi();
        public bool SMSTumuneGonder { get; set; } = false;
        public bool SMSAlmazlaraGonder { get; set; } = false;
        public bool IzinliGirisSMSGonder { get; set; } = false;
        public bool IzinliCikisSMSGonder { get; set; } = false;
        public bool HerGirisSMSGonder { get; set; } = false;
        public bool HerCikisSMSGonder { get; set; } = false;
        public bool PersonelHerGirisSMSGonder { get; set; } = false;
        public bool PersonelHerCikisSMSGonder { get; set; } = false;
        /// <summary>
        /// Null unless KBMSENKRONIZASYONZAMANI parses; KBMSenkronizasyonZamaniVar reports which
        /// case holds.
        /// </summary>
        public DateTime? KBMSenkronizasyonZamani { get; set; } = null;
        public bool KartIDYetkisi { get; set; } = false;
        /// <summary>
        /// SMS body texts are stored as read and trimmed; the entry-permit, exit-permit,
        /// every-entry, every-exit and staff variants each pair with the Gonder flag of the same
        /// name.
        /// </summary>
        public string IzinliGirisSMSIcerigi { get; set; } = "";
        public string IzinliCikisSMSIcerigi { get; set; } = "";
        public string HerGirisSMSIcerigi { get; set; } = "";
        public string HerCikisSMSIcerigi { get; set; } = "";
        public string PersonelHerGirisSMSIcerigi { get; set; } = "";
        public string PersonelHerCikisSMSIcerigi { get; set; } = "";
        public bool KBMSenkronizasyonZamaniVar => KBMSenkronizasyonZamani != null;

        internal static Kurum VeritabanindanOlustur(IDataReader Kayit)
        {
            DateTime kbmSenkronizasyonZamani;

            var Kurum = new Kurum
            {
                KurumID = Kayit.GetString("KURUMID", "").Trim(),
                KurumAdi = Kayit.GetString("OKULADI", "").Trim(),
                Il = Kayit.GetString("IL", "").Trim(),
                Ilce = Kayit.GetString("ILCE", "").Trim(),
                KBMKurumKodu = Kayit.GetString("KBMKURUMKODU", "").Trim(),
                KartIleCalis = Kayit.GetString("KARTILECALIS", "").Trim() == "1",
                ParmakIziIleCalis = Kayit.GetString("PARMAKIZIILECALIS", "").Trim() == "1",
                SMSBilgileri = SMSKullanicisi.VeritabanindanOlustur(Kayit),
                SMSTumuneGonder = Kayit.GetString("SMSTUMUNEGONDER", "").Trim() == "1",
                SMSAlmazlaraGonder = Kayit.GetString("SMSALMAZLARADAGONDER", "").Trim() == "1",
                HerGirisSMSGonder = Kayit.GetString("HERGIRISTESMS", "").Trim() == "1",
                HerCikisSMSGonder = Kayit.GetString("HERCIKISTASMS", "").Trim() == "1",
                IzinliGirisSMSGonder = Kayit.GetString("IZINLIGIRISSMSGONDER", "").Trim() == "1",
                IzinliCikisSMSGonder = Kayit.GetString("IZINLICIKISSMSGONDER", "").Trim() == "1",
                PersonelHerGirisSMSGonder = Kayit.GetString("PERSONELHERGIRISTESMS", "").Trim() == "1",
                PersonelHerCikisSMSGonder = Kayit.GetString("PERSONELHERCIKISTASMS", "").Trim() == "1",
                HerGirisSMSIcerigi = Kayit.GetString("HERGIRISSMSICERIK", "").Trim(),
                HerCikisSMSIcerigi = Kayit.GetString("HERCIKISSMSICERIK", "").Trim(),
                IzinliGirisSMSIcerigi = Kayit.GetString("IZINLIGIRISSMSICERIK", "").Trim(),
                IzinliCikisSMSIcerigi = Kayit.GetString("IZINLICIKISSMSICERIK", "").Trim(),
                PersonelHerGirisSMSIcerigi = Kayit.GetString("PERSONELHERGIRISTESMSICERIK", "").Trim(),
                PersonelHerCikisSMSIcerigi = Kayit.GetString("PERSONELHERCIKISTASMSICERIK", "").Trim(),
                KartIDYetkisi = Kayit.GetString("KARTIDYETKISI", "").Trim() == "1"
            };

            if (DateTime.TryParse(Kayit.GetString("KBMSENKRONIZASYONZAMANI", "").Trim(), out kbmSenkronizasyonZamani))
                Kurum.KBMSenkronizasyonZamani = kbmSenkronizasyonZamani;

            // This runs after the initializer so the nested credentials carry the trimmed KurumID.
            // SMSKullanicisi reads KURUMID without trimming, so without this step the two values
            // could differ by surrounding whitespace.
            Kurum.SMSBilgileri.KurumID = Kurum.KurumID;

            return Kurum;
        }
    }
}
