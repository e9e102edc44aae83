/*
 * Message kinds, each with an upper-case display text in a Description attribute.
 */
using System.ComponentModel;

namespace RALROVO.Komut
{
    /// <summary>
    /// No values are set explicitly, so members count up from 0 in the order listed: GIRIS is 0 and
    /// GELMEYENLER_SAATLIYOKLAMA is 8. Inserting a member in the middle shifts the numbers of every
    /// member after it.
    /// </summary>
    public enum MESAJTURU
    {
        [Description("HER GİRİŞ")]
        GIRIS,
        [Description("HER ÇIKIŞ")]
        CIKIS,
        [Description("İZİNLİ GİRİŞ")]
        IZINLIGIRIS,
        [Description("İZİNLİ ÇIKIŞ")]
        IZINLICIKIS,
        [Description("YOKLAMA GECİKENLER")]
        GECIKENLER,
        [Description("YOKLAMA GELMEYENLER")]
        GELMEYENLER,
        [Description("YOKLAMA")]
        YOKLAMA,
        [Description("BİLİNMİYOR")]
        BILINMIYOR,
        [Description("SAATLİ YOKLAMA GELMEYENLER")]
        GELMEYENLER_SAATLIYOKLAMA
    }
}
