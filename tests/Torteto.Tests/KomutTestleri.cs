/*
 * Runs single commands of the program in a temporary program folder and checks what they leave in
 * the vtkapi and merkez MySQL databases, in the folder's log files and in its Pencereler record
 * file. Each test builds a ProgramKlasoru, changes folder files or database rows, starts the
 * program through Ralrovo and asserts exit code 0 plus the resulting rows or log text. Sorgu reads
 * rows back, Bekle polls for effects of processes that keep running after the command returns, and
 * Yaz replaces a folder file. The class joins the Sistem collection with the other test classes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using MySqlConnector;
using Xunit;

namespace Torteto.Tests
{
    // Program klasöründen başlatılan komutlar; sunucu stand-in'i bu checkout'tan çalışır (kur.sh), kurum kodları 9901/9902.
    [Collection("Sistem")]
    public class KomutTestleri
    {
        /// <summary>
        /// Runs one or more semicolon-separated statements and flattens every row of every result
        /// set into its columns joined with '|'. A row (610, 'KT') becomes "610|KT", and a DBNull
        /// column becomes an empty string through Convert.ToString. Statements that return no rows
        /// add nothing, so the same helper also serves for INSERT, UPDATE and DELETE.
        /// </summary>
        static List<string> Sorgu(string Vt, string Sql)
        {
            var Sonuc = new List<string>();
            using (var B = new MySqlConnection("Server=localhost;Database=" + Vt + ";User ID=ralrovo;Password=ralrovo"))
            {
                B.Open();
                // The do/while moves through every result set, so a DELETE followed by a SELECT in
                // one call still returns the SELECT rows.
                using (var O = new MySqlCommand(Sql, B).ExecuteReader())
                    do while (O.Read()) Sonuc.Add(string.Join("|", Enumerable.Range(0, O.FieldCount).Select(i => Convert.ToString(O.GetValue(i)))));
                    while (O.NextResult());
            }
            return Sonuc;
        }

        /// <summary>
        /// Polls up to 100 times with 100 ms sleeps, about 10 seconds in all, then checks once more
        /// inside Assert.True, so a condition that never comes true fails the test instead of
        /// letting it go on.
        /// </summary>
        static void Bekle(Func<bool> Kosul)
        {
            for (int i = 0; i < 100 && !Kosul(); i++) Thread.Sleep(100);
            Assert.True(Kosul());
        }

        // Başlatılan komut da bitsin: klasör silinirken log yazmasın.
        static int Kapanan(ProgramKlasoru Klasor) => Regex.Matches(Klasor.Log, "Kapanıyor").Count;

        // Bağlı dosya değil, klasörün kendi kopyası değişir.
        static void Yaz(string Yol, string Metin)
        {
            // Without the delete, WriteAllText would write through the hard link into the shared
            // build output and change it for every later folder.
            File.Delete(Yol);
            File.WriteAllText(Yol, Metin);
        }

        /// <summary>
        /// api-kontrol writes WEBSOKET_KULAN for terminal 610 from the result of the socket
        /// request. The value is reset to 0 first, so a 1 can only come from this run. Moving the
        /// configured address to port 1 then makes the second run the failing case, which must set
        /// 0 and log the failure.
        /// </summary>
        [Fact]
        public void ApiKontroluWebSoketSonucunuTerminalAyarinaYazar()
        {
            using (var Klasor = new ProgramKlasoru())
            {
                // Single() also asserts that terminal 610 has exactly one settings row.
                Func<string> Soket = () => Sorgu("vtkapi", "SELECT WEBSOKET_KULAN FROM terminalayarlari WHERE TERMINALNO = 610").Single();
                Sorgu("vtkapi", "UPDATE terminalayarlari SET WEBSOKET_KULAN = 0 WHERE TERMINALNO = 610");
                Assert.Equal(0, Klasor.Ralrovo("api-kontrol"));
                Assert.Equal("1", Soket());

                string Ayar = Path.Combine(Klasor.Yol, "ralrovo.exe.config");
                // Yaz keeps the edited config in this folder only, so other folders still see the
                // original address.
                Yaz(Ayar, File.ReadAllText(Ayar).Replace("127.0.0.1:8766", "127.0.0.1:1"));
                Assert.Equal(0, Klasor.Ralrovo("api-kontrol"));
                Assert.Equal("0", Soket());
                Assert.Contains("Web soket isteği yapılamadı: kontrol", Klasor.Log);
            }
        }

        [Fact]
        public void DurumVeSonAktiflikGiderBekleyenBilgisayarKomutuBaslar()
        {
            using (var Klasor = new ProgramKlasoru())
            {
                // The third line of terminal.ini, "12", becomes "9901,9902". The status rows are
                // then keyed by that combined text, and the activity rows get one entry per code.
                Yaz(Path.Combine(Klasor.Yol, "terminal.ini"), File.ReadAllText(Path.Combine(Klasor.Yol, "terminal.ini")).Replace("\"12\"", "\"9901,9902\""));
                // Rows from earlier runs are removed, so the ordered SELECT below sees only this
                // test's two status rows.
                Sorgu("merkez", "DELETE FROM terminaldurumlari WHERE KURUMKODU = '9901,9902'; DELETE FROM sonaktiflik WHERE KURUMKODU IN ('9901', '9902')");
                // Stores an error text for terminal 610 in vtkapi. It must come back as the last
                // field of the opening status row.
                new VeritabaniServisi("localhost", "vtkapi", "ralrovo", "ralrovo", "") { TerminalNo = "610" }.HatalariGuncelle("Kamera [0] bağlı değil");
                string Gun = DateTime.Now.ToString("yyyy.MM.dd");
                Directory.CreateDirectory(Path.Combine(Klasor.Yol, "LogRALROVO"));
                Directory.CreateDirectory(Path.Combine(Klasor.Yol, "Log"));
                // Today's two log files hold one and two lines containing "at line". The expected
                // HATASAYILARI value {"ralrovo":1,"tp":2} matches these counts per file.
                File.WriteAllText(Path.Combine(Klasor.Yol, "LogRALROVO", Gun + " ralrovo.txt"), "hata at line 1\n");
                File.WriteAllText(Path.Combine(Klasor.Yol, "Log", Gun + ".txt"), "a at line 1\nb at line 2\n");

                Assert.Equal(0, Klasor.Ralrovo("status acilis"));
                // The machine is matched by the first eight characters of /etc/machine-id in upper
                // case and by BilgisayarServisi's MAC address. The test computes both itself so it
                // can queue commands and select rows for this machine.
                string Hdd = File.ReadAllText("/etc/machine-id").Substring(0, 8).ToUpper(), Mac = new BilgisayarServisi(null).MACAdresi();
                Func<string, string> Komut = K => $"INSERT INTO bilgisayarkomutlari (HDDSERINO, MACADRESI, KOMUT) VALUES ('{Hdd}', '{Mac}', '{K}')";
                Sorgu("merkez", Komut("monitor on"));
                // The renamed status.exe with no arguments gives the second row with ACILIS 0.
                // Both IF columns are NULL there, and CONCAT_WS skips NULLs, so that row has only
                // five fields.
                Assert.Equal(0, Klasor.Ralrovo("", "status.exe"));
                Assert.Equal(new[] { $"610|KT|{Hdd}|{Mac}|1|{{\"ralrovo\":1,\"tp\":2}}|Kamera [0] bağlı değil", $"610|KT|{Hdd}|{Mac}|0" },
                    Sorgu("merkez", "SELECT CONCAT_WS('|', TERMINALNO, TERMINALTURU, HDDSERINO, MACADRESI, ACILIS, IF(ACILIS, HATASAYILARI, NULL), IF(ACILIS, KAREKODHATALARI, NULL)) FROM terminaldurumlari WHERE KURUMKODU = '9901,9902' ORDER BY ID"));
                // The queued "monitor on" runs in a process that outlives status. The wait needs
                // its mouse_event record and three "Kapanıyor" lines in total (the two status runs
                // plus that process) before the folder is deleted.
                Bekle(() => Klasor.Kayit.Contains("mouse_event dwFlags=1") && Kapanan(Klasor) == 3);

                Sorgu("merkez", Komut("monitor off"));
                Assert.Equal(0, Klasor.Ralrovo("statusonline"));
                // ZAMAN within the last minute ties the rows to this run. The comma list in
                // terminal.ini gives one row per code, "9901" and "9902".
                Assert.Equal(new[] { "9901", "9902" }, Sorgu("merkez", $"SELECT KURUMKODU FROM sonaktiflik WHERE HDDSERINO = '{Hdd}' AND MACADRESI = '{Mac}' AND TERMINALTURU = 'KT' AND ZAMAN > NOW() - INTERVAL 1 MINUTE ORDER BY 1"));
                // "monitor off" appears as system command 0xF170 with lParam 2. Five closings are
                // two more than before: statusonline and the process it started.
                Bekle(() => Klasor.Kayit.Contains("wParam=0xF170 lParam=2") && Kapanan(Klasor) == 5);
                Assert.Contains("Son aktiflik gönderildi", Klasor.Log);
            }
        }

        [Fact]
        public void ServisProgramiIndirilirEskisiYedegeKonurYenisiBaslar()
        {
            // This resolves to the guncelleme directory under the server's dosyalar folder,
            // counted four levels up from the test output directory.
            string Guncelleme = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/sunucu/dosyalar/guncelleme"));
            string Sunulan = Path.Combine(Guncelleme, "ralrovo.exe");
            using (var Klasor = new ProgramKlasoru())
            try
            {
                string Exe = Path.Combine(Klasor.Yol, "ralrovo.exe");
                // Appending a fresh GUID makes the served bytes differ from the current exe and
                // from any earlier run's bytes. The equality check after the update therefore
                // proves a real replacement.
                byte[] Eski = File.ReadAllBytes(Exe), Yeni = Eski.Concat(Guid.NewGuid().ToByteArray()).ToArray();
                Directory.CreateDirectory(Guncelleme);
                File.WriteAllBytes(Sunulan, Yeni);

                // A name missing on the server must only be logged, and no Yedek folder may be
                // created.
                Assert.Equal(0, Klasor.Ralrovo("servis-programi-guncelle yok9901.exe"));
                Assert.Contains("Program indirilemedi at line: yok9901.exe", Klasor.Log);
                Assert.False(Directory.Exists(Path.Combine(Klasor.Yol, "Yedek")));

                // The renamed copy receives "ralrovo.exe" as the file to fetch. It must overwrite
                // ralrovo.exe, put the old bytes in a single Yedek subfolder named with eight
                // digits, an underscore and six digits, and start the new exe.
                Assert.Equal(0, Klasor.Ralrovo("ralrovo.exe", "servis-programi-guncelle.exe"));
                Assert.Equal(Yeni, File.ReadAllBytes(Exe));
                string Yedek = Directory.GetDirectories(Path.Combine(Klasor.Yol, "Yedek")).Single();
                Assert.Matches(@"^\d{8}_\d{6}$", Path.GetFileName(Yedek));
                Assert.Equal(Eski, File.ReadAllBytes(Path.Combine(Yedek, "ralrovo.exe")));
                // Yeni ralrovo.exe komutsuz başlar ve bunu loglar.
                Bekle(() => Klasor.Log.Contains("Komut verilmedi"));
            }
            finally
            {
                // The served file lies outside the temporary folder, so it is deleted even when an
                // assertion fails. Otherwise a later run would still be served it.
                File.Delete(Sunulan);
            }
        }

        [Fact]
        public void TemizlikciArtiklariEskiYedekleriVeLoglariSilerBuyukLoguArsivler()
        {
            using (var Klasor = new ProgramKlasoru())
            {
                Func<string, string> Yol = Ad => Path.Combine(Klasor.Yol, Ad);
                // Yakin is a backup name only two days old and must survive, while
                // Yedek/20200101_000000 must be deleted.
                string Gun = DateTime.Now.ToString("yyyy.MM.dd"), Yakin = DateTime.Now.AddDays(-2).ToString("yyyyMMdd_HHmmss");
                foreach (var Ad in new[] { "YT", "YTa", "LogKC", "240101120000", "Log", "LogRALROVO", "Yedek/20200101_000000", "Yedek/" + Yakin })
                    Directory.CreateDirectory(Yol(Ad));
                foreach (var Ad in new[] { "yt.bat", "yt.rar", "LogKC/x", "Log/2020.01.01.txt", "Log/_eski.txt", "Log/" + Gun + ".txt", "LogRALROVO/_eski.txt" })
                    File.WriteAllText(Yol(Ad), "x");
                // Sürücü klasörleri (C:\, D:\) bash ile: MONO_IOMAP=all (kur.sh test) bu süreçte ters bölüyü çevirir.
                Func<string, int> Bash = Komut => ProgramKlasoru.Calistir("bash", "-c \"" + Komut + "\"", Klasor.Yol, null);
                // touch with 'C:\/a.tib' writes inside the directory literally named C:\.
                // Sistem-Full.tib is the one image expected to remain.
                Assert.Equal(0, Bash(@"mkdir 'C:\' 'D:\' && touch 'C:\/a.tib' 'D:\/b.tib' 'D:\/Sistem-Full.tib'"));
                // SetLength grows today's log to 201 << 20 = 210,763,776 bytes without writing
                // data. The first run must then archive it: the .txt is gone and a .rar with the
                // same date appears.
                using (var Buyuk = File.OpenWrite(Yol("Log/" + Gun + ".txt"))) Buyuk.SetLength(201L << 20);

                Assert.Equal(0, Klasor.Ralrovo("temizlikci", Ortam: new Dictionary<string, string> { ["MONO_IOMAP"] = "all" }));

                foreach (var Ad in new[] { "yt.bat", "yt.rar", "Log/2020.01.01.txt", "Log/_eski.txt", "Log/" + Gun + ".txt", "LogRALROVO/_eski.txt" })
                    Assert.False(File.Exists(Yol(Ad)), Ad);
                foreach (var Ad in new[] { "YT", "YTa", "LogKC", "240101120000", "Yedek/20200101_000000" })
                    Assert.False(Directory.Exists(Yol(Ad)), Ad);
                // The bash test with -a checks all three image files at once, then removes D:\ so
                // the second run faces a folder without it.
                Assert.Equal(0, Bash(@"test ! -e 'C:\/a.tib' -a ! -e 'D:\/b.tib' -a -e 'D:\/Sistem-Full.tib' && rm -r 'D:\'"));
                // D: sürücüsü olmayan makine
                Assert.Equal(0, Klasor.Ralrovo("temizlikci", Ortam: new Dictionary<string, string> { ["MONO_IOMAP"] = "all" }));
                // C:\ is removed only after the second run, which still needed it.
                Assert.Equal(0, Bash(@"rm -r 'C:\'"));
                Assert.True(Directory.Exists(Yol("Yedek/" + Yakin)));
                // The .rar is read as ASCII text. It must start with the zip signature "PK" and
                // contain the stored entry name.
                string Arsiv = Encoding.ASCII.GetString(File.ReadAllBytes(Yol("Log/" + Gun + ".rar")));
                Assert.StartsWith("PK", Arsiv);
                Assert.Contains(Gun + ".txt", Arsiv);
                Assert.Contains("dosya boyutu büyük olduğu için arşivlendi", Klasor.Log);
            }
        }

        [Fact]
        public void InsertsqlCalistirirBasarisiziUcKezDenerHataliKayitDuzeltilir()
        {
            using (var Klasor = new ProgramKlasoru())
            {
                // The quotes keep the SQL as one argument, and underscores take the place of
                // spaces. The row must be stored with an empty KAYITNO, which hatalikayitduzelt
                // then removes with every other 9901 row.
                Assert.Equal(0, Klasor.Ralrovo("insertsql \"INSERT_INTO_giriscikis_(KURUMID,KAYITNO,TERMINALNO,GONDERMEZAMANI)_VALUES_('9901','','610',NOW())\""));
                Assert.Single(Sorgu("vtkapi", "SELECT ID FROM giriscikis WHERE KURUMID = '9901' AND KAYITNO = ''"));
                Assert.Equal(0, Klasor.Ralrovo("hatalikayitduzelt"));
                Assert.Empty(Sorgu("vtkapi", "SELECT ID FROM giriscikis WHERE KURUMID = '9901'"));
                Assert.Contains("Hatalı kayıtlar düzeltildi", Klasor.Log);

                // This statement names a missing table, so it fails on each try.
                Assert.Equal(0, Klasor.Ralrovo("insertsql INSERT_INTO_yoktablo9901_VALUES_(1)"));
                // The capture group takes the attempt digit from each failure line. Exactly 1, 2
                // and 3, in log order, are expected.
                Assert.Equal(new[] { "1", "2", "3" }, Regex.Matches(Klasor.Log, @"SQL çalıştırılamadı\. at line \[Deneme: (\d)\]").Cast<Match>().Select(E => E.Groups[1].Value));
            }
        }
    }
}
