using System.ComponentModel;

namespace Torteto.Model
{
    /// <summary>
    /// The numbers are persisted, so they must not be renumbered. The Description strings are short
    /// labels; KapiYoklama's label is empty, and it is the default Turu of a Yoklama.
    /// </summary>
    public enum YoklamaTuru: int
    {
        [Description("Personel")]PersonelYoklama = 0,
        [Description("")]KapiYoklama = 1,
        [Description("Personel PTE")]PersonelErkekYoklama = 2,
        [Description("Personel PTK")]PersonelKizYoklama = 3,
        [Description("Personel PTEK")]PersonelOrtakYoklama = 4,
        [Description("PTE")]KapiErkekYoklama = 5,
        [Description("PTK")]KapiKizYoklama = 6,
        [Description("PTEK")]KapiOrtakYoklama = 7,
        [Description("E")]YurtErkekYoklama = 8,
        [Description("K")]YurtKizYoklama = 9,
        [Description("EK")]YurtOrtakYoklama = 10
    }
}
