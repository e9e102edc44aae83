/*
 * Answers server requests for passage photos. On each round it fetches the pending requests for
 * its institution codes and terminal type, finds the matching files saved by HareketResmiCek and
 * uploads them in one batch. The loop keeps going while a KapiKontrolTerminali process is running,
 * and a failed fetch or upload only skips that round. Requests whose file is missing are left out
 * of the upload.
 */
using Torteto;
using Torteto.Model;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace RALROVO.Komut
{
    /// <summary>
    /// Polls the server every 2 seconds for requested passage photos and uploads any found on disk;
    /// the loop runs while KapiKontrolTerminali runs and ends when it stops.
    /// </summary>
    internal class HareketResmiIstegiKontrolEt : Komut
    {
        private SunucuServisi Servis { get; }
        public string TerminalTuru { get; }
        private List<string> KurumKodu { get; }
        private string ResimKlasoru { get; }
        private Dictionary<string, GirisCikis> Resimler { get; set; } = new Dictionary<string, GirisCikis>();

        public HareketResmiIstegiKontrolEt(SunucuServisi servis, string kurumKodu, string resimKlasoru, string terminalTuru)
        {
            Servis = servis;
            TerminalTuru = terminalTuru;
            // Photos are looked for in the HareketResimleri subfolder of the given folder.
            ResimKlasoru = Path.Combine(resimKlasoru, "HareketResimleri");
            // The codes are split on commas without trimming, so "A,B" gives two codes and an
            // empty string gives one empty code.
            KurumKodu = kurumKodu.Split(',').ToList();
        }
        private bool ProgramCalisiyormu(string ProgramIsmi)
        {
            // The process is matched by name without the .exe extension; any running process with
            // that name counts.
            return Process.GetProcessesByName(Path.GetFileNameWithoutExtension(ProgramIsmi)).Any();
        }
        public override void Calistir()
        {
            while (ProgramCalisiyormu("KapiKontrolTerminali.exe"))
            {
                // The pause comes first, so the first check happens 2 seconds after start, and
                // every skipped round still waits.
                Thread.Sleep(TimeSpan.FromSeconds(2));
                List<GirisCikis> istekler = new List<GirisCikis>();
                try
                {
                    istekler = Servis.HareketResmiIstekleri(KurumKodu, TerminalTuru);
                }
                catch (Exception ex)
                {
                    LogTut("Hareket resmi istekleri okunamadı", ex);
                    continue;
                }

                if (istekler.Count > 0)
                {
                    LogTut($"Hareket resimleri kontrol edildi: {istekler.Count} istek var");
                }

                // The dictionary is reused, so it is cleared before each round; its keys are file
                // paths, and a request for a path already listed replaces the earlier one, which
                // stays unanswered and comes again next round.
                Resimler.Clear();
                foreach (GirisCikis hareket in istekler)
                {
                    // The path follows HareketResmiCek's naming: date, time, KayitNo, then 1 for
                    // entry or 2 for exit, for example ..._42_1.jpg.
                    string DosyaYolu = Path.Combine(ResimKlasoru, $"{hareket.HareketZamani:yyyyMMdd}_{hareket.HareketZamani:HHmmss}_{hareket.KayitNo}_{(hareket.Giris ? "1" : "2")}.jpg");
                    LogTut("istenen resim: "+DosyaYolu);
                    if (!File.Exists(DosyaYolu))
                    {
                        LogTut("Hareket resmi bulunamadı: " + DosyaYolu);
                        // When the file is missing, HareketTuru is set to the direction opposite
                        // to Giris and the path is built and checked again. A request that still
                        // has no file is skipped this round.
                        hareket.HareketTuru = hareket.Giris ? GirisCikisTuru.Cikis : GirisCikisTuru.Giris;
                        DosyaYolu = Path.Combine(ResimKlasoru, $"{hareket.HareketZamani:yyyyMMdd}_{hareket.HareketZamani:HHmmss}_{hareket.KayitNo}_{(hareket.Giris ? "1" : "2")}.jpg");
                    }

                    if (!File.Exists(DosyaYolu))
                    {
                        LogTut("Hareket resmi bulunamadı: " + DosyaYolu);
                        continue;
                    }

                    Resimler[DosyaYolu] = hareket;
                }

                if (Resimler.Count == 0)
                {
                    continue;
                }

                // All found photos go in one upload call, keyed by their paths. Wait blocks the
                // loop until the upload ends, and any exception it throws is caught below and
                // skips to the next round.
                Task<bool> task = Task.Run(async () => await Servis.HareketResmiYukle(KurumKodu, TerminalTuru, Resimler));

                try
                {
                    task.Wait();
                }
                catch (Exception ex)
                {
                    LogTut("Hareket resimleri yüklenemedi", ex);
                    continue;
                }

                // A failed or false result is only logged; the requests are not retried here and
                // come back only if the server still lists them.
                if (task.IsFaulted || task.IsCanceled)
                {
                    LogTut("Hareket resimleri yükleme işlemi hata verdi veya iptal edildi");
                }
                else if (!task.Result)
                {
                    LogTut("Hareket resimleri yükleme işlemi başarısız oldu");
                }
                else
                {
                    LogTut("Hareket resmi başarıyla yüklendi");
                }
            }

            LogTut("KapıKontrol programı çalışmıyor");
        }
    }
}
