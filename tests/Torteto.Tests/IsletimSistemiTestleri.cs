/*
 * Runs ralrovo.exe's monitor, restart and kartokuyucu commands in a fresh ProgramKlasoru. It
 * checks the Windows calls they record, the registry file that Mono writes, and the log. The last
 * test builds a VigentKartOkuyucu by reflection and compares its read command bytes for two
 * addresses.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using Xunit;

namespace Torteto.Tests
{
    // Windows komutları, Windows ana makinesinin stand-in'i (Pencereler klasörü, kayit.txt, cmd) üzerinde.
    [Collection("Sistem")]
    public class IsletimSistemiTestleri
    {
        [Fact]
        public void MonitorVeYenidenBaslatmaWindowsCagrilariOlarakKaydedilir()
        {
            using (var Klasor = new ProgramKlasoru())
            {
                Assert.Equal(0, Klasor.Ralrovo("monitor on"));
                Assert.Equal(0, Klasor.Ralrovo("monitor off"));
                Assert.Equal(0, Klasor.Ralrovo("restart"));
                // The restart's cmd line may be recorded after Ralrovo returns, so the test waits
                // up to 5 s (50 tries of 100 ms) before asserting.
                for (int i = 0; i < 50 && !Klasor.Kayit.Contains("cmd "); i++) Thread.Sleep(100);

                Assert.Contains("mouse_event dwFlags=1 dx=0 dy=1 dwData=0", Klasor.Kayit);
                Assert.Contains("Msg=0x112 wParam=0xF170 lParam=2", Klasor.Kayit);
                Assert.Contains("cmd /C shutdown /r /t 3", Klasor.Kayit);
                Assert.Contains("Monitör kapatıldı", Klasor.Log);
            }
        }

        [Fact]
        public void KartOkuyucuPencereKutusunuBulurPortDurumunuKitapligaYazarKcStIleBiter()
        {
            using (var Klasor = new ProgramKlasoru())
            {
                // MONO_IOMAP=all lets Mono resolve Windows-style paths regardless of case and
                // slashes. HOME is set to the folder so that Mono's registry emulation writes
                // under its .mono directory, which is read at Kitaplik.
                var Ortam = new Dictionary<string, string> { ["MONO_IOMAP"] = "all", ["HOME"] = Klasor.Yol };
                string Pencere = Path.Combine(Klasor.Yol, "Pencereler", "KKKARTOKUYUCU");
                Directory.CreateDirectory(Pencere);
                foreach (var Kutu in new[] { "1", "2", "3" }) File.WriteAllText(Path.Combine(Pencere, Kutu), "");

                // The kartokuyucu command keeps running until kc.st appears. The timer creates
                // that file after 2.5 s so the Ralrovo call below can return.
                var Durdur = new Timer(_ => File.WriteAllText(Path.Combine(Klasor.Yol, "kc.st"), ""), null, 2500, Timeout.Infinite);
                Assert.Equal(0, Klasor.Ralrovo("kartokuyucu COM5 MIFARE 3", Ortam: Ortam));
                Durdur.Dispose();

                string Kitaplik = Path.Combine(Klasor.Yol, ".mono", "registry", "CurrentUser", "software", "vb and vba program settings", "kapikontrolterminali", "comport", "values.xml");
                var Degerler = XDocument.Load(Kitaplik).Root.Elements("value").ToDictionary(D => (string)D.Attribute("name"), D => D.Value);
                // Box 3's port status must be "0", and A3 must hold a time in dd.MM.yyyy HH:mm:ss
                // format from the last minute.
                Assert.Equal("0", Degerler["3"]);
                Assert.True(DateTime.Now - DateTime.ParseExact(Degerler["A3"], "dd.MM.yyyy HH:mm:ss", null) < TimeSpan.FromMinutes(1));
                Assert.Contains("kc.st dosyası görüldü", Klasor.Log);

                // Metin kutusu olmayan alt pencereler (klasörler) sayılmaz: iki kutulu pencerede 3. kutu yok.
                File.Delete(Path.Combine(Pencere, "3"));
                foreach (var Cerceve in new[] { "3", "4" }) Directory.CreateDirectory(Path.Combine(Pencere, Cerceve));
                Assert.Equal(0, Klasor.Ralrovo("kartokuyucu COM5 MIFARE 3", Ortam: Ortam));
                Assert.Contains("Kartokuyucu pencere işaretçisi bulunamadı [3]", Klasor.Log);

                // kc.st and the whole window are removed, so the VIGENT run with box 2 and address
                // 150 cannot find its window.
                File.Delete(Path.Combine(Klasor.Yol, "kc.st"));
                Directory.Delete(Pencere, true);
                Assert.Equal(0, Klasor.Ralrovo("kartokuyucu COM5 VIGENT 2 150", Ortam: Ortam));
                Assert.Contains("Kartokuyucu pencere işaretçisi bulunamadı [2]", Klasor.Log);
            }
        }

        [Fact]
        public void VigentOkumaKomutuAdresiVeXorKontrolunuTasir()
        {
            Func<string, byte[]> OkumaKomutu = Adres =>
            {
                // VigentKartOkuyucu's constructor is not public and okumaKomutu is a private field
                // of its base type, so both are reached by reflection with the arguments port, "1"
                // and address.
                var Tur = Assembly.Load("ralrovo").GetType("RALROVO.Komut.VigentKartOkuyucu");
                var Okuyucu = Activator.CreateInstance(Tur, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { "COM5", "1", Adres }, null);
                return (byte[])Tur.BaseType.GetField("okumaKomutu", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Okuyucu);
            };

            // The third byte equals the address (0x96 is 150 and 0x98 is 152). The byte before the
            // closing 0x03 changes along with it.
            Assert.Equal(new byte[] { 0x02, 0xff, 0x96, 0x04, 0x0b, 0x36, 0x34, 0x03 }, OkumaKomutu("150"));
            Assert.Equal(new byte[] { 0x02, 0xff, 0x98, 0x04, 0x0b, 0x36, 0x41, 0x03 }, OkumaKomutu("152"));
        }
    }
}
