/*
 * Builds a fingerprint read timing record from one database row. It copies the text columns and
 * sets OkunmaZamani only when ZAMAN parses as a DateTime.
 */
using System;
using System.Data;
using System.Text;

namespace Torteto.Model
{
    public class ParmakIziOkumaSuresi
    {
        public static ParmakIziOkumaSuresi VeritabanindanOlustur(IDataReader Kayit)
        {
            DateTime ParmakIziOkumaZamaniTemp;
            var ParmakIziOkumaSuresi = new ParmakIziOkumaSuresi
            {
                ID = Kayit.GetString("ID", ""),
                TerminalNo = Kayit.GetString("TERMINAL", ""),
                ParmakIziOkuyucu = Kayit.GetString("PARMAKIZIOKUYUCU", ""),
                KayitNO = Kayit.GetString("KAYITID", ""),
                OkumaSuresi = Kayit.GetString("SURE", "")
            };

            if (DateTime.TryParse(Kayit.GetString("ZAMAN", ""), out ParmakIziOkumaZamaniTemp))
                ParmakIziOkumaSuresi.OkunmaZamani = ParmakIziOkumaZamaniTemp;

            return ParmakIziOkumaSuresi;
        }

        public string ID { get; set; } = "";
        public string TerminalNo { get; set; } = "";
        public string ParmakIziOkuyucu { get; set; } = "";
        public string KayitNO { get; set; } = "";
        /// <summary>
        /// Defaults to DateTime.MinValue, not null, so a failed ZAMAN parse leaves MinValue.
        /// </summary>
        public DateTime? OkunmaZamani { get; set; } = DateTime.MinValue;
        public string OkumaSuresi { get; set; } = "";
    }
}
