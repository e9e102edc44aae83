/*
 * Tests for Uygulama: reading terminal settings from a small ini file in a temporary folder, and
 * downloading over an existing file when the download fails.
 */
using System.IO;
using Torteto;
using Xunit;

namespace Torteto.Tests
{
    public class UygulamaTestleri
    {
        [Fact]
        public void TerminalIniDortSatiriKarekodGibiOkunur()
        {
            string Klasor = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(Klasor);
            string Yol = Path.Combine(Klasor, "terminal.ini");
            // Line one is a quoted database file path and line two is empty. Then come a quoted
            // terminal number, quoted kurum codes and an unquoted type.
            File.WriteAllText(Yol, "\"/srv/kapi/vtkapi.fdb\"\n\n\"7\"\n\"12,13\"\nPTE\n");

            var Uygulama = new Uygulama(Yol);

            Assert.True(Uygulama.TerminalIniVar);
            // The quotes are stripped, and the database folder is the directory of the path on
            // line one.
            Assert.Equal("/srv/kapi", Uygulama.VeritabaniKlasoru);
            Assert.Equal("7", Uygulama.TerminalNo);
            Assert.Equal("12,13", Uygulama.TerminalKurumKodu);
            Assert.Equal("PTE", Uygulama.TerminalTuru);
            // An ini file that does not exist leaves TerminalTuru null.
            Assert.Null(new Uygulama(Path.Combine(Klasor, "yok.ini")).TerminalTuru);
        }

        [Fact]
        public void DosyaIndirUstuneYazilmayinciVarOlanaDokunmaz()
        {
            string Yol = Path.GetTempFileName();
            File.WriteAllText(Yol, "eski");
            // Port 1 on the loopback address is unreachable. Without overwrite the call still
            // returns true, with overwrite it returns false, and the old content survives both.
            Assert.True(new Uygulama("yok.ini").DosyaIndir("http://127.0.0.1:1/yok", Yol, false));
            Assert.Equal("eski", File.ReadAllText(Yol));
            Assert.False(new Uygulama("yok.ini").DosyaIndir("http://127.0.0.1:1/yok", Yol, true));
            Assert.Equal("eski", File.ReadAllText(Yol));
        }
    }
}
