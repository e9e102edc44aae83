/*
 * Two explicitly numbered values, Izin 0 and Evci 1.
 */
namespace Torteto.Model
{
    public enum IzinTuru
    {
        Izin = 0,
        Evci = 1
    }
}
