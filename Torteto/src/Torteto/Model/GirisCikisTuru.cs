/*
 * Two values, Giris 0 and Cikis 1. Each carries a display Description and an EnumMember value,
 * which data-contract serialization writes instead of the member name.
 */
using System.Runtime.Serialization;
using System.ComponentModel;
namespace Torteto.Model
{
    public enum GirisCikisTuru
    {
        [Description("Giriş")]
        [EnumMember(Value = "Giriş")]
        Giris = 0,
        [Description("Çıkış")]
        [EnumMember(Value = "Çıkış")]
        Cikis = 1,
    }
}
