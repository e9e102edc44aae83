/*
 * Runs ralrovo.exe's hareket-resmi-cek and hareket-resmi-kontrolu commands in a fresh
 * ProgramKlasoru set up for terminal 770 and institution 77001. Klasor must be called first: it
 * overwrites terminal 770's camera settings in vtkapi's terminalayarlari, writes terminal.ini and
 * copies the face cascade file. Results are read back from the pictures in vt/HareketResimleri,
 * from the program log, and from the hareketresmiistekleri rows in merkez. Every call of Klasor
 * replaces the same terminal 770 row, so these tests rely on the "Sistem" collection, which xUnit
 * does not run in parallel with itself.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using MySqlConnector;
using Xunit;

namespace Torteto.Tests
{
    /// <summary>
    /// hareket-resmi-cek (kamera stand-in'i, kur.sh başlatır) ve hareket-resmi-kontrolu (sunucu ve kapı programı stand-in'leri).
    /// </summary>
    [Collection("Sistem")]
    public class HareketResmiTestleri
    {
        const int TerminalNo = 770;
        const string KurumKodu = "77001";
        static readonly string Kok = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", ".."));

        static object Sql(string Veritabani, string Komut, params object[] Degerler)
        {
            using (var B = new MySqlConnection($"Server=localhost;Database={Veritabani};User ID=ralrovo;Password=ralrovo"))
            {
                B.Open();
                var K = new MySqlCommand(Komut, B);
                for (int i = 0; i < Degerler.Length; i++) K.Parameters.AddWithValue("@p" + i, Degerler[i]);
                return K.ExecuteScalar();
            }
        }

        /// <summary>Terminal 770'in program klasörü; kameraları kamera stand-in'ine (ya da verilen porta) bakar.</summary>
        static ProgramKlasoru Klasor(bool Kullan, string GirisPortu, string CikisPortu)
        {
            // Camera user names and passwords are encrypted with the same key as the program's
            // settings, because the program stores them in that form.
            var Kripto = new KriptoServisi(Ayarlar.SifrelemeAnahtari);
            // A null port gives an empty JSON object, so that camera has no address at all, which
            // is the case the direction 2 check below uses.
            Func<string, string> Kamera = Port => Port == null ? "{}" : $"{{\"ip\":\"127.0.0.1\",\"port\":\"{Port}\",\"kullanici_adi\":\"{Kripto.Sifrele("admin")}\",\"sifre\":\"{Kripto.Sifrele("kamera123")}\"}}";
            // REPLACE overwrites any earlier row for terminal 770. bool.ToString gives "True" or
            // "False", so it is lowered to make valid JSON.
            Sql("vtkapi", "REPLACE INTO terminalayarlari (TERMINALNO, HAREKET_KAMERASI, LOGLAR) VALUES (@p0, @p1, 1)", TerminalNo,
                $"{{\"hareket_kamerasi_kullan\":{Kullan.ToString().ToLower()},\"resmi_bulaniklastir\":true,\"giris_kamerasi\":{Kamera(GirisPortu)},\"cikis_kamerasi\":{Kamera(CikisPortu)}}}");
            var Sonuc = new ProgramKlasoru();
            // terminal.ini holds four lines: the quoted database path, the quoted terminal number,
            // the quoted institution code and the unquoted terminal type KT.
            File.WriteAllText(Path.Combine(Sonuc.Yol, "terminal.ini"), $"\"{Path.Combine(Sonuc.Yol, "vt", "vtkapi.fdb")}\"\n\"{TerminalNo}\"\n\"{KurumKodu}\"\nKT\n");
            string Cascade = Path.Combine(Sonuc.Yol, "cascade");
            Directory.CreateDirectory(Cascade);
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "cascade", "frontalface_default.xml"), Path.Combine(Cascade, "frontalface_default.xml"));
            return Sonuc;
        }

        [Fact]
        public void GirisResmiCekilirYuzBulaniklasirTarihVeYonYazilir()
        {
            // Both cameras point at port 8554. Arguments 77, 2026-12-13_08-30-12 and direction 1
            // must produce 20261213_083012_77_1.jpg, which is the date and time without separators
            // followed by the person and the direction.
            using (var K = Klasor(true, "8554", "8554"))
            {
                Assert.Equal(0, K.Ralrovo("hareket-resmi-cek 77 2026-12-13_08-30-12 1"));
                using (var Resim = new Bitmap(Path.Combine(K.Yol, "vt", "HareketResimleri", "20261213_083012_77_1.jpg")))
                {
                    Assert.Equal(1024, Resim.Width);
                    // resim.svg'nin sol gözü (592,320; koyu gri 30) 1024 genişlikte (473,256): bulanıkta açılır
                    Assert.True(Resim.GetPixel(473, 256).R > 55, "göz bulanıklaşmadı");
                    // Counts bright green pixels in a 430 by 40 band near the bottom edge (x 50 to
                    // 479, rows Height-80 to Height-41), which is 17200 pixels. More than 1000
                    // must match.
                    int Yesil = 0;
                    for (int x = 50; x < 480; x++)
                        for (int y = Resim.Height - 80; y < Resim.Height - 40; y++)
                        {
                            var Renk = Resim.GetPixel(x, y);
                            if (Renk.G > 180 && Renk.R < 120 && Renk.B < 140) Yesil++;
                        }
                    Assert.True(Yesil > 1000, "yeşil yazı yok: " + Yesil);
                }
            }
        }

        [Fact]
        public void KameraKapaliPasifYaDaAcilamazsaResimYok()
        {
            // The three cases are: camera use switched off; direction 2 while the exit camera is
            // empty; and port 1, where the camera cannot be opened. Each must still exit with 0
            // and log its own line.
            foreach (var (Kullan, Giris, Yon, Satir) in new[] {
                (false, "8554", "1", "Giriş kamerası aktif değil"),
                (true, "8554", "2", "Çıkış kamerası aktif değil"),
                (true, "1", "1", "Resim çekmek için hareket kamerası açılamadı") })
                using (var K = Klasor(Kullan, Giris, null))
                {
                    Assert.Equal(0, K.Ralrovo("hareket-resmi-cek 77 2026-12-13_08-30-12 " + Yon));
                    Assert.Contains(Satir, K.Log);
                    string Klasoru = Path.Combine(K.Yol, "vt", "HareketResimleri");
                    // Passes when the picture folder is missing or when it holds no files.
                    Assert.False(Directory.Exists(Klasoru) && Directory.GetFiles(Klasoru).Any());
                }
        }

        [Fact]
        public void IstenenResimlerYuklenirDonguKapiProgramiDuruncaBiter()
        {
            // The institution code maps to an identical id. Old requests are deleted, then three
            // are inserted, and the third repeats the first, so both rows for 77 must get a file
            // name.
            Sql("merkez", "REPLACE INTO kurumkodlari (KURUMKODU, KURUMID) VALUES (@p0, @p0)", KurumKodu);
            Sql("merkez", "DELETE FROM hareketresmiistekleri WHERE KURUMID = @p0", KurumKodu);
            Sql("merkez", "INSERT INTO hareketresmiistekleri (KURUMID, TERMINALTURU, RehberId, Zaman, Hareket) VALUES (@p0, 'KT', 77, '2026-12-13 08:30:12', 'Giriş'), (@p0, 'KT', 78, '2026-12-13 08:31:00', 'Çıkış'), (@p0, 'KT', 77, '2026-12-13 08:30:12', 'Giriş')", KurumKodu);
            string Kapi = Path.Combine(Kok, "stubs", "kapi", "kapi.sh");
            using (var K = Klasor(true, "8554", "8554"))
            {
                string Resimler = Path.Combine(K.Yol, "vt", "HareketResimleri");
                Directory.CreateDirectory(Resimler);
                // These files hold short text, not JPEG data; the test checks only the names
                // written back to Dosya.
                File.WriteAllText(Path.Combine(Resimler, "20261213_083012_77_1.jpg"), "giris");
                File.WriteAllText(Path.Combine(Resimler, "20261213_083100_78_1.jpg"), "ters yon");
                ProgramKlasoru.Calistir("bash", Kapi + " baslat", K.Yol, null);
                using (var Islem = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(K.Yol, "ralrovo.exe") + "\" hareket-resmi-kontrolu") { UseShellExecute = false, WorkingDirectory = K.Yol }))
                {
                    try
                    {
                        // A NULL Dosya column comes back as DBNull, and "as string" turns both
                        // that and a missing row into null.
                        Func<int, string> Dosya = No => Sql("merkez", "SELECT Dosya FROM hareketresmiistekleri WHERE KURUMID = @p0 AND RehberId = @p1", KurumKodu, No) as string;
                        // Polls every 500 ms, for at most 60 tries (30 s), until both people have
                        // a file name.
                        for (int i = 0; i < 60 && (Dosya(77) == null || Dosya(78) == null); i++) Thread.Sleep(500);
                        Assert.Equal("20261213_083012_77_1.jpg", Dosya(77));
                        Assert.Equal("20261213_083100_78_1.jpg", Dosya(78));
                        // Aynı resmin ikinci isteği de cevaplanır.
                        for (int i = 0; i < 20 && Convert.ToInt64(Sql("merkez", "SELECT COUNT(*) FROM hareketresmiistekleri WHERE KURUMID = @p0 AND Dosya IS NULL", KurumKodu)) > 0; i++) Thread.Sleep(500);
                        Assert.Equal(0L, Convert.ToInt64(Sql("merkez", "SELECT COUNT(*) FROM hareketresmiistekleri WHERE KURUMID = @p0 AND Dosya IS NULL", KurumKodu)));
                        // The loop must still be running while the door program is running.
                        Assert.False(Islem.HasExited);
                    }
                    finally
                    {
                        // Stopping the door program in finally ends the ralrovo loop even when an
                        // assertion above fails. Without it, the process would keep running.
                        ProgramKlasoru.Calistir("bash", Kapi + " durdur", K.Yol, null);
                    }
                    // After the door program stops, ralrovo gets 15 s to exit and must log that
                    // the door program is not running.
                    Assert.True(Islem.WaitForExit(15000), "kapı programı durunca döngü bitmedi");
                    Assert.Contains("KapıKontrol programı çalışmıyor", K.Log);
                }
            }
        }
    }
}
