/*
 * Turns one database row about a failed card read into an object. VeritabanindanOlustur copies the
 * text columns, each with an empty-string default, then sets OkunmaZamani only if the ZAMAN column
 * parses as a DateTime.
 */
using System;
using System.Data;
using System.Text;

namespace Torteto.Model
{
    public class GecersizKartOkumaSuresi
    {
        public static GecersizKartOkumaSuresi VeritabanindanOlustur(IDataReader Kayit)
        {
            DateTime kartOkumaZamaniTemp;
            var KartOkumaSuresi = new GecersizKartOkumaSuresi
            {
                ID = Kayit.GetString("ID", ""),
                TerminalNo = Kayit.GetString("TERMINAL", ""),
                KartOkuyucu = Kayit.GetString("KARTOKUYUCU", ""),
                KartID = Kayit.GetString("KARTID", ""),
                OkumaSuresi = Kayit.GetString("SURE", ""),
                BasarisizlikSebebi = Kayit.GetString("SEBEP", ""),
            };

            if (DateTime.TryParse(Kayit.GetString("ZAMAN", ""), out kartOkumaZamaniTemp))
                KartOkumaSuresi.OkunmaZamani = kartOkumaZamaniTemp;

            return KartOkumaSuresi;
        }

        public string ID { get; set; } = "";
        public string TerminalNo { get; set; } = "";
        public string KartOkuyucu { get; set; } = "";
        public string KartID { get; set; } = "";
        /// <summary>
        /// This starts at DateTime.MinValue rather than null, so a row whose ZAMAN fails to parse
        /// yields MinValue, not null.
        /// </summary>
        public DateTime? OkunmaZamani { get; set; } = DateTime.MinValue;
        public string OkumaSuresi { get; set; } = "";
        public string BasarisizlikSebebi { get; set; } = "";
    }
}
