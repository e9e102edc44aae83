/*
 * Logs to the LogRALROVO subfolder of the given folder under the kc suffix, turning exceptions
 * into the "at line" form that HataSayisi counts.
 */
using System;
using System.Linq;

namespace Torteto
{
    public class LogKC : Log, ILog
    {
        private string LogKlasoru { get; }
        public LogKC(string logKlasoru)
        {
            LogKlasoru = System.IO.Path.Combine(logKlasoru, "LogRALROVO");
        }

        public int HataSayisi()
        {
            return HataSay(LogKlasoru, "kc");
        }

        public void LogTut(string Mesaj, Exception Hata = null)
        {
            if (Hata != null)
            {
                // Stack frames are reversed and joined, so frames A then B become "B > A".
                Mesaj += ": " + Hata.Message + ". at line " + string.Join(" > ", (Hata.StackTrace ?? "").Split('\n').Select(konum => konum.Replace("konum: ", "").Trim()).Reverse());
            }

            LogYaz(Mesaj, LogKlasoru, "kc");
        }
    }
}
