/*
 * Provides the shared file logging for the ILog classes. Each message is appended, in ISO-8859-9,
 * to a per-day text file in a given folder, named yyyy.MM.dd plus an optional space and suffix.
 * Error counting relies on the "at line" marker that the subclasses append when an exception is
 * logged. Write failures are dropped rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace Torteto
{
    public abstract class Log
    {
        #region HataSay(string DosyaYolu, string DosyaEki)
        protected int HataSay(string DosyaYolu, string DosyaEki = null)
        {
            // Counts only today's file; suffix kc looks for "yyyy.MM.dd kc.txt", and a missing
            // file means zero.
            string DosyaAdı = Path.Combine(DosyaYolu, DateTime.Now.ToString("yyyy.MM.dd") + (!string.IsNullOrEmpty(DosyaEki) ? (" " + DosyaEki) : "") + ".txt");

            if (!File.Exists(DosyaAdı))
                return 0;

            List<string> Hatalar = new List<string>();

            try
            {
                // FileShare.ReadWrite lets the count run while a writer still has the file open.
                using (var SR = new StreamReader(File.Open(DosyaAdı, FileMode.Open, FileAccess.Read, FileShare.ReadWrite), Encoding.GetEncoding("iso-8859-9")))
                {
                    string Satir = "";
                    while (!SR.EndOfStream)
                    {
                        Satir = SR.ReadLine();
                        if (Satir != null && Satir.Contains("at line"))
                            Hatalar.Add(Satir);
                    }
                }
            }
            catch (Exception)
            {
                // Returns the fixed value 99999 instead of a count when reading fails.
                return 99999;
            }
            return Hatalar.Count;
        }
        #endregion

        #region LogYaz(string Mesaj, string DosyaYolu, string DosyaEki)
        protected void LogYaz(string Mesaj, string DosyaYolu, string DosyaEki = null)
        {
            // A path that points at an existing file is replaced by its folder.
            DosyaYolu = (File.Exists(DosyaYolu)) ? Path.GetDirectoryName(DosyaYolu) : DosyaYolu;
            string DosyaAdı = Path.Combine(DosyaYolu, DateTime.Now.ToString("yyyy.MM.dd") + (!string.IsNullOrEmpty(DosyaEki) ? (" " + DosyaEki) : "") + ".txt");

            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(DosyaAdı));
            }
            catch (Exception)
            {
                return;
            }


            if (!File.Exists(DosyaAdı))
            {
                try
                {
                    File.Create(DosyaAdı).Close();
                }
                catch (Exception)
                {
                    return;
                }
            }

            try
            {
                // Each line holds a millisecond timestamp, a tab, the process id padded to eight
                // digits in parentheses (1234 becomes 00001234), another tab, then the message.
                File.AppendAllText(DosyaAdı, DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss:fff") + "\t (" + string.Format("{0:D8}", Process.GetCurrentProcess().Id) + ") \t" + Mesaj + Environment.NewLine, Encoding.GetEncoding("iso-8859-9"));
            }
            catch (Exception)
            {
                return;
            }
        }

        #endregion
    }
}
