/*
 * Represents a leave record read from a database row, using public fields instead of properties.
 * VeritabanindanOlustur fills ID, KayitNo, KurumID and the type, then joins each date column with
 * its time column and parses them. A failed parse leaves that bound null.
 */
using System;
using System.Data;
using System.Text;

namespace Torteto.Model
{
    public class Izin
    {
        public string ID;
        public string KurumID;
        public string KayitNo;
        public DateTime? BaslangicZamani;
        public DateTime? BitisZamani;
        public IzinTuru Turu;
        public bool BaslangicZamaniVar => BaslangicZamani != null;
        public bool BitisZamaniVar => BitisZamani != null;
        public bool KurumIDVar => !string.IsNullOrEmpty(KurumID) && !string.IsNullOrWhiteSpace(KurumID);
        public bool EvciIzni => Turu == IzinTuru.Evci;
        /// <summary>
        /// These four accessors throw when the matching time is null; test BaslangicZamaniVar or
        /// BitisZamaniVar before reading them.
        /// </summary>
        public DateTime BaslangicTarihi => BaslangicZamani.Value.Date;
        public TimeSpan BaslangicSaati => BaslangicZamani.Value.TimeOfDay;
        public DateTime BitisTarihi => BitisZamani.Value.Date;
        public TimeSpan BitisSaati => BitisZamani.Value.TimeOfDay;

        internal static Izin VeritabanindanOlustur(IDataReader Kayit)
        {
            DateTime baslangicZamaniTemp, bitisZamaniTemp;
            var Izin = new Izin
            {
                ID = Kayit.GetString("ID", ""),
                KayitNo = Kayit.GetString("KAYITNO", ""),
                KurumID = Kayit.GetString("KURUMID", ""),
                Turu = Kayit.GetString("TURU", "") == "evci" ? IzinTuru.Evci : IzinTuru.Izin,
            };

            if (DateTime.TryParse(Kayit.GetString("BASLANGICTARIH", "") + " " + Kayit.GetString("BASLANGICSAAT", ""), out baslangicZamaniTemp))
                Izin.BaslangicZamani = baslangicZamaniTemp;

            if (DateTime.TryParse(Kayit.GetString("BITISTARIH", "") + " " + Kayit.GetString("BITISSAAT", ""), out bitisZamaniTemp))
                Izin.BitisZamani = bitisZamaniTemp;

            return Izin;
        }
    }
}
