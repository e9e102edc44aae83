/*
 * Sends a fixed byte message over a serial port each time Calistir runs. The port is configured
 * once in the constructor (115200 baud, 8 data bits, no parity, one stop bit, no handshake) and
 * reused. Each run closes the port if it is open, reopens it, writes, waits UykuSuresi
 * milliseconds and closes it again.
 */
using Torteto;
using System;
using System.IO.Ports;
using System.Threading;

namespace RALROVO.Komut
{
    class TortetoTurnikeAc : Komut
    {
        public bool AKS { get; set; }
        private readonly int UykuSuresi;
        private readonly SerialPort SeriPort;
        private readonly string PortAdi;

        public TortetoTurnikeAc(string portAdi, int uykuSuresi)
        {
            PortAdi = portAdi;
            UykuSuresi = uykuSuresi;

            SeriPort = new SerialPort()
            {
                PortName = PortAdi,
                BaudRate = 115200,
                Parity = Parity.None,
                StopBits = StopBits.One,
                DataBits = 8,
                Handshake = Handshake.None
            };
        }

        public override void Calistir()
        {
            // AKS picks between the two payloads; the second is two characters, each converted to
            // a single byte with Convert.ToByte.
            var gonderilecekBytes = AKS ? new byte[] { 2, 0xFF, 0x96, 0x05, 0x11, 0x2B, 0x35, 0x34, 0x03 } : new byte[] { Convert.ToByte('R'), Convert.ToByte('È') };

            if (SeriPort.IsOpen)
            {
                try
                {
                    SeriPort.Close();
                }
                catch (Exception ex) { LogTut("Turnike açma işlemi öncesi seri port açık durumda ve kapatılamadı [" + PortAdi + "]", ex); }
            }
            // If opening fails, the run ends here, without writing or sleeping.
            if (!SeriPort.IsOpen)
            {
                try
                {
                    SeriPort.Open();
                }
                catch (Exception ex)
                {
                    LogTut("Turnike açma işlemi için seri port açılamadı [" + PortAdi + "]", ex);
                    return;
                }
            }
            try
            {
                SeriPort.Write(gonderilecekBytes, 0, gonderilecekBytes.Length);
            }
            catch (Exception ex) { LogTut("Turnike açılamadı [" + PortAdi + "]", ex); }

            // The wait happens even when the write failed, keeping the port open for UykuSuresi ms
            // before it is closed.
            Thread.Sleep(UykuSuresi);
            if (SeriPort.IsOpen)
            {
                try
                {
                    SeriPort.Close();
                }
                catch (Exception ex) { LogTut("Turnike açma işlemi sonrası seri port kapatılamadı [" + PortAdi + "]", ex); }
            }
        }
    }
}
