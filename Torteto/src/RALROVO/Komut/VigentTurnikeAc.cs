/*
 * Sends a nine-byte frame over a serial port to the device address given at construction. The
 * constructor builds the frame once: the address goes at index 2, and the byte at index 7 is
 * chosen from the address. Calistir closes the port if it is open, reopens it, writes the frame,
 * waits 25 ms and closes the port.
 */
using Torteto;
using System;
using System.IO.Ports;
using System.Threading;

namespace RALROVO.Komut
{
    class VigentTurnikeAc : Komut
    {
        private readonly string PortAdi;
        private readonly int Adres;
        private SerialPort SeriPort;
        private byte[] TurnikeAcEmri;

        public VigentTurnikeAc(string portAdi, int adres)
        {
            PortAdi = portAdi;
            Adres = adres;
            // ReceivedBytesThreshold keeps its default of 1: Mono's setter throws NotImplementedException.
            SeriPort = new SerialPort() { PortName = PortAdi, BaudRate = 115200, Parity = Parity.None, StopBits = StopBits.One, DataBits = 8, Handshake = Handshake.None };
            // The cast keeps only the low eight bits of adres. Index 7 starts as 0x00 and stays
            // 0x00 for any address the switch below doesn't list.
            TurnikeAcEmri = new byte[] { 0x02, 0xff, (byte)adres, 0x05, 0x11, 0x2b, 0x35, 0x00, 0x03 };
            // The address is matched by its uppercase hexadecimal text, so only 0x96 to 0x9D (150
            // to 157) set index 7. For example, adres 151 becomes "97", and index 7 becomes 0x35.
            switch (adres.ToString("X"))
            {
                case "96":
                    TurnikeAcEmri[7] = 0x34;
                    break;
                case "97":
                    TurnikeAcEmri[7] = 0x35;
                    break;
                case "98":
                    TurnikeAcEmri[7] = 0x41;
                    break;
                case "99":
                    TurnikeAcEmri[7] = 0x42;
                    break;
                case "9A":
                    TurnikeAcEmri[7] = 0x38;
                    break;
                case "9B":
                    TurnikeAcEmri[7] = 0x39;
                    break;
                case "9C":
                    TurnikeAcEmri[7] = 0x45;
                    break;
                case "9D":
                    TurnikeAcEmri[7] = 0x46;
                    break;
            }
        }

        public override void Calistir()
        {
            LogTut(PortAdi + " - " + Adres.ToString());
            if (SeriPort.IsOpen)
            {
                try
                {
                    SeriPort.Close();
                }
                catch (Exception ex) { LogTut("Turnike açma işlemi öncesi seri port açık durumda ve kapatılamadı [" + PortAdi + "]", ex); }
            }
            if (!SeriPort.IsOpen)
            {
                try
                {
                    SeriPort.Open();
                }
                catch (Exception ex)
                {
                    // HResult is added to the message so the error code of the failed open appears
                    // in the log; the run then ends without writing.
                    LogTut("Turnike açma işlemi için seri port açılamadı [" + PortAdi + "] (" + ex.HResult + ")", ex);
                    return;
                }
            }
            try
            {
                SeriPort.Write(TurnikeAcEmri, 0, TurnikeAcEmri.Length);
                // string.Join writes each byte in decimal, separated by spaces.
                LogTut(string.Join(" ", TurnikeAcEmri));
            }
            catch (Exception ex) { LogTut("Turnike açılamadı [" + PortAdi + "]", ex); }

            // The pause before closing is fixed, unlike TortetoTurnikeAc, where the wait comes
            // from the constructor.
            Thread.Sleep(25);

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
