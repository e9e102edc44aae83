/*
 * Three explicitly numbered values, Ogrenci 0, Personel 1 and Bilinmiyor 2.
 */
namespace Torteto.Model
{
    public enum KisiTuru
    {
        Ogrenci = 0,
        Personel = 1,
        Bilinmiyor = 2
    }
}
