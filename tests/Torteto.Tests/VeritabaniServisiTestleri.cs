/*
 * Tests VeritabaniServisi against its own MySQL database, built from the shipped vtkapi.sql schema
 * once per test process. The lazy Kuruldu setup finds the schema by walking up from the test
 * binaries and recreates the database as root through the mysql command-line client. Every
 * constructor forces that setup before connecting the service. Tests then write through the
 * service and read tables back with Sorgu, which flattens each row to a pipe-joined string so
 * expectations stay short. Tables are reset only where a test clears them itself, and each test
 * uses its own record numbers.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using MySqlConnector;
using Torteto.Model;
using Xunit;

namespace Torteto.Tests
{
    // Kendi veritabanında (vtkapi_test, gönderilen şemadan) çalışır; tabloları boşaltır.
    [Collection("Sistem")]
    public class VeritabaniServisiTestleri
    {
        const string Vt = "vtkapi_test";
        /// <summary>
        /// Lazy runs the drop-and-create at most once per process, however many test instances are
        /// built. A failed assertion inside the factory is cached and rethrown on every later
        /// access.
        /// </summary>
        static readonly Lazy<bool> Kuruldu = new Lazy<bool>(() =>
        {
            // Climbs parent folders until one holds Torteto/sql/vtkapi.sql. At the root
            // GetDirectoryName returns null and Path.Combine throws, so a missing schema ends in
            // an exception, not an endless loop.
            string Klasor = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(Klasor, "Torteto", "sql", "vtkapi.sql"))) Klasor = Path.GetDirectoryName(Klasor);
            // Drops any earlier copy, so every run starts from the schema alone, and grants the
            // service user access from both local host names.
            Mysql("DROP DATABASE IF EXISTS " + Vt + "; CREATE DATABASE " + Vt + " CHARACTER SET utf8mb4 COLLATE utf8mb4_turkish_ci; " +
                  "GRANT ALL ON " + Vt + ".* TO 'ralrovo'@'localhost'; GRANT ALL ON " + Vt + ".* TO 'ralrovo'@'127.0.0.1';");
            // USE comes first because the schema script is piped into a session with no database
            // selected.
            Mysql("USE " + Vt + "; " + File.ReadAllText(Path.Combine(Klasor, "Torteto", "sql", "vtkapi.sql")));
            return true;
        });

        /// <summary>
        /// Pipes SQL into the mysql client's standard input as root and asserts a zero exit code.
        /// Closing standard input ends the client's input, and the process is awaited before its
        /// exit code is read.
        /// </summary>
        static void Mysql(string Sql)
        {
            var Islem = Process.Start(new ProcessStartInfo("mysql", "-u root") { RedirectStandardInput = true, UseShellExecute = false });
            Islem.StandardInput.Write(Sql);
            Islem.StandardInput.Close();
            Islem.WaitForExit();
            Assert.Equal(0, Islem.ExitCode);
        }

        readonly VeritabaniServisi Veritabani;

        public VeritabaniServisiTestleri()
        {
            Assert.True(Kuruldu.Value);
            Veritabani = new VeritabaniServisi("localhost", Vt, "ralrovo", "ralrovo", "");
        }

        /// <summary>
        /// Every value goes through Convert.ToString and columns are joined with '|', so a TIME
        /// reads as 08:00:00 and NULL as an empty string.
        /// </summary>
        List<string> Sorgu(string Sql)
        {
            var Sonuc = new List<string>();
            using (var B = new MySqlConnection("Server=localhost;Database=" + Vt + ";User ID=ralrovo;Password=ralrovo"))
            {
                B.Open();
                using (var O = new MySqlCommand(Sql, B).ExecuteReader())
                    while (O.Read()) Sonuc.Add(string.Join("|", Enumerable.Range(0, O.FieldCount).Select(i => Convert.ToString(O.GetValue(i)))));
            }
            return Sonuc;
        }

        /// <summary>
        /// Builds an untyped DataTable whose columns are strings named as given; each object array
        /// becomes one row in column order.
        /// </summary>
        static DataTable Tablo(string[] Kolonlar, params object[][] Satirlar)
        {
            var T = new DataTable();
            foreach (var K in Kolonlar) T.Columns.Add(K);
            foreach (var S in Satirlar) T.Rows.Add(S);
            return T;
        }

        /// <summary>
        /// Adds one movement through the service and asserts that it succeeded; the terminal
        /// defaults to "1".
        /// </summary>
        void Hareket(string KayitNo, DateTime Zaman, GirisCikisTuru Yon, string Terminal = "1") =>
            Assert.True(Veritabani.GirisCikisEkle(new GirisCikis { KayitNo = KayitNo, HareketZamani = Zaman, HareketTuru = Yon, TerminalNo = Terminal }));

        [Fact]
        public void IcerideOlmakPenceredekiSonHareketinGirisOlmasidir()
        {
            // Clears the movement table so earlier runs cannot change the last-movement checks.
            Veritabani.SQLCalistir("DELETE FROM giriscikis");
            Assert.True(Veritabani.KisiEkle(new List<Kisi> { new Kisi { KayitNo = "901" }, new Kisi { KayitNo = "902" } }));
            DateTime Bugun = DateTime.Today;
            Hareket("901", Bugun.AddHours(8), GirisCikisTuru.Giris);
            Hareket("901", Bugun.AddHours(12), GirisCikisTuru.Cikis, "2");
            Hareket("902", Bugun.AddDays(-1).AddHours(18), GirisCikisTuru.Giris);
            // eski bir hareket sonradan yazılsa da kişinin son hareketi en yenisidir
            Hareket("901", Bugun.AddHours(7), GirisCikisTuru.Giris);

            // At 10:00 the latest movement of 901 is its 08:00 entry, so 901 is inside. 902's
            // entry was yesterday, before the window that starts today.
            Assert.Equal(new[] { "901" }, Veritabani.HareketiOlanKisiler(Bugun.AddHours(10), Bugun, null, null, null, "Giriş"));
            // At 13:00 the latest movement of 901 is the 12:00 exit on terminal 2.
            Assert.Empty(Veritabani.HareketiOlanKisiler(Bugun.AddHours(13), Bugun, null, null, null, "Giriş"));
            // Limiting to terminal 1 ignores that exit, so the 08:00 entry is the latest again.
            Assert.Equal(new[] { "901" }, Veritabani.HareketiOlanKisiler(Bugun.AddHours(13), Bugun, new List<string> { "1" }, null, null, "Giriş"));
            // başlangıç yoksa pencere bitişin günüdür: 902'nin dünkü girişi sayılmaz
            Assert.Empty(Veritabani.HareketiOlanKisiler(Bugun.AddHours(13), null, null, null, new List<string> { "902" }, "Giriş"));
            // A roll call from 06:00 to 09:00 counts 901 as inside; its 07:00 and 08:00 entries
            // fall in that span.
            Assert.Equal(new[] { "901" }, Veritabani.YoklamaIcinIcerideOlanKisiler(new Yoklama { BaslangicSaati = TimeSpan.FromHours(6), BitisSaati = TimeSpan.FromHours(9) }));
            // Only 901 has movements dated today; 902's is yesterday.
            Assert.Equal(new[] { "901" }, Veritabani.GunIcindeHareketiOlanKisiler(Bugun, null, true));

            // KisiBul takes the latest movement by time, not by insertion order. 901's 12:00 exit
            // wins over the 07:00 entry that was written last, and 902 keeps its only entry.
            Kisi Kisi = Veritabani.KisiBul("901");
            Assert.Equal(GirisCikisTuru.Cikis, Kisi.SonHareketYonu);
            Assert.Equal(TimeSpan.FromHours(12), Kisi.SonHareketZamani);
            Assert.Equal(GirisCikisTuru.Giris, Veritabani.KisiBul("902").SonHareketYonu);
        }

        [Fact]
        public void YenileSatirlariDegistirirIzinliSuanKapsananlardir()
        {
            string[] Kolonlar = { "KAYITNO", "TURU", "BASLANGICTARIH", "BASLANGICSAAT", "BITISTARIH", "BITISSAAT", "SUNUCUDA_OLAN" };
            string Dun = DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd"), Yarin = DateTime.Today.AddDays(1).ToString("yyyy-MM-dd");
            // A first refresh holding only 800 shows that the second replaces the whole table,
            // because 800 is gone afterwards.
            Assert.True(Veritabani.IzinBilgileriniYenile(Tablo(Kolonlar, new object[] { "800", "izin", Dun, "10:00", Yarin, "10:00", "x" })));
            // 911 spans yesterday to tomorrow; 912 ended yesterday with an empty end time; 913
            // starts tomorrow; 914 has no start or end time but spans the dates.
            Assert.True(Veritabani.IzinBilgileriniYenile(Tablo(Kolonlar,
                new object[] { "911", "evci", Dun, "10:00", Yarin, "10:00", "x" },
                new object[] { "912", "izin", Dun, "08:00", Dun, "", "x" },
                new object[] { "913", "izin", Yarin, "08:00", Yarin, "18:00", "x" },
                new object[] { "914", "izin", Dun, DBNull.Value, Yarin, "", "x" })));

            // All four rows are stored whatever their dates, each with its type text.
            Assert.Equal(new[] { "911|evci", "912|izin", "913|izin", "914|izin" }, Sorgu("SELECT KAYITNO, TURU FROM izin ORDER BY KAYITNO"));
            // Only permits covering the current moment count, here 911 and 914. The missing or
            // empty times do not exclude 914; 912 has ended and 913 has not begun.
            Assert.Equal(new[] { "911", "914" }, Veritabani.IzinliKisiler().OrderBy(K => K));
            // A null table is refused with false.
            Assert.False(Veritabani.IzinBilgileriniYenile(null));
        }

        [Fact]
        public void GelmedigiYoklamaKisideOkunurVeSilinir()
        {
            Assert.True(Veritabani.KisiEkle(new Kisi { KayitNo = "921", Adi = "Ada" }));
            // The roll-call name is stored exactly as given and stamped with today's date.
            Assert.True(Veritabani.SonGelmedigiYoklamaYaz("12@Akşam Etüdü", new List<string> { "921" }));

            Kisi Kisi = Veritabani.KisiBul("921");
            Assert.True(Kisi.SonKatilmadigiYoklamaVar);
            Assert.Equal("12@Akşam Etüdü", Kisi.SonKatilmadigiYoklamaAdi);
            Assert.Equal(DateTime.Today, Kisi.SonKatilmadigiYoklamaGunu);

            // Deleting clears the flag that KisiBul reports.
            Assert.True(Veritabani.SonGelmedigiYoklamaSil("921"));
            Assert.False(Veritabani.KisiBul("921").SonKatilmadigiYoklamaVar);
        }

        // Kamera kullanıcı adı ve şifresi iso-8859-9 baytlarıyla şifrelenir (XOR sonucu 0x80 ve üstü de olur).
        [Fact]
        public void KameraKullaniciAdiVeSifresiCozulur()
        {
            var Kripto = new KriptoServisi(Ayarlar.SifrelemeAnahtari);
            // Sorgu only executes the REPLACE here. Terminal 93's camera JSON holds each
            // credential encrypted with the shared key.
            Sorgu($"REPLACE INTO terminalayarlari (TERMINALNO, HAREKET_KAMERASI) VALUES (93, '{{\"giris_kamerasi\":{{\"kullanici_adi\":\"{Kripto.Sifrele("yönetici")}\",\"sifre\":\"{Kripto.Sifrele("çözüm-Ü1")}\"}}}}')");
            // The service decrypts the stored credentials with the KriptoServisi assigned here,
            // before the settings are read.
            Veritabani.Sifreleme = Kripto;
            var Kamera = Veritabani.TerminalAyarlariniGetir(93).HareketKamerasi.GirisKamerasi;
            Assert.Equal(("yönetici", "çözüm-Ü1"), (Kamera.KullaniciAdi, Kamera.Sifre));
        }

        [Fact]
        public void GirisCikisIzinleriSinifinSubeSaatlerindenKurulur()
        {
            // Class 12@9A belongs to branch Lise and 12@5B to Ortaokul; the branch table gives
            // entry and exit times per day.
            Assert.True(Veritabani.SinifBilgileriniYenile(Tablo(new[] { "SINIFADI", "SUBEADI" }, new object[] { "12@9A", "Lise" }, new object[] { "12@5B", "Ortaokul" })));
            Assert.True(Veritabani.SubeGirisCikisBilgileriYenile(Tablo(new[] { "SUBEADI", "GUN", "GIRISSAATI", "CIKISSAATI" },
                new object[] { "Lise", "1", "08:00", "16:00" }, new object[] { "Lise", "2", "08:30", "15:00" }, new object[] { "Ortaokul", "1", "09:00", "13:00" })));
            // The rehber is emptied so that permits are built only for 931 and 932.
            Assert.True(Veritabani.RehberiTemizle());
            Assert.True(Veritabani.KisiEkle(new List<Kisi> { new Kisi { KayitNo = "931", Sinifi = "12@9A" }, new Kisi { KayitNo = "932", Sinifi = "12@5B" } }));
            // With no argument every person gets one row per day of their class's branch: two Lise
            // days for 931 and one Ortaokul day for 932.
            Assert.True(Veritabani.SubeGirisCikisIzinleriniYenile());
            Assert.Equal(new[] { "931|1|08:00:00|16:00:00", "931|2|08:30:00|15:00:00", "932|1|09:00:00|13:00:00" },
                Sorgu("SELECT KAYITNO, GUN, GIRISSAATI, CIKISSAATI FROM giriscikisizin ORDER BY KAYITNO, GUN"));

            Assert.True(Veritabani.KisiGuncelle(new Kisi { KayitNo = "932", Sinifi = "12@9A" }));
            // After 932 moves to 12@9A, refreshing only 932 replaces its rows with Lise's two days
            // and leaves 931 unchanged.
            Assert.True(Veritabani.SubeGirisCikisIzinleriniYenile("932"));
            Assert.Equal(new[] { "931|1|08:00:00", "931|2|08:30:00", "932|1|08:00:00", "932|2|08:30:00" },
                Sorgu("SELECT KAYITNO, GUN, GIRISSAATI FROM giriscikisizin ORDER BY KAYITNO, GUN"));
        }
    }
}
