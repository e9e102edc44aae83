/*
 * End-to-end tests that run the program's executable against its own local database and the merkez
 * database. They cover syncing from the server (webdenal), sending movements (webegonder) and
 * photo downloads. Fixture rows for kurum 8801 go straight into merkez; change markers are queued
 * with Isaretle and read back with Isaretler; photo files are placed in the server's photo folder.
 * Each test runs commands in a fresh ProgramKlasoru, waits on its log with Bekle where child
 * processes run, then compares local tables, remaining markers and log lines. Temizle runs in both
 * the constructor and Dispose, so leftovers do not reach the next test.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using MySqlConnector;
using Xunit;

namespace Torteto.Tests
{
    // Sunucu eşitlemesi: merkez'de kurum 8801 (kod WD8801), kişiler 8800xx; yerel veritabanı kendi vtkapi_webdenal'i
    // (tümünü eşitleme yerel tabloları boşaltır). Resimler, bu çalışma kopyasından başlatılmış sunucu stand-in'inin dosyalarına konur.
    [Collection("Sistem")]
    public class WebdenAlTestleri : IDisposable
    {
        const string Vt = "vtkapi_webdenal";
        /// <summary>
        /// Repository root: the recursion climbs from the test binaries until
        /// Torteto/sql/vtkapi.sql exists, and throws at the file system root if it never does.
        /// </summary>
        static readonly string Kok = Kokbul(AppDomain.CurrentDomain.BaseDirectory);
        /// <summary>
        /// Photos for kurum 8801 are placed here for the program to download.
        /// </summary>
        static readonly string Resimler = Path.Combine(Kok, "stubs", "sunucu", "dosyalar", "ogrenciresimleri", "8801");
        /// <summary>
        /// Built once per process like the other suite, but with one mysql call, and it reports
        /// failure as false instead of throwing.
        /// </summary>
        static readonly Lazy<bool> Kuruldu = new Lazy<bool>(() =>
        {
            var Islem = Process.Start(new ProcessStartInfo("mysql", "-u root") { RedirectStandardInput = true, UseShellExecute = false });
            Islem.StandardInput.Write($"DROP DATABASE IF EXISTS {Vt}; CREATE DATABASE {Vt} CHARACTER SET utf8mb4 COLLATE utf8mb4_turkish_ci; " +
                $"GRANT ALL ON {Vt}.* TO 'ralrovo'@'localhost'; GRANT ALL ON {Vt}.* TO 'ralrovo'@'127.0.0.1'; USE {Vt}; " + File.ReadAllText(Path.Combine(Kok, "Torteto", "sql", "vtkapi.sql")));
            Islem.StandardInput.Close();
            Islem.WaitForExit();
            return Islem.ExitCode == 0;
        });

        static string Kokbul(string Klasor) => File.Exists(Path.Combine(Klasor, "Torteto", "sql", "vtkapi.sql")) ? Klasor : Kokbul(Path.GetDirectoryName(Klasor));

        /// <summary>
        /// Unlike the other helpers, this one walks every result set with NextResult. A
        /// multi-statement text therefore returns rows from all its SELECTs in order, each row's
        /// values joined with '|'.
        /// </summary>
        static List<string> Sql(string Db, string Metin)
        {
            var Satirlar = new List<string>();
            using (var B = new MySqlConnection($"Server=localhost;Database={Db};User ID=ralrovo;Password=ralrovo"))
            {
                B.Open();
                using (var O = new MySqlCommand(Metin, B).ExecuteReader())
                    do while (O.Read()) Satirlar.Add(string.Join("|", Enumerable.Range(0, O.FieldCount).Select(i => Convert.ToString(O.GetValue(i)))));
                    while (O.NextResult());
            }
            return Satirlar;
        }

        /// <summary>
        /// Inserts one marker row per change text for kurum 8801 and the given terminal type, in
        /// argument order.
        /// </summary>
        static void Isaretle(string Tur, params string[] Degisiklikler) =>
            Sql("merkez", "INSERT INTO kurumdegisiklikleri (KURUMID, TERMINALTURU, DEGISIKLIK) VALUES " + string.Join(",", Degisiklikler.Select(D => $"('8801', '{Tur}', '{D}')")));

        /// <summary>
        /// Ordered by ID, so markers come back in insertion order as 'type|change'.
        /// </summary>
        static List<string> Isaretler() => Sql("merkez", "SELECT TERMINALTURU, DEGISIKLIK FROM kurumdegisiklikleri WHERE KURUMID = '8801' ORDER BY ID");

        /// <summary>
        /// Deletes kurum 8801's rows from every listed merkez table, its movements and the queued
        /// dummy computer command, then removes the photo folder with its contents.
        /// </summary>
        static void Temizle()
        {
            Sql("merkez", string.Concat(new[] { "kurumkodlari", "kurumdegisiklikleri", "kurum", "rehber", "gruplar", "siniflar", "subegiriscikis", "eskikartlar", "smssalterleri", "yoklama", "parmakizi" }
                .Select(T => $"DELETE FROM {T} WHERE KURUMID = '8801'; ")) + "DELETE FROM hareketler WHERE kurum_id = '8801'; DELETE FROM bilgisayarkomutlari WHERE KOMUT = 'yokboyle 8801'");
            if (Directory.Exists(Resimler)) Directory.Delete(Resimler, true);
        }

        // Program ve başlattığı süreçler (fotograf-indir.exe, bilgisayar komutu) loglarını bitirene kadar bekler.
        static void Bekle(ProgramKlasoru Klasor, int Kapanan, string Metin = "")
        {
            // Polls up to 100 times at 100 ms, about ten seconds. It stops once enough log lines
            // end in the closing message and Metin appears; after the limit it returns silently
            // and leaves the assertions to fail.
            for (int i = 0; i < 100 && (Klasor.Log.Split('\n').Count(S => S.TrimEnd().EndsWith("\tKapanıyor..")) < Kapanan || !Klasor.Log.Contains(Metin)); i++) Thread.Sleep(100);
        }

        public WebdenAlTestleri()
        {
            // Clears every local table the tests read, since this database belongs to this class.
            Assert.True(Kuruldu.Value);
            Temizle();
            Directory.CreateDirectory(Resimler);
            Sql(Vt, string.Concat(new[] { "rehber", "kurum", "gruplar", "siniflar", "subegiriscikis", "eskikartlar", "giriscikis", "giriscikisizin", "yoklama", "parmakizi" }.Select(T => $"DELETE FROM {T}; ")));
            // Seeds merkez with code WD8801, one group, class 8801@9-A in branch Ana, an old card
            // for 880001, eleven roll calls of types 0 to 10, and six people. The people differ in
            // gender, boarding flag, staff type, a KARTI name and the special permit card.
            Sql("merkez", "INSERT INTO kurumkodlari VALUES ('WD8801', '8801'); INSERT INTO kurum (KURUMID, OKULADI) VALUES ('8801', 'Webdenal Lisesi'); " +
                "INSERT INTO smssalterleri VALUES ('8801', 'KT', '1'); INSERT INTO gruplar (KURUMID, GRUPADI) VALUES ('8801', 'Servis'); " +
                "INSERT INTO siniflar (KURUMID, SINIFADI, SUBEADI) VALUES ('8801', '8801@9-A', 'Ana'); INSERT INTO eskikartlar (KURUMID, KAYITNO, KARTID) VALUES ('8801', '880001', 'ESKI1'); " +
                "INSERT INTO subegiriscikis (KURUMID, SUBEADI, GUN, GIRISSAATI, CIKISSAATI) VALUES ('8801', 'Ana', 'Pazartesi', '08:00', '17:00'); " +
                "INSERT INTO yoklama (ID, KURUMID, TURU) VALUES " + string.Join(",", Enumerable.Range(0, 11).Select(T => $"('8801-{T}', '8801', {T})")) + "; " +
                "INSERT INTO rehber (KAYITNO, KURUMID, ADI, SINIFI, KAYITTURU, CINSIYETI, YATILI, OZELIZINKARTI) VALUES " +
                "('880001', '8801', 'ALİ', '8801@9-A', 'ogrenci', 'E', '1', '0'), ('880002', '8801', 'AYŞE', '8801@9-A', 'ogrenci', 'K', '1', '0'), " +
                "('880003', '8801', 'MEHMET', '8801@9-A', 'ogrenci', 'E', '0', '0'), ('880004', '8801', 'ZEYNEP', '', 'personel', 'K', '0', '0'), " +
                "('880005', '8801', 'MİSAFİR KARTI', '', 'ogrenci', 'E', '1', '0'), ('880006', '8801', 'CAN', '8801@9-A', 'ogrenci', 'E', '1', '1')");
        }

        /// <summary>
        /// Runs cleanup after every test as well.
        /// </summary>
        public void Dispose() => Temizle();

        [Fact]
        public void WebdenAlIsaretlenenleriUygularOnaylananlariSilerBasarisiziBirakir()
        {
            using (var Klasor = new ProgramKlasoru(vt: Vt))
            {
                // Local state before the sync: 880002 has an outdated name, 880003 is to be
                // deleted, 880007 has no marker and 880008 is leaving. Renaming eskikartlar makes
                // the kk_eskikartlar step fail.
                Sql(Vt, "INSERT INTO rehber (KAYITNO, KURUMID, ADI, SINIFI) VALUES ('880002', '8801', 'ESKİ AD', '8801@9-A'), ('880003', '8801', 'SİLİNECEK', ''), ('880007', '8801', 'DOKUNULMAZ', ''), ('880008', '8801', 'AYRILAN', ''); " +
                        "RENAME TABLE eskikartlar TO eskikartlar_yok");
                // On the server, 880008 is in class OKULDAN_AYRILANLAR and 880001 has a
                // fingerprint row.
                Sql("merkez", "INSERT INTO rehber (KAYITNO, KURUMID, ADI, SINIFI) VALUES ('880008', '8801', 'AYRILAN', 'OKULDAN_AYRILANLAR'); " +
                              "INSERT INTO parmakizi (KAYITNO, PARMAKIZI1, KURUMID) VALUES ('880001', 'IZ1', '8801')");
                // The KT markers mix working and failing cases, including 880099, which does not
                // exist on the server, for both re and parmakizi.
                Isaretle("KT", "kurum", "gruplar", "siniflar", "kk_eskikartlar", "re(880001)", "rg(880002)", "rs(880003)", "re(880099)", "rg(880008)", "parmakizi(880001)", "parmakizi(880099)");
                Isaretle("E", "re(880001)");
                // A server photo for 880001 lets the download be checked.
                File.WriteAllText(Path.Combine(Resimler, "880001.jpg"), "resim 880001");
                string Ilerleme = Path.Combine(Klasor.Yol, "Pencereler", "Kapi RALROVO Progress", "0");
                Directory.CreateDirectory(Path.GetDirectoryName(Ilerleme));
                // An empty progress file for the program to write into; the test later reads its
                // last text.
                File.WriteAllText(Ilerleme, "");
                // A command queued for this machine, keyed by the upper-cased first eight
                // characters of the machine id and the MAC address, names a program that does not
                // exist.
                Sql("merkez", $"INSERT INTO bilgisayarkomutlari (HDDSERINO, MACADRESI, KOMUT) VALUES ('{File.ReadAllText("/etc/machine-id").Substring(0, 8).ToUpperInvariant()}', '{new BilgisayarServisi("").MACAdresi()}', 'yokboyle 8801')");
                try
                {
                    // Başka klasörden başlatılır: fotograf-indir.exe kendi klasöründe başlamalı.
                    Assert.Equal(0, ProgramKlasoru.Calistir("mono", "\"" + Path.Combine(Klasor.Yol, "ralrovo.exe") + "\" webdenal WD8801", Path.GetTempPath(), null));
                }
                finally
                {
                    // The rename is undone in finally, so a failed run does not leave the local
                    // schema broken for later tests.
                    Sql(Vt, "RENAME TABLE eskikartlar_yok TO eskikartlar");
                }
                // Waits for two closing lines and the not-found line for the queued command.
                Bekle(Klasor, 2, "Komut bulunamadı at line: yokboyle 8801");

                // 880001 and 880002 are updated and 880003 is deleted by rs. 880008 is gone
                // because its server class is OKULDAN_AYRILANLAR, and 880007 is left as it was.
                Assert.Equal(new[] { "880001|ALİ", "880002|AYŞE", "880007|DOKUNULMAZ" }, Sql(Vt, "SELECT KAYITNO, ADI FROM rehber ORDER BY KAYITNO"));
                // The cross join returns a single row only if kurum, groups and classes each hold
                // exactly one row.
                Assert.Equal(new[] { "8801|1|Servis|8801@9-A" }, Sql(Vt, "SELECT K.KURUMID, K.SMSSALTERI, G.GRUPADI, S.SINIFADI FROM kurum K, gruplar G, siniflar S"));
                Assert.Equal(new[] { "880001|IZ1" }, Sql(Vt, "SELECT KAYITNO, PARMAKIZI1 FROM parmakizi"));
                // Every applied KT marker is removed, including those for 880099. Only the failing
                // kk_eskikartlar remains, and the E marker is untouched.
                Assert.Equal(new[] { "KT|kk_eskikartlar", "E|re(880001)" }, Isaretler());
                // One record was deleted, so the progress file ends at 1/1.
                Assert.Equal("1/1 Kayıt Siliniyor..", File.ReadAllText(Ilerleme));
                // Photos are requested in one call for the applied re and rg numbers, 880001 and
                // 880002.
                Assert.Contains("Program başlatılıyor: " + Path.Combine(Klasor.Yol, "fotograf-indir.exe") + " 880001,880002", Klasor.Log);
                Assert.Equal("resim 880001", File.ReadAllText(Path.Combine(Klasor.Yol, "vt", "Fotograflar", "880001.jpg")));
                // The unknown command is removed from the queue after the attempt.
                Assert.Empty(Sql("merkez", "SELECT ID FROM bilgisayarkomutlari WHERE KOMUT = 'yokboyle 8801'"));
            }
        }

        [Fact]
        public void TumunuEsitlemeProbIndirilemezseDokunmazIndirilirseRehberiYenilerIsaretleriTemizler()
        {
            using (var Klasor = new ProgramKlasoru(vt: Vt))
            {
                Sql(Vt, "INSERT INTO rehber (KAYITNO, KURUMID, ADI) VALUES ('880007', '8801', 'YEREL')");
                // Fixtures: a local-only person, a server movement with id 8877, and a leaving
                // person on the server.
                Sql("merkez", "INSERT INTO hareketler (kurum_kodu, terminal_turu, id, kurum_id) VALUES ('WD8801', 'KT', 8877, '8801'); " +
                              "INSERT INTO rehber (KAYITNO, KURUMID, ADI, SINIFI) VALUES ('880008', '8801', 'AYRILAN', 'OKULDAN_AYRILANLAR')");
                Isaretle("KT", "rg(880004)", "tumunusenkronizeetresimsiz");
                Isaretle("E", "re(880001)");
                string Config = Klasor.Config;
                // With the photo URL path replaced, the internet check that comes before
                // internet2local fails.
                Klasor.Config = Config.Replace("/ogrenciresimleri/", "/yok/");
                // The run still exits with 0 and changes nothing.
                Assert.Equal(0, Klasor.Ralrovo("webdenal WD8801 internet2local"));
                Assert.Contains("internet2local öncesi internet kontrolü başarısız oldu", Klasor.Log);
                Assert.Equal(new[] { "880007" }, Sql(Vt, "SELECT KAYITNO FROM rehber"));
                Assert.Empty(Sql(Vt, "SELECT KURUMID FROM kurum"));
                // The local person stays, kurum stays empty and all three markers remain.
                Assert.Equal(3, Isaretler().Count);

                // İşaret, artımlı çalışmayı resimsiz tümünü eşitlemeye çevirir.
                Klasor.Config = Config;
                // A local movement with the same id 8877 as the server's one; the log check below
                // shows the sync did not hit a duplicate insert.
                Sql(Vt, "INSERT INTO giriscikis (ID, KURUMID, KAYITNO, TARIH, SAAT, GIRISCIKIS, TERMINALNO) VALUES (8877, '8801', '880001', CURDATE(), '08:00', 'Giriş', '610')");
                Assert.Equal(0, Klasor.Ralrovo("webdenal WD8801"));
                // After the full sync the local rehber holds exactly 880001 to 880006: 880007 is
                // not on the server and 880008 is in OKULDAN_AYRILANLAR.
                Assert.Equal(Enumerable.Range(1, 6).Select(i => "88000" + i), Sql(Vt, "SELECT KAYITNO FROM rehber ORDER BY KAYITNO"));
                // Entry and exit permits exist only for the four people in class 8801@9-A; 880004
                // and 880005 have no class.
                Assert.Equal(new[] { "880001", "880002", "880003", "880006" }, Sql(Vt, "SELECT KAYITNO FROM giriscikisizin ORDER BY KAYITNO"));
                // The local movement 8877 survives the full sync.
                Assert.Equal(new[] { "8877|880001" }, Sql(Vt, "SELECT ID, KAYITNO FROM giriscikis"));
                Assert.DoesNotContain("Duplicate entry", Klasor.Log);
                // The full sync clears every KT marker; the E marker stays.
                Assert.Equal(new[] { "E|re(880001)" }, Isaretler());
                // No photo downloader was started, matching the resimsiz marker.
                Assert.DoesNotContain("fotograf-indir", Klasor.Log);

                // Sunucunun rehberi boş dönerse yerel kişiler kalır.
                Sql("merkez", "DELETE FROM rehber WHERE KURUMID = '8801'");
                Assert.Equal(0, Klasor.Ralrovo("webdenal WD8801 internet2local resimsiz"));
                // An empty server rehber is logged and leaves the six local people in place
                // instead of emptying the table.
                Assert.Contains("Rehber sunucudan boş döndü", Klasor.Log);
                Assert.Equal(6, Sql(Vt, "SELECT KAYITNO FROM rehber").Count);
            }
        }

        [Fact]
        public void WebeGonderGonderilmemisHareketleriBirKezGonderir()
        {
            using (var Klasor = new ProgramKlasoru(vt: Vt))
            {
                // Rows 41 and 42 are unsent, 43 already has a send time, and 44 has record number
                // 000000 on terminal 1.
                Sql(Vt, "INSERT INTO giriscikis (ID, KURUMID, KAYITNO, TARIH, SAAT, GIRISCIKIS, TERMINALNO, GONDERMEZAMANI) VALUES " +
                        "(41, '8801', '880001', '2026-12-01', '08:00', 'Giriş', '610', NULL), (42, '8801', '880002', '2026-12-01', '17:00', 'Çıkış', '610', NULL), " +
                        "(43, '8801', '880001', '2026-11-30', '08:00', 'Giriş', '610', '2026-11-30 09:00'), (44, '8801', '000000', '2026-12-01', '00:00', 'Giriş', '1', NULL)");
                // Runs twice: the first run sends two movements, the second finds nothing to send.
                Assert.Equal(0, Klasor.Ralrovo("webegonder WD8801"));
                Assert.Equal(0, Klasor.Ralrovo("webegonder WD8801"));

                // Only 41 and 42 reach merkez, each once, with date and time joined into one
                // timestamp.
                Assert.Equal(new[] { "41|880001|610|Giriş|2026-12-01 08:00:00", "42|880002|610|Çıkış|2026-12-01 17:00:00" },
                    Sql("merkez", "SELECT id, rehber_id, terminal_no, hareket_turu, DATE_FORMAT(zaman, '%Y-%m-%d %H:%i:%s') FROM hareketler WHERE kurum_kodu = 'WD8801' ORDER BY id"));
                // 44 is neither sent nor stamped with a send time.
                Assert.Equal(new[] { "44" }, Sql(Vt, "SELECT ID FROM giriscikis WHERE GONDERMEZAMANI IS NULL"));
                Assert.Contains("2 hareket gönderildi", Klasor.Log);
                Assert.Contains("Gönderilecek hareket yok", Klasor.Log);
            }
        }

        [Fact]
        public void FotografIndirListelenenleriIndirirBulunamayaniLoglar()
        {
            using (var Klasor = new ProgramKlasoru(vt: Vt))
            {
                // Four local people; the server has photos for 880001, 880003 and 880004.
                Sql(Vt, "INSERT INTO rehber (KAYITNO, KURUMID, SINIFI) VALUES ('880001', '8801', '8801@9-A'), ('880002', '8801', '8801@9-A'), ('880003', '8801', '8801@9-A'), ('880004', '8801', '')");
                foreach (var No in new[] { "880001", "880003", "880004" }) File.WriteAllText(Path.Combine(Resimler, No + ".jpg"), "resim " + No);
                // Only the listed numbers are fetched: 880003 has a photo but is not requested,
                // and 880002 is requested but has none.
                Assert.Equal(0, Klasor.Ralrovo("fotograf-indir 880001,880004,880002"));

                string Klasoru = Path.Combine(Klasor.Yol, "vt", "Fotograflar");
                // Two of the three requested files arrive, with the server's content.
                Assert.Equal(new[] { "880001.jpg", "880004.jpg" }, Directory.GetFiles(Klasoru).Select(Path.GetFileName).OrderBy(D => D));
                Assert.Equal("resim 880004", File.ReadAllText(Path.Combine(Klasoru, "880004.jpg")));
                // The missing one is logged by number, and the summary counts 2 of 3.
                Assert.Contains("Fotoğraf indirilemedi: 880002", Klasor.Log);
                Assert.Contains("2/3 fotoğraf indirildi", Klasor.Log);
            }
        }

        // E: yatılı erkekler, K: yatılı kızlar, EK: yatılılar, hepsinde personel; özel izin kartı ve "KARTI" adlılar hiç.
        // Süzgeçten çıkan kayıtlı kişi silinir, işareti bekler. Şube saatleri yalnız KT'de yüklenir; yoklamalar türüne göre.
        [Fact]
        public void TerminalTuruKisileriVeYoklamalariSuzerSubeSaatleriniYuklemedenOnaylar()
        {
            // Each tuple gives the terminal type, the expected local record numbers, the markers
            // left, and the roll-call types loaded.
            foreach (var (Tur, Kisiler, Kalan, Yoklamalar) in new[] { ("E", "880001,880004", "rg(880002)", "8"), ("PTK", "880002,880004", "", "3,6"), ("EK", "880001,880002,880004", "", "10") })
                using (var Klasor = new ProgramKlasoru(tur: Tur, vt: Vt))
                {
                    // Locally only 880002 exists, so a filtered-out rg(880002) has a row to act
                    // on.
                    Sql(Vt, "DELETE FROM rehber; INSERT INTO rehber (KAYITNO, KURUMID, ADI) VALUES ('880002', '8801', 'ESKİ AD')");
                    Sql("merkez", "DELETE FROM kurumdegisiklikleri WHERE KURUMID = '8801'");
                    // Markers are reset for each type, so every iteration starts from the same
                    // eight.
                    Isaretle(Tur, "re(880001)", "rg(880002)", "re(880003)", "re(880004)", "re(880005)", "re(880006)", "kk_subegiriscikis", "kk_yoklamalar");
                    Assert.Equal(0, Klasor.Ralrovo("webdenal WD8801"));
                    // Waits for two closing lines before reading the results.
                    Bekle(Klasor, 2);

                    // For E, 880001 is the only boarding boy and 880004 is staff. 880003 is a day
                    // student, 880005 has a KARTI name and 880006 has a special permit card.
                    Assert.Equal(Kisiler, string.Join(",", Sql(Vt, "SELECT KAYITNO FROM rehber ORDER BY KAYITNO")));
                    // Markers are compared without their 'type|' prefix. For E, rg(880002) stays
                    // because that girl is filtered out; PTK and EK clear every marker.
                    Assert.Equal(Kalan, string.Join(",", Isaretler().Select(I => I.Substring(Tur.Length + 1))));
                    // Each type loads different roll-call types from the eleven seeded: 8 for E, 3
                    // and 6 for PTK, 10 for EK.
                    Assert.Equal(Yoklamalar, string.Join(",", Sql(Vt, "SELECT TURU FROM yoklama ORDER BY TURU")));
                    // No branch hours arrive locally for these types, yet kk_subegiriscikis is
                    // missing from the remaining markers.
                    Assert.Empty(Sql(Vt, "SELECT ID FROM subegiriscikis"));
                }
        }
    }
}
