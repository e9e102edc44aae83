/*
 * Removes leftover files and folders from the application's base directory and from the roots of
 * C: and D:. The constructor fixes a 30-day cutoff and a size limit of 200, so an instance keeps
 * the cutoff computed when it was created. Calistir runs six cleanup passes in a fixed order. Each
 * pass wraps every single delete or archive step in its own try/catch, so a failing item is
 * reported through LogTut and the remaining items and passes still run.
 */
using Newtonsoft.Json;
using Torteto;
using System;
using System.Data.SqlClient;
using System.IO;
using System.IO.Compression;

namespace RALROVO.Komut
{
    class Temizlikci : Komut
    {
        /// <summary>
        /// Midnight of the day 30 days before construction; dated log files from before this day
        /// are deleted.
        /// </summary>
        private readonly DateTime EnErkenDosyaTarihi;
        /// <summary>
        /// Limit compared with AsMB() of a log file's length; recent logs above it are zipped
        /// instead of deleted.
        /// </summary>
        private readonly double EnFazlaDosyaBoyutu;

        public Temizlikci()
        {
            EnErkenDosyaTarihi = DateTime.Now.AddDays(-30).Date;
            EnFazlaDosyaBoyutu = 200;
        }

        public override void Calistir()
        {
            YTDosyalariniSil();
            LogKCKlasorunuSil();
            EskiMDBYedekleriniSil();
            LogKayitlariniSil();
            YedekKlasorundekiEskiExeYedekleriniSil();
            HataliAcronisDosyalariniSil();
        }

        private void HataliAcronisDosyalariniSil()
        {
            // Every *.tib file directly in C:\ is deleted, with no name check, unlike the D: pass
            // below; subfolders are not searched.
            foreach (var dosyaYolu in Directory.GetFiles(@"C:\", "*.tib"))
            {
                try
                {
                    File.Delete(dosyaYolu);
                    LogTut($"{dosyaYolu} dosyası bulundu silindi.");
                }
                catch (Exception ex) { LogTut($"{dosyaYolu} dosyası silinirken hata oluştu", ex); }
            }

            // On D: only images whose name lacks "full" (case-insensitive) are removed, so full
            // images survive. A machine without a D: drive (or without media in it) skips this.
            if (!Directory.Exists(@"D:\")) return;
            foreach (var dosyaYolu in Directory.GetFiles(@"D:\", "*.tib"))
            {
                if (!Path.GetFileNameWithoutExtension(dosyaYolu).ToLower().Contains("full"))
                {
                    try
                    {
                        File.Delete(dosyaYolu);
                        LogTut($"{dosyaYolu} dosyası bulundu silindi.");
                    }
                    catch (Exception ex) { LogTut($"{dosyaYolu} dosyası silinirken hata oluştu", ex); }
                }
            }
        }

        private void YedekKlasorundekiEskiExeYedekleriniSil()
        {
            var YedekKlasoru = Path.Combine(AppContext.BaseDirectory, "Yedek");
            if (!Directory.Exists(YedekKlasoru)) return;

            foreach (var altKlasor in Directory.GetDirectories(YedekKlasoru))
            {
                var klasorAdi = Path.GetFileName(altKlasor);
                // The name must be exactly 15 characters. Its first eight are read as yyyyMMdd and
                // rebuilt as "yyyy.MM.dd" for TryParse, and the other seven are not checked. Age
                // counts whole days from today: a folder from four days ago gives 4 > 3 and is
                // removed, one from three days ago gives 3 and stays. Names that don't parse are
                // kept.
                if (klasorAdi.Length == 15
                    && DateTime.TryParse(klasorAdi.Substring(0, 4) + "." + klasorAdi.Substring(4, 2) + "." + klasorAdi.Substring(6, 2), out DateTime kayitTarihi)
                    && (DateTime.Today - kayitTarihi.Date).TotalDays > 3)
                {
                    try
                    {
                        Directory.Delete(altKlasor, true);
                        LogTut($"{altKlasor} klasörü son 3 günün yedeği olmadığı için [{kayitTarihi:dd.MM.yyyy} - {(DateTime.Today - kayitTarihi.Date).TotalDays} Gün] silindi");
                    }
                    catch (Exception ex) { LogTut($"{altKlasor} klasörü silinirken hata oluştu", ex); }
                }
            }
        }

        private void LogKayitlariniSil()
        {
            foreach (string klasorIsmi in new string[] { "Log", "LogRALROVO" })
            {
                var logKlasoru = Path.Combine(AppContext.BaseDirectory, klasorIsmi);
                if (Directory.Exists(logKlasoru))
                {
                    foreach (var dosyaYolu in Directory.GetFiles(logKlasoru))
                    {
                        // A leading underscore is enough for deletion, whatever the file's date or
                        // size.
                        if (Path.GetFileName(dosyaYolu).StartsWith("_"))
                        {
                            try
                            {
                                File.Delete(dosyaYolu);
                                LogTut($"{dosyaYolu} dosyasının ismi alt tire ile başladığı için silindi");
                            }
                            catch (Exception ex) { LogTut($"{dosyaYolu} dosyası silinirken hata oluştu", ex); }
                        }
                        else if (DateTime.TryParse(Path.GetFileNameWithoutExtension(dosyaYolu), out DateTime dosyaTarihi))
                        {
                            // Positive only for dates before the cutoff: a file from 31 days ago
                            // gives 1 and is deleted, one from exactly 30 days ago gives 0 and
                            // falls through to the size check.
                            if ((EnErkenDosyaTarihi.Date - dosyaTarihi.Date).TotalDays > 0)
                            {
                                try
                                {
                                    File.Delete(dosyaYolu);
                                    LogTut($"{dosyaYolu} dosyası 30 gün geçtiği için [{dosyaTarihi:dd.MM.yyyy} - {(DateTime.Today - dosyaTarihi.Date).TotalDays} Gün] silindi");
                                }
                                catch (Exception ex) { LogTut($"{dosyaYolu} dosyası silinirken hata oluştu", ex); }
                            }
                            else if (Path.GetExtension(dosyaYolu) != ".rar" && new FileInfo(dosyaYolu).Length.AsMB() > EnFazlaDosyaBoyutu)
                            {
                                try
                                {
                                    // Creates or overwrites "<date>.rar" in the same folder,
                                    // holding a zip archive with one entry under the original file
                                    // name. The new archive isn't visited in this loop because
                                    // GetFiles returned its array before the loop began.
                                    using (FileStream zipToOpen = new FileStream(Path.Combine(logKlasoru, Path.GetFileNameWithoutExtension(dosyaYolu) + ".rar"), FileMode.Create))
                                    using (ZipArchive archive = new ZipArchive(zipToOpen, ZipArchiveMode.Create))
                                        archive.CreateEntryFromFile(dosyaYolu, Path.GetFileName(dosyaYolu));
                                    // Runs only after both using blocks have closed the archive;
                                    // if zipping throws, this is skipped and the original log
                                    // stays.
                                    File.Delete(dosyaYolu);
                                    LogTut($"{dosyaYolu} dosya boyutu büyük olduğu için arşivlendi.");
                                }
                                catch (Exception ex) { LogTut($"{dosyaYolu} dosyası arşivlenirken hata oluştu", ex); }
                            }
                        }
                    }
                }
            }
        }

        private void EskiMDBYedekleriniSil()
        {
            foreach (var altKlasor in Directory.GetDirectories(AppContext.BaseDirectory))
            {
                var klasorAdi = Path.GetFileName(altKlasor);
                //yyMMddHHmmss formatına sahip ise ve bir tarihe çevrilebiliyor ise
                if (klasorAdi.Length == 12
                    && DateTime.TryParse($"20{klasorAdi.Substring(0, 2)}.{klasorAdi.Substring(2, 2)}.{klasorAdi.Substring(4, 2)} {klasorAdi.Substring(6, 2)}:{klasorAdi.Substring(8, 2)}:{klasorAdi.Substring(10, 2)}", out DateTime kayitTarihi))
                {
                    // A name that parses is enough: the date is never compared with today, so
                    // every such 12-character subfolder of the base directory is removed with all
                    // its contents.
                    try
                    {
                        Directory.Delete(altKlasor, true);
                        LogTut($"{altKlasor} klasörü bulundu silindi.");
                    }
                    catch (Exception ex) { LogTut($"{altKlasor} klasörü silinirken hata oluştu", ex); }
                }
            }
        }

        private void LogKCKlasorunuSil()
        {
            // The whole folder goes, whatever the age of its contents.
            var LogKCKlasoru = Path.Combine(AppContext.BaseDirectory, "LogKC");
            if (Directory.Exists(LogKCKlasoru))
            {
                try
                {
                    Directory.Delete(LogKCKlasoru, true);
                    LogTut($"LogKC klasörü bulundu silindi");
                }
                catch (Exception ex) { LogTut("LogKC klasörü silinirken hata oluştu", ex); }
            }
        }

        private void YTDosyalariniSil()
        {
            // The two files and two folders below are each checked and removed on their own, so a
            // failure on one doesn't stop the others.
            var BatYolu = Path.Combine(AppContext.BaseDirectory, "yt.bat");
            if (File.Exists(BatYolu))
            {
                try
                {
                    File.Delete(BatYolu);
                    LogTut($"yt.bat dosyası bulundu silindi");
                }
                catch (Exception ex) { LogTut("yt.bat dosyası silinirken hata oluştu", ex); }
            }
            var RarYolu = Path.Combine(AppContext.BaseDirectory, "yt.rar");
            if (File.Exists(RarYolu))
            {
                try
                {
                    File.Delete(RarYolu);
                    LogTut($"yt.rar dosyası bulundu silindi");
                }
                catch (Exception ex) { LogTut("yt.rar dosyası silinirken hata oluştu", ex); }
            }
            var YTKlasoru = Path.Combine(AppContext.BaseDirectory, "YT");
            if (Directory.Exists(YTKlasoru))
            {
                try
                {
                    Directory.Delete(YTKlasoru, true);
                    LogTut($"YT klasörü bulundu silindi");
                }
                catch (Exception ex) { LogTut("YT klasörü silinirken hata oluştu", ex); }
            }
            var YTaKlasoru = Path.Combine(AppContext.BaseDirectory, "YTa");
            if (Directory.Exists(YTaKlasoru))
            {
                try
                {
                    Directory.Delete(YTaKlasoru, true);
                    LogTut($"YTa klasörü bulundu silindi");
                }
                catch (Exception ex) { LogTut("YTa klasörü silinirken hata oluştu", ex); }
            }
        }
    }
}
