/*
 * Asks the operating-system service to restart the machine. When that service was not handed in,
 * it only logs and returns.
 */
namespace RALROVO.Komut
{
    /// <summary>
    /// Restarts the computer through the operating-system service.
    /// </summary>
    class YenidenBaslat : Komut
    {
        public override void Calistir()
        {
            if (IsletimSistemi == null)
            {
                LogTut("İşletim sistemi servisi atanmamış at line");
                return;
            }

            // An exception from the restart call is logged here rather than reaching the command
            // runner.
            try
            {
                IsletimSistemi.BilgisayariYenidenBaslat();
                LogTut("Bilgisayar yeniden başlatılıyor");
            }
            catch (System.Exception Hata)
            {
                LogTut("Bilgisayar yeniden başlatılamadı at line", Hata);
            }
        }
    }
}
