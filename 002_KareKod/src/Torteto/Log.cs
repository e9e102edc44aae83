using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Torteto
{
    public abstract class Log
    {
        protected void LogYaz(string mesaj, string dosyaYolu, string dosyaEki)
        {
            var _dosyaYolu = File.Exists(dosyaYolu) ? Path.GetDirectoryName(dosyaYolu) : dosyaYolu;
            _dosyaYolu = Path.Combine(_dosyaYolu, DateTime.Now.ToString("yyyy.MM.dd") + (dosyaEki != "" ? " " + dosyaEki : "") + ".txt");
            try
            {
                if (!Directory.Exists(Path.GetDirectoryName(_dosyaYolu)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(_dosyaYolu));
                }
                if (!File.Exists(_dosyaYolu))
                {
                    File.Create(_dosyaYolu).Close();
                }
                using (StreamWriter writer = new StreamWriter(File.Open(_dosyaYolu, FileMode.Append, FileAccess.Write, FileShare.ReadWrite), System.Text.Encoding.Default))
                {
                    writer.WriteLine(DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss:fff") + "\t (" + Process.GetCurrentProcess().Id + ") \t" + mesaj);
                }
            }
            catch { }
        }

        protected int HataSay(string dosyaYolu, string dosyaEki)
        {
            string _dosyaYolu = Path.Combine(dosyaYolu, DateTime.Now.ToString("yyyy.MM.dd") + (dosyaEki != "" ? " " + dosyaEki : "") + ".txt");
            if (!File.Exists(_dosyaYolu))
                return 0;

            List<string> lines = new List<string>();
            try
            {
                using (FileStream fs = File.Open(_dosyaYolu, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    using (StreamReader reader = new StreamReader(fs))
                    {
                        while (!reader.EndOfStream)
                        {
                            lines.Add(reader.ReadLine());
                        }
                    }
                }
            }
            catch
            {
                return 99999;
            }
            return lines.Where(x => x.Contains("at line")).Count();
        }
    }

    public class LogTP : Log, ILog
    {
        readonly string logKlasoru;
        public LogTP(string logKlasoru)
        {
            this.logKlasoru = Path.Combine(logKlasoru, "Log");
        }

        public int HataSayisi()
        {
            return HataSay(logKlasoru, "");
        }

        public void LogTut(string mesaj)
        {
            LogYaz(mesaj, logKlasoru, "");
        }
    }

    public class LogRalrovo : Log, ILog
    {
        readonly string logKlasoru;
        public LogRalrovo(string logKlasoru)
        {
            this.logKlasoru = Path.Combine(logKlasoru, "LogRalrovo");
        }

        public int HataSayisi()
        {
            return HataSay(logKlasoru, "ralrovo");
        }

        public void LogTut(string mesaj)
        {
            LogYaz(mesaj, logKlasoru, "ralrovo");
        }
    }

    public class LogKC : Log, ILog
    {
        readonly string logKlasoru;
        public LogKC(string logKlasoru)
        {
            this.logKlasoru = Path.Combine(logKlasoru, "LogRALROVO");
        }

        public int HataSayisi()
        {
            return HataSay(logKlasoru, "kc");
        }

        public void LogTut(string mesaj)
        {
            LogYaz(mesaj, logKlasoru, "kc");
        }
    }
}
