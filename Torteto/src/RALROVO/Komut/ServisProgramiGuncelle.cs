/*
 * Replaces a program in the application folder with a copy from the update server and then starts
 * it. The download goes to a side file ending in .yeni, so a failed download leaves the current
 * program untouched. Only after a successful download is the existing file moved into a
 * timestamped backup folder and the new file moved into its place.
 */
using System;
using System.IO;
using Torteto;

namespace RALROVO.Komut
{
    /// <summary>
    /// Adı verilen programı sunucunun güncelleme klasöründen indirir; eskisini Yedek/&lt;yyyyMMdd_HHmmss&gt;
    /// altına taşır, yenisini yerine koyar ve başlatır.
    /// </summary>
    class ServisProgramiGuncelle : Komut
    {
        readonly string ProgramAdi;
        readonly SunucuServisi Sunucu;
        readonly BilgisayarServisi Bilgisayar;

        public ServisProgramiGuncelle(string programAdi, SunucuServisi sunucu, BilgisayarServisi bilgisayar)
        {
            ProgramAdi = programAdi;
            Sunucu = sunucu;
            Bilgisayar = bilgisayar;
        }

        public override void Calistir()
        {
            if (ProgramAdi.Trim() == "")
            {
                LogTut("Güncellenecek program belirtilmemiş at line");
                return;
            }

            // Path.GetFileName drops any directory parts, so the target always lies in the base
            // folder, while the full name is still what is requested from the server.
            string Hedef = Path.Combine(AppContext.BaseDirectory, Path.GetFileName(ProgramAdi));
            string Indirilen = Hedef + ".yeni";
            if (!Sunucu.ProgramIndir(ProgramAdi, Indirilen))
            {
                LogTut("Program indirilemedi at line: " + ProgramAdi);
                return;
            }

            if (File.Exists(Hedef))
            {
                string YedekKlasoru = Path.Combine(AppContext.BaseDirectory, "Yedek", DateTime.Now.ToString("yyyyMMdd_HHmmss"));
                Directory.CreateDirectory(YedekKlasoru);
                File.Move(Hedef, Path.Combine(YedekKlasoru, Path.GetFileName(Hedef)));
            }
            File.Move(Indirilen, Hedef);
            LogTut("Program güncellendi: " + ProgramAdi);

            // This goes through BaslatmaBilgisi, so under Mono a managed exe is launched via mono.
            // The returned success flag is not checked.
            Bilgisayar.ProgramCalistir(Hedef, "");
        }
    }
}
