/*
 * Logging contract: records a message with an optional exception and reports an error count.
 */
using System;

namespace Torteto
{
    public interface ILog
    {
        void LogTut(string Mesaj, Exception Hata = null);
        int HataSayisi();
    }
}
