/*
 * Provides ProgramKlasoru, a temporary program folder of hard links to the program's Debug build
 * output plus its own terminal.ini, and tests of start-up paths that need only a terminal settings
 * row. The constructor links the files and upserts terminalayarlari. Ralrovo starts the program
 * there through Calistir, Log and Kayit read what the runs wrote, and Dispose deletes the folder.
 * Test parallelization is switched off for the whole assembly.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using MySqlConnector;
using Xunit;

// Testler sırayla: Mono, bir test süreç başlatırken başka bir testin iş parçacığı çalışıyorsa arada SIGSEGV ile çöküyor.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Torteto.Tests
{
    /// <summary>
    /// ralrovo'nun derleme çıktısının dosyalarına sabit bağlarla kurulan geçici program klasörü:
    /// terminal.ini, LogRALROVO ve Windows stand-in'inin Pencereler klasörü burada olur.
    /// </summary>
    sealed class ProgramKlasoru : IDisposable
    {
        /// <summary>
        /// Written into terminal.ini and upserted into terminalayarlari, so every program run acts
        /// as terminal 610.
        /// </summary>
        public const int TerminalNo = 610;
        public string Yol { get; }

        public ProgramKlasoru(bool terminalIni = true, string tur = "KT", string vt = "vtkapi")
        {
            string Cikti = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "Torteto", "src", "RALROVO", "bin", "Debug"));
            // A random name under ProgramKlasorleri keeps folders from different tests or runs
            // apart.
            Yol = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ProgramKlasorleri", Path.GetRandomFileName());
            Directory.CreateDirectory(Yol);
            // terminal.ini and kc.st are not linked. terminal.ini is written per folder below, so
            // a folder built with terminalIni false has none.
            var Dosyalar = Directory.GetFiles(Cikti).Where(D => Path.GetFileName(D) != "terminal.ini" && Path.GetFileName(D) != "kc.st");
            // cp -l makes hard links that share content with the build output. Changed files must
            // therefore be deleted and rewritten (see Config and Yaz). Linking gets 10 seconds
            // before Calistir kills it.
            Calistir("cp", "-l " + string.Join(" ", Dosyalar.Select(D => "\"" + D + "\"")) + " \"" + Yol + "\"", Yol, null, 10000);
            if (!terminalIni) return;
            // With the defaults this writes four lines: the quoted vt/vtkapi.fdb path, "610", "12"
            // and KT.
            File.WriteAllText(Path.Combine(Yol, "terminal.ini"), "\"" + Path.Combine(Yol, "vt", "vtkapi.fdb") + "\"\n\"" + TerminalNo + "\"\n\"12\"\n" + tur + "\n");
            // Writing through the Config setter replaces the linked config with this folder's own
            // copy before the database name is changed.
            if (vt != "vtkapi") Config = Config.Replace("value=\"vtkapi\"", "value=\"" + vt + "\"");
            using (var B = new MySqlConnection("Server=localhost;Database=" + vt + ";User ID=ralrovo;Password=ralrovo"))
            {
                B.Open();
                // The upsert inserts terminal 610 with LOGLAR 1 or sets LOGLAR 1 on an existing
                // row, so the row exists either way.
                var K = new MySqlCommand("INSERT INTO terminalayarlari (TERMINALNO, LOGLAR) VALUES (@no, 1) ON DUPLICATE KEY UPDATE LOGLAR = 1", B);
                K.Parameters.AddWithValue("@no", TerminalNo);
                K.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Starts the process in Klasor with Ortam entries added to or overriding the inherited
        /// environment. It waits Sure milliseconds (30 seconds by default). On timeout it kills the
        /// process and throws TimeoutException; otherwise it returns the exit code.
        /// </summary>
        public static int Calistir(string Dosya, string Argumanlar, string Klasor, Dictionary<string, string> Ortam, int Sure = 30000)
        {
            var Bilgi = new ProcessStartInfo(Dosya, Argumanlar) { UseShellExecute = false, WorkingDirectory = Klasor };
            foreach (var O in Ortam ?? new Dictionary<string, string>()) Bilgi.EnvironmentVariables[O.Key] = O.Value;
            using (var Islem = Process.Start(Bilgi))
            {
                if (!Islem.WaitForExit(Sure)) { Islem.Kill(); throw new TimeoutException(Dosya + " " + Argumanlar); }
                return Islem.ExitCode;
            }
        }

        /// <summary>mono ralrovo.exe (ya da adı değişmiş kopya) bu klasörden başlatılır.</summary>
        public int Ralrovo(string Argumanlar, string Exe = "ralrovo.exe", Dictionary<string, string> Ortam = null)
        {
            // ralrovo.exe is started through mono with its full path quoted. Any other name is
            // executed directly as a file in the folder.
            return Exe == "ralrovo.exe"
                ? Calistir("mono", "\"" + Path.Combine(Yol, Exe) + "\" " + Argumanlar, Yol, Ortam)
                : Calistir(Path.Combine(Yol, Exe), Argumanlar, Yol, Ortam);
        }

        /// <summary>ralrovo.exe.config; yazmak bağı koparır, klasöre özel kopya bırakır (ör. vtkapi dışı veritabanı).</summary>
        public string Config
        {
            get => File.ReadAllText(Path.Combine(Yol, "ralrovo.exe.config"));
            set { File.Delete(Path.Combine(Yol, "ralrovo.exe.config")); File.WriteAllText(Path.Combine(Yol, "ralrovo.exe.config"), value); }
        }

        /// <summary>
        /// Joins every file in LogRALROVO, decoded as ISO-8859-9 so Turkish letters compare
        /// correctly. A missing folder gives an empty string.
        /// </summary>
        public string Log => Directory.Exists(Path.Combine(Yol, "LogRALROVO"))
            ? string.Concat(Directory.GetFiles(Path.Combine(Yol, "LogRALROVO")).Select(D => File.ReadAllText(D, Encoding.GetEncoding("iso-8859-9"))))
            : "";

        /// <summary>
        /// Empty when the Pencereler record file does not exist yet.
        /// </summary>
        public string Kayit => File.Exists(Path.Combine(Yol, "Pencereler", "kayit.txt")) ? File.ReadAllText(Path.Combine(Yol, "Pencereler", "kayit.txt")) : "";

        public void Dispose()
        {
            // The recursive delete removes only the links; the build output keeps its files.
            Directory.Delete(Yol, true);
        }
    }

    [Collection("Sistem")]
    public class ProgramTestleri
    {
        [Fact]
        public void TerminalIniYokkenLogTutmadanKapanir()
        {
            // Built with no terminal.ini: the command must still exit 0 but leave no log folder
            // and no Pencereler record.
            using (var Klasor = new ProgramKlasoru(false))
            {
                Assert.Equal(0, Klasor.Ralrovo("monitor on"));
                Assert.False(Directory.Exists(Path.Combine(Klasor.Yol, "LogRALROVO")));
                Assert.Equal("", Klasor.Kayit);
            }
        }

        [Fact]
        public void KomutsuzBilinmeyenVeSQLsizKomutLoglanir()
        {
            using (var Klasor = new ProgramKlasoru())
            {
                Assert.Equal(0, Klasor.Ralrovo(""));
                Assert.Equal(0, Klasor.Ralrovo("yokboyle 1"));
                // insertsql with no SQL argument must be logged, not fail the process.
                Assert.Equal(0, Klasor.Ralrovo("insertsql"));
                Assert.Contains("Komut verilmedi", Klasor.Log);
                Assert.Contains("Komut bulunamadı at line: yokboyle 1", Klasor.Log);
                Assert.Contains("SQL belirtilmemiş", Klasor.Log);
            }
        }

        [Fact]
        public void AdiDegisenKopyaKendiKomutunuArgumansizCalistirir()
        {
            using (var Klasor = new ProgramKlasoru())
            {
                // Run under the name servis-programi-guncelle.exe with no arguments, the copy must
                // log that command.
                Assert.Equal(0, Klasor.Ralrovo("", "servis-programi-guncelle.exe"));
                var Satirlar = Klasor.Log.Split('\n').Select(S => S.TrimEnd()).ToList();
                Assert.Contains(Satirlar, S => S.EndsWith("Komut : servis-programi-guncelle"));
                // The last non-empty log line must be the closing message, so the run ended
                // normally after the command.
                Assert.EndsWith("Kapanıyor..", Satirlar.Last(S => S != ""));
            }
        }
    }
}
