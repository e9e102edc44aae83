namespace RALROVO.Komut
{
    /// <summary>
    /// Wakes the monitor or puts it to sleep through the operating-system service.
    /// </summary>
    class MonitorAcKapat : Komut
    {
        private readonly bool Ac;

        public MonitorAcKapat(bool ac)
        {
            Ac = ac;
        }

        public override void Calistir()
        {
            if (IsletimSistemi == null)
            {
                LogTut("İşletim sistemi servisi atanmamış at line");
                return;
            }

            if (Ac)
                IsletimSistemi.MonitorAc();
            else
                IsletimSistemi.MonitorKapat();

            LogTut(Ac ? "Monitör açıldı" : "Monitör kapatıldı");
        }
    }
}
