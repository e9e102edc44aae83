/*
 * Holds one roll-call definition built from a database row. VeritabanindanOlustur reads each
 * column by name as text. Flag columns become true only when the text is exactly "1". Numeric and
 * time columns are parsed with TryParse, so unparsable text leaves the property at its
 * initializer. The computed properties then classify the definition from these raw values: its
 * YoklamaTuru group, its target group, and whether optional times or limits are present.
 */
using System;
using System.Data;
using System.Text;

namespace Torteto.Model
{
    public class Yoklama
    {
        public string ID { get; set; } = "";
        public string YoklamaAdi { get; set; } = "";
        public string GecerliTerminaller { get; set; } = "";
        /// <summary>
        /// Null means no start time was stored or it failed to parse; BaslangicSaatiVar reports
        /// this.
        /// </summary>
        public TimeSpan? BaslangicSaati { get; set; }
        /// <summary>
        /// Unlike the start time this is not nullable, so a missing or unparsable end time reads as
        /// TimeSpan.Zero, indistinguishable from midnight.
        /// </summary>
        public TimeSpan BitisSaati { get; set; } = TimeSpan.Zero;
        public string GonderilecekGrup { get; set; } = "";
        public bool GelmeyenSMSGonder { get; set; }
        public bool GecikenSMSGonder { get; set; }
        public string MesajGelmeyen { get; set; } = "";
        public string MesajGeciken { get; set; } = "";
        /// <summary>
        /// G1 to G7 are seven independent flags, each read from the column of the same name.
        /// </summary>
        public bool G1 { get; set; }
        public bool G2 { get; set; }
        public bool G3 { get; set; }
        public bool G4 { get; set; }
        public bool G5 { get; set; }
        public bool G6 { get; set; }
        public bool G7 { get; set; }
        public bool OGunGelmeyeneSMSGitmesin { get; set; }
        /// <summary>
        /// The default KapiYoklama (1) falls into neither YurtYoklamasi nor PansiyonYoklamasi.
        /// </summary>
        public YoklamaTuru Turu { get; set; } = YoklamaTuru.KapiYoklama;
        public bool EvciIzni { get; set; }
        /// <summary>
        /// Zero or negative counts as not set, per EvciBaslangicSaatiVar and EvciBitisSaatiVar.
        /// </summary>
        public int EvciBaslangici { get; set; }
        public int EvciBitisi { get; set; }
        /// <summary>
        /// Only a positive value counts as a block; SMSEngeliVar is false for 0 and for negatives.
        /// </summary>
        public int SMSEngeli { get; set; }
        
        /// <summary>
        /// True only for YoklamaTuru values 8, 9 and 10; the personnel types and KapiYoklama are
        /// excluded.
        /// </summary>
        public bool YurtYoklamasi
        {
            get
            {
                return (this.Turu == YoklamaTuru.YurtKizYoklama) || (this.Turu == YoklamaTuru.YurtErkekYoklama) || (this.Turu == YoklamaTuru.YurtOrtakYoklama);
            }
        }
        /// <summary>
        /// True only for YoklamaTuru values 5, 6 and 7, despite those members being named Kapi.
        /// </summary>
        public bool PansiyonYoklamasi
        {
            get
            {
                return (this.Turu == YoklamaTuru.KapiErkekYoklama) || (this.Turu == YoklamaTuru.KapiKizYoklama) || (this.Turu == YoklamaTuru.KapiOrtakYoklama);
            }
        }
        public bool SMSEngeliVar
        {
            get
            {
                return (this.SMSEngeli > 0) ? true : false;
            }
        }
        public bool BaslangicSaatiVar
        {
            get
            {
                return 
                    this.BaslangicSaati.HasValue;
            }
        }
        public bool EvciBaslangicSaatiVar
        {
            get
            {
                return
                    this.EvciBaslangici > 0;
            }
        }
        public bool EvciBitisSaatiVar
        {
            get
            {
                return
                    this.EvciBitisi > 0;
            }
        }

        /// <summary>
        /// Matches only the exact text "1". With the default empty string, or any other value, both
        /// this and DisaridakilereGonder are false.
        /// </summary>
        public bool IceridekilereGonder
        {
            get {
                return (this.GonderilecekGrup == "1") ? true : false;
            }
        }
        public bool DisaridakilereGonder
        {
            get
            {
                return (this.GonderilecekGrup == "0") ? true : false;
            }
        }

        /// <summary>
        /// Turu is never read from the row, so every built instance keeps the KapiYoklama default.
        /// </summary>
        public static Yoklama VeritabanindanOlustur(IDataReader Kayit)
        {
            Yoklama olusanYoklama = new Yoklama
            {
                ID = Kayit.GetString("ID", ""),
                YoklamaAdi = Kayit.GetString("YOKLAMAADI", ""),
                MesajGelmeyen = Kayit.GetString("MESAJGELMEYEN", ""),
                MesajGeciken = Kayit.GetString("MESAJGECIKEN", ""),
                GonderilecekGrup = Kayit.GetString("GONDERILECEKGRUP", ""),
                GecerliTerminaller = Kayit.GetString("GECERLITERMINALLER", ""),
                GelmeyenSMSGonder = (Kayit.GetString("GELMEYENSMSGONDER", "") == "1") ? true : false,
                GecikenSMSGonder = (Kayit.GetString("GECIKENSMSGONDER", "") == "1") ? true : false,
                OGunGelmeyeneSMSGitmesin = (Kayit.GetString("OGUNGELMEYENESMSGITMESIN", "") == "1") ? true : false,
                EvciIzni = (Kayit.GetString("EVCIIZNI", "") == "1") ? true : false,
                G1 = (Kayit.GetString("G1", "") == "1") ? true : false,
                G2 = (Kayit.GetString("G2", "") == "1") ? true : false,
                G3 = (Kayit.GetString("G3", "") == "1") ? true : false,
                G4 = (Kayit.GetString("G4", "") == "1") ? true : false,
                G5 = (Kayit.GetString("G5", "") == "1") ? true : false,
                G6 = (Kayit.GetString("G6", "") == "1") ? true : false,
                G7 = (Kayit.GetString("G7", "") == "1") ? true : false,
            };
            // If SMSENGELI is not an integer, for example "abc", the property stays 0 and
            // SMSEngeliVar is false.
            int SMSEngeli = 0;
            if (int.TryParse(Kayit.GetString("SMSENGELI", "0"), out SMSEngeli))
            {
                olusanYoklama.SMSEngeli = SMSEngeli;
            }
            TimeSpan kayitBasSaati;
            // For example "08:30" becomes 8 hours 30 minutes; empty or bad text leaves
            // BaslangicSaati null.
            if (TimeSpan.TryParse(Kayit.GetString("BASLANGIC", ""), out kayitBasSaati))
            {
                olusanYoklama.BaslangicSaati = kayitBasSaati;
            }

            TimeSpan kayitBitSaati;
            if (TimeSpan.TryParse(Kayit.GetString("BITIS", ""),out kayitBitSaati))
            {
                olusanYoklama.BitisSaati = kayitBitSaati;
            }

            int evBaslangic;
            // EvciBaslangici is set only when the column parses, so a parsed "0" and a failed
            // parse both leave it at 0.
            if(int.TryParse(Kayit.GetString("EVCIBASLANGIC", ""), out evBaslangic)){
                olusanYoklama.EvciBaslangici = evBaslangic;
            }

            int evBitis;
            if(int.TryParse(Kayit.GetString("EVCIBITIS", ""), out evBitis))
            {
                olusanYoklama.EvciBitisi = evBitis;
            }
            return olusanYoklama;
        }
    }
}
