/*
 * Holds up to four fingerprint templates as text for one record.
 */
namespace Torteto.Model
{
    public class ParmakIzi
    {
        public string KayitNo { get; set; } = "";
        public string ParmakIzi1 { get; set; } = "";
        public string ParmakIzi2 { get; set; } = "";
        public string ParmakIzi3 { get; set; } = "";
        public string ParmakIzi4 { get; set; } = "";
        /// <summary>
        /// Any template longer than 100 characters counts; shorter or empty ones are treated as
        /// absent.
        /// </summary>
        public bool ParmakIziVarMi => ParmakIzi1.Length > 100 || ParmakIzi2.Length > 100 || ParmakIzi3.Length > 100 || ParmakIzi4.Length > 100;
    }
}
