/*
 * Reads a terminal settings file once, in the constructor, into read-only properties, and
 * downloads a URL to disk through a temporary file. The constructor skips empty lines and removes
 * one quote from each end of every line it keeps. It then assigns values by position, so the first
 * kept line gives the database folder and the second the terminal number. DosyaIndir writes to
 * HedefYol + ".indiriliyor" and only then replaces the target, so a download that fails leaves an
 * existing target file as it was.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;

namespace Torteto
{
    /// <summary>
    /// terminal.ini'yi karekod.exe'nin okuduğu gibi okur: 1. satır veritabanı yolu, 2. terminal no,
    /// 3. kurum kod(lar)ı, 4. terminal türü. Boş satırlar atlanır, baştaki ve sondaki tırnak silinir.
    /// </summary>
    public class Uygulama
    {
        /// <summary>
        /// Optional; while it is null, failures in DosyaIndir are not logged anywhere.
        /// </summary>
        public ILog Log { get; set; }
        /// <summary>
        /// False when the file is missing; the constructor then returns at once and every other
        /// property keeps its initial value.
        /// </summary>
        public bool TerminalIniVar { get; }
        public string VeritabaniKlasoru { get; } = "";
        public string TerminalNo { get; } = "";
        public string TerminalKurumKodu { get; } = "";
        /// <summary>
        /// Has no initializer, unlike the three above, so it stays null when the file is missing or
        /// has fewer than four kept lines.
        /// </summary>
        public string TerminalTuru { get; }

        public Uygulama(string terminalIniYolu)
        {
            // File.Exists returns false for null or malformed paths instead of throwing, so such
            // input simply means "no file".
            TerminalIniVar = File.Exists(terminalIniYolu);
            if (!TerminalIniVar)
                return;

            var Satirlar = new List<string>();
            // FileShare.ReadWrite allows the read even while another process has the file open for
            // writing.
            using (var Akis = new FileStream(terminalIniYolu, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var Okuyucu = new StreamReader(Akis))
            {
                while (!Okuyucu.EndOfStream)
                {
                    string Satir = Okuyucu.ReadLine();
                    // Empty lines are dropped so they do not shift the positions below; a line of
                    // spaces is not empty and is kept.
                    if (string.IsNullOrEmpty(Satir))
                        continue;
                    // Only one quote per end is removed: "abc" becomes abc, and a line that is a
                    // single quote becomes an empty string that is still added.
                    if (Satir.StartsWith("\"")) Satir = Satir.Substring(1);
                    if (Satir.EndsWith("\"")) Satir = Satir.Substring(0, Satir.Length - 1);
                    Satirlar.Add(Satir);
                }
            }

            // Only the folder of the first line is kept; GetDirectoryName returns null for a root
            // path, which becomes "".
            if (Satirlar.Count > 0) VeritabaniKlasoru = Path.GetDirectoryName(Satirlar[0]) ?? "";
            // Quotes anywhere inside the terminal number are removed as well, not only at the
            // ends.
            if (Satirlar.Count > 1) TerminalNo = Satirlar[1].Replace("\"", "");
            if (Satirlar.Count > 2) TerminalKurumKodu = Satirlar[2];
            if (Satirlar.Count > 3) TerminalTuru = Satirlar[3];
        }

        /// <summary>
        /// Adresteki dosyayı hedef yola indirir. ustuneYaz false iken var olan dosyaya dokunulmaz.
        /// </summary>
        public bool DosyaIndir(string Adres, string HedefYol, bool UstuneYaz)
        {
            // An existing file counts as success without any network call.
            if (!UstuneYaz && File.Exists(HedefYol))
                return true;

            // The temporary file sits next to the target, so the later move stays in the same
            // folder.
            string GeciciYol = HedefYol + ".indiriliyor";
            try
            {
                // GetFullPath gives a bare file name a directory part; CreateDirectory does
                // nothing when the folder already exists.
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(HedefYol)));
                using (var Istemci = new WebClient())
                    Istemci.DownloadFile(Adres, GeciciYol);
                // File.Move throws if the destination exists, so the old file is deleted first.
                if (File.Exists(HedefYol))
                    File.Delete(HedefYol);
                File.Move(GeciciYol, HedefYol);
                return true;
            }
            catch (Exception Hata)
            {
                // Removes a partly written temporary file so that the next attempt starts clean.
                if (File.Exists(GeciciYol))
                    File.Delete(GeciciYol);
                Log?.LogTut("Dosya indirilemedi: " + Adres, Hata);
                return false;
            }
        }
    }
}
