/*
 * Holds one visitor record built from a database row: identity and card fields plus entry and exit
 * times. Both times are parsed from text with DateTime.TryParse, which uses the current culture. A
 * failed parse leaves the property at its default rather than throwing.
 */
using System;
using System.Data;
using System.Text;

namespace Torteto.Model
{
    public class Ziyaretci
    {
        public string ID { get; set; } = "";
        /// <summary>
        /// DateTime.MinValue remains when TARIHSAAT is missing or unparsable.
        /// </summary>
        public DateTime GirisZamani { get; set; } = DateTime.MinValue;
        public DateTime? CikisZamani { get; set; }
        public bool CikisZamaniVar {
            get
            {
                return CikisZamani.HasValue;
            }
        }
        public string TCKimlikNo { get; set; } = "";
        public string AdiSoyadi { get; set; } = "";
        public string GorusecegiKisi { get; set; } = "";
        public string KartNumarasi { get; set; } = "";

        /// <summary>
        /// Internal, so rows can only be turned into visitors from inside this assembly.
        /// </summary>
        internal static Ziyaretci VeritabanindanOlustur(IDataReader Kayit)
        {
            Ziyaretci YapilanZiyaret = new Ziyaretci
            {
                ID = Kayit.GetString("ID", ""),
                TCKimlikNo = Kayit.GetString("TCKIMLIKNO", ""),
                AdiSoyadi = Kayit.GetString("ADISOYADI", ""),
                GorusecegiKisi = Kayit.GetString("GORUSECEGIKISI", ""),
                KartNumarasi = Kayit.GetString("ZIYARETCIKARTINO", ""),
            };
            DateTime girisZamani;
            if(DateTime.TryParse(Kayit.GetString("TARIHSAAT", ""), out girisZamani))
            {
                YapilanZiyaret.GirisZamani = girisZamani;
            }
            DateTime cikisZamani;
            // Null is kept when CIKISTARIHSAAT does not parse, so CikisZamaniVar is false, for
            // example for a visitor whose exit is not yet recorded.
            if(DateTime.TryParse(Kayit.GetString("CIKISTARIHSAAT", ""), out cikisZamani))
            {
                YapilanZiyaret.CikisZamani = cikisZamani;
            }
            return YapilanZiyaret;
        }
    }
}
