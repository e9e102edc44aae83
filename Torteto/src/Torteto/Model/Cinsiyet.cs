/*
 * Three explicitly numbered values, Erkek 0, Kiz 1 and Bilinmiyor 2, so reordering the members
 * leaves their numbers unchanged.
 */
namespace Torteto.Model
{
    public enum Cinsiyet
    {
        Erkek = 0,
        Kiz = 1,
        Bilinmiyor = 2
    }
}
