/*
 * Checks the string and enum extensions used for phone numbers, SMS text, Turkish upper-casing and
 * enum descriptions.
 */
using Torteto;
using Torteto.Model;
using Xunit;

namespace Torteto.Tests
{
    public class UzantilarTestleri
    {
        /// <summary>
        /// Numbers reduce to ten digits starting with 5. A 0212 landline, a too-short number and
        /// null each give an empty string.
        /// </summary>
        [Theory]
        [InlineData("0532 123 45 67", "5321234567")]
        [InlineData("+90 (532) 123-4567", "5321234567")]
        [InlineData("5321234567", "5321234567")]
        [InlineData("0212 123 45 67", "")]
        [InlineData("12345", "")]
        [InlineData(null, "")]
        public void TelefonTekBicimeGelir(string Girdi, string Beklenen) => Assert.Equal(Beklenen, Girdi.PhoneNumber());

        [Fact]
        public void SMSMetniVeBuyukHarfTurkceKurallaraUyar()
        {
            // ReplaceForSMS maps Turkish letters to ASCII. ToUpperAll follows Turkish rules, so i
            // becomes İ and ı becomes I.
            Assert.Equal("Ogrenci Cikis SIGIRCIK", "Öğrenci Çıkış ŞIĞIRCIK".ReplaceForSMS());
            Assert.Equal("İSMAİL IŞIK", "ismail ışık".ToUpperAll());
            Assert.Equal("Çıkış", GirisCikisTuru.Cikis.GetDescription());
            // Replace with an array removes each listed string.
            Assert.Equal("x", "rs(x)".Replace(new[] { "rs(", ")" }, ""));
        }
    }
}
