/*
 * Internal enum listing three card reader kinds, numbered 0 to 2, each with a display text in a
 * Description attribute.
 */
using System.ComponentModel;
namespace RALROVO.Komut
{
    internal enum KartOkuyucuTuru {
        [Description("USB Mifare")]
        MIFARE = 0, 
        [Description("USB Proximity")]
        PROXIMITY = 1, 
        [Description("USB Vigent")]
        VIGENT = 2,
    }
}
