/*
 * Base for all commands. The runner hands in a log and an operating-system service through the two
 * setter methods, and subclasses read them through protected getters. A service that was not
 * handed in stays null, and LogTut then does nothing.
 */
using System;

namespace RALROVO.Komut
{
    /// <summary>
    /// Bütün komutların tabanı: log ve işletim sistemi servisi Calistir'dan önce verilir.
    /// </summary>
    public abstract class Komut : IKomut
    {
        protected global::Torteto.ILog Log { get; private set; }
        protected global::Torteto.IIsletimSistemi IsletimSistemi { get; private set; }

        public abstract void Calistir();

        public void LogServisi(global::Torteto.ILog log)
        {
            Log = log;
        }

        public void IsletimSistemiServisi(global::Torteto.IIsletimSistemi isletimSistemi)
        {
            IsletimSistemi = isletimSistemi;
        }

        protected void LogTut(string Mesaj, Exception Hata = null)
        {
            Log?.LogTut(Mesaj, Hata);
        }
    }
}
