/*
 * Holds an institution's SMS provider account, read from a database row without trimming; only the
 * value 1 in SMSSALTERI turns SalterAcik on.
 */
using System;
using System.Data;
using System.Text;

namespace Torteto.Model
{
    public class SMSKullanicisi
    {
        public string KurumID { get; set; } = "";
        public string Firma { get; set; } = "";
        public string Orjinator { get; set; } = "";
        public string KullaniciAdi { get; set; } = "";
        public string Sifre { get; set; } = "";
        public bool SalterAcik { get; set; } = false;
        /// <summary>
        /// This is an exact, case-sensitive match, so any other Firma value, empty included, means
        /// SMS is used.
        /// </summary>
        public bool SMSKullanmayacak => Firma == "kullanmayacak";

        internal static SMSKullanicisi VeritabanindanOlustur(IDataReader Kayit)
        {
            string orjinator = Kayit.GetString("SMSORJIN", "");
            // Drops one leading lowercase x: xABC becomes ABC, and xxABC becomes xABC.
            if (orjinator.StartsWith("x"))
                orjinator = orjinator.Substring(1);

            return new SMSKullanicisi
            {
                KurumID = Kayit.GetString("KURUMID", ""),
                Firma = Kayit.GetString("SMSFIRMA", ""),
                Orjinator = orjinator,
                KullaniciAdi = Kayit.GetString("SMSKULLANICIADI", ""),
                Sifre = Kayit.GetString("SMSSIFRE", ""),
                SalterAcik = Kayit.GetString("SMSSALTERI", "") == "1",
            };
        }
    }
}
