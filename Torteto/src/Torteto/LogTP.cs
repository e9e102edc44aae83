/*
 * Logs to the Log subfolder with no file suffix, appending exception messages and reversed stack
 * frames for HataSayisi to count.
 */
using System;
using System.Linq;

namespace Torteto
{
    public class LogTP : Log, ILog
    {
        private string LogKlasoru { get; }
        public LogTP(string logKlasoru)
        {
            LogKlasoru = System.IO.Path.Combine(logKlasoru, "Log");
        }

        public int HataSayisi()
        {
            return HataSay(LogKlasoru);
        }

        public void LogTut(string Mesaj, Exception Hata = null)
        {
            if (Hata != null)
            {
                Mesaj += ": " + Hata.Message;

                // Without a stack trace no "at line" text is added, so that entry is not counted
                // by HataSayisi.
                if (Hata.StackTrace != null)
                    Mesaj += ". at line " + string.Join(" > ", Hata.StackTrace.Split('\n').Select(konum => konum.Replace("konum: ", "").Trim()).Reverse());
            }

            LogYaz(Mesaj, LogKlasoru);

        }
    }
}
