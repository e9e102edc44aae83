/*
 * Holds one named setting as text: its name, its value and a description.
 */
namespace Torteto.Model
{
    public class Parametre
    {
        public string Adi { get; set; } = "";
        public string Degeri { get; set; } = "";
        public string Aciklama { get; set; } = "";
    }
}
