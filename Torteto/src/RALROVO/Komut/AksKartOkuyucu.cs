/*
 * Polls a MIFARE reader on a serial port, writes each new card number into a text box of the
 * KKKARTOKUYUCU window and opens the turnstile through a TortetoTurnikeAc set to AKS mode.
 * Calistir checks the OS service and the window, then SeriPortuKontrolEt from KartOkuyucu waits
 * for the port and hands over to SeriPortOku. SeriPortOku loops until the port disappears, the
 * window is lost or a kc.st file shows up in the working directory. The same text box also carries
 * commands the other way: ProgramMesajiOku reads its character count to switch test mode or open
 * the turnstile, then clears it.
 */
using RALROVO.Torteto;
using Torteto;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Text;
using System.Threading;

namespace RALROVO.Komut
{
    /// <summary>
    /// Same polling as TortetoKartOkuyucu, but the card number comes from a different position in the
    /// reply and the opener always runs in AKS mode.
    /// </summary>
    internal class AksKartOkuyucu : KartOkuyucu
    {
        public AksKartOkuyucu(string portAdi, string comKontrol, int uykuSuresi)
        {
            // Port names are normalized: "com3" becomes "COM3" and a bare "3" becomes "com3".
            // COMKontrol keeps only the number, so "COM7" and "7" both give "7"; it is later
            // passed to int.Parse, so it must be numeric.
            PortAdi = portAdi.ToLower().StartsWith("com") ? portAdi.ToUpper() : "com" + portAdi;
            COMKontrol = comKontrol.ToLower().StartsWith("com") ? comKontrol.ToLower().Replace("com", "") : comKontrol;
            // Unlike TortetoKartOkuyucu, a delay of 0 is kept as is, so both sleeps become zero and
            // polling runs without pause.
            UykuSuresi = uykuSuresi;
            KartOkuyucuTuru = KartOkuyucuTuru.MIFARE;
            SeriPort = new SerialPort
            {
                PortName = PortAdi,
                BaudRate = 115200,
                Parity = Parity.None,
                StopBits = StopBits.One,
                DataBits = 8,
                Handshake = Handshake.None
            };
            // The opener is given the normalized port name and the same delay as the poll loop.
            TurnikeAc = new TortetoTurnikeAc(PortAdi, UykuSuresi);
            (TurnikeAc as TortetoTurnikeAc).AKS = true;
        }

        /// <summary>
        /// If no OS service is set, or the text box for this reader number cannot be found in the
        /// window, this only logs and returns. Otherwise control passes to SeriPortuKontrolEt and
        /// stays in the wait and read loops for as long as polling lasts.
        /// </summary>
        public override void Calistir()
        {
            if (IsletimSistemi == null)
            {
                LogTut("İşletim sistemi servisi atanmamış at line");
                return;
            }

            if (LogKC != null)
            {
                TurnikeAc.LogServisi(LogKC);
            }

            // int.Parse throws here if COMKontrol holds anything but digits.
            TextBoxIsaretcisi = IsletimSistemi.PenceredeTextboxBul("KKKARTOKUYUCU", int.Parse(COMKontrol), false);
            if (TextBoxIsaretcisi == IntPtr.Zero)
            {
                LogTut("Kartokuyucu pencere işaretçisi bulunamadı [" + COMKontrol + "] at line: " + TextBoxIsaretcisi.ToString());
                return;
            }
            SeriPortuKontrolEt(new List<string> { COMKontrol });
        }

        /// <summary>
        /// Each pass checks the stop conditions again, stamps the reader's run time and handles any
        /// pending text box command. It then opens the port, sends the read request, waits
        /// UykuSuresi, takes whatever bytes have arrived and closes the port, so the port is open
        /// only for one exchange.
        /// </summary>
        protected override void SeriPortOku()
        {
            int PortDurumu = 0;
            // The same fixed 8-byte request is written once per pass.
            byte[] okumaKomutu = new byte[8] { 0x02, 0xff, 0x96, 0x04, 0x0b, 0x36, 0x34, 0x03 };
            while (SeriPortVar)
            {
                // A kc.st file in the working directory stops this loop and also keeps the check
                // after the loop from restarting the port wait.
                if (File.Exists(Directory.GetCurrentDirectory() + "\\kc.st"))
                {
                    LogTut("kc.st dosyası görüldü");
                    break;
                }
                // The window is looked up on every pass; if the text box disappears, polling ends
                // and does not restart, because the check after the loop needs a non-zero handle.
                TextBoxIsaretcisi = IsletimSistemi.PenceredeTextboxBul("KKKARTOKUYUCU", int.Parse(COMKontrol), false);
                if (TextBoxIsaretcisi == IntPtr.Zero)
                {
                    LogTut("Kartokuyucu pencere işaretçisi bulunamadı [" + COMKontrol + "] at line: " + TextBoxIsaretcisi.ToString());
                    break;
                }

                IsletimSistemi?.KartOkuyucuCalismaZamaniniGuncelle(COMKontrol, DateTime.Now);

                ProgramMesajiOku();
                if (!SeriPort.IsOpen)
                    try
                    {
                        SeriPort.Open();
                    }
                    catch (Exception ex)
                    {
                        LogTutKC("Seri port, okuma işlemi için açılamadı [" + PortAdi + "]", ex);
                    }
                // Status trace: a failed open gives 0, and a failed write also gives 0 unless the
                // read or close then throws, which sets 1. Any non-empty reply ends at 2.
                PortDurumu = SeriPort.IsOpen ? 1 : 0;
                string sonOkunaneleman = "";
                if (SeriPort.IsOpen)
                {
                    
                    try
                    {
                        SeriPort.Write(okumaKomutu, 0, okumaKomutu.Length);
                        
                    }
                    catch (Exception ex)
                    {
                        LogTutKC("Seri porta oku emri verilemedi [" + PortAdi + "]", ex);
                        PortDurumu = 0;
                    }
                    // Only bytes already buffered after this wait are read; a reply slower than
                    // UykuSuresi is not part of this read.
                    Thread.Sleep(UykuSuresi);
                    try
                    {
                        byte[] okunanBaytlar = new byte[SeriPort.BytesToRead];
                        SeriPort.Read(okunanBaytlar, 0, okunanBaytlar.Length);
                        sonOkunaneleman = Encoding.Default.GetString(okunanBaytlar);

                        
                    }
                    catch (Exception ex)
                    {
                        LogTutKC("Seri port okunamadı [" + PortAdi + "]", ex);
                        PortDurumu = 1;
                    }
                    try
                    {
                        SeriPort.Close();
                    }
                    catch (Exception ex)
                    {
                        LogTutKC("Seri port, okuma işlemi ardından kapatılamadı [" + PortAdi + "]", ex);
                        PortDurumu = 1;
                    }
                    PortDurumu = sonOkunaneleman != "" ? 2 : PortDurumu;
                    // SonOkunanDeger holds the raw reply, so a card left on the reader that keeps
                    // giving the same bytes is handled once. An empty poll in between replaces it,
                    // and the next identical reply then counts as new; in test mode every reply is
                    // handled.
                    if (SonOkunanDeger != sonOkunaneleman || TestModu)
                    {
                        SonOkunanDeger = sonOkunaneleman;
                        Console.WriteLine(sonOkunaneleman);
                        if(sonOkunaneleman.Length >= 11)
                        {
                            // Takes up to 8 characters starting at index 9; a reply of 11 to 16
                            // characters, such as the reader's "RR", gives what is there.
                            sonOkunaneleman = sonOkunaneleman.Substring(9);
                            // For a 20-character reply, Substring(9) leaves 11 characters and this
                            // keeps the first 8, that is reply positions 9 to 16, before spaces
                            // are removed.
                            sonOkunaneleman = sonOkunaneleman.Substring(0, Math.Min(8, sonOkunaneleman.Length));
                            sonOkunaneleman = sonOkunaneleman.Replace(" ", "");
                            
                            // The box is checked again just before writing, so a waiting command
                            // is handled before the card number replaces the text; for counts 3,
                            // 5, 9 and 10 it is also cleared.
                            ProgramMesajiOku();

                            // A parsed value of "RR" is neither written to the box nor logged.
                            if (sonOkunaneleman != "RR")
                            {
                                IsletimSistemi?.TextBoxIcineDegerYaz(TextBoxIsaretcisi, sonOkunaneleman);
                                LogTut("Com" + COMKontrol + (TestModu ? " Test Modunda" : "") + " okundu : " + sonOkunaneleman);
                                // In test mode the reader opens the turnstile itself on each read.
                                // Outside test mode, opening waits for the 3-character command
                                // handled in ProgramMesajiOku.
                                if (TestModu)
                                {
                                    TurnikeAc.Calistir();
                                    LogTut("Turnike açıldı");
                                }
                            }
                        }
                    }
                }
                // The status is reported on every pass, including when the port could not be
                // opened.
                IsletimSistemi?.KartOkuyucuPortDurumunuGuncelle(COMKontrol, PortDurumu.ToString());
                // Together with the wait after the write, one pass takes at least twice
                // UykuSuresi.
                Thread.Sleep(UykuSuresi);
            }
            // After the loop the port is closed. If the window is still there and no kc.st exists,
            // control returns to SeriPortuKontrolEt to wait for the port, and that method calls
            // this one again.
            SeriPort.Close();

            if(TextBoxIsaretcisi != IntPtr.Zero && !File.Exists(Directory.GetCurrentDirectory() + "\\kc.st"))
            {
                SeriPortuKontrolEt(new List<string> { COMKontrol });
            }
        }
        /// <summary>
        /// The text box length works as a command from the other program: 9 characters turn test
        /// mode on, 10 turn it off, 3 open the turnstile unless test mode is on, and 5 is only
        /// cleared. These four lengths are cleared after handling so each acts once, and any other
        /// length is left in place. If the read throws, the count stays 0; with no OS service it is
        /// null; in both cases nothing happens.
        /// </summary>
        private void ProgramMesajiOku()
        {
            int? KarakterSayisi = 0;

            try
            {
                KarakterSayisi = IsletimSistemi?.TextBoxKarakterSayisiniOku(TextBoxIsaretcisi);
            }
            catch (Exception ex)
            {
                LogTutKC("TP programından TextBox içeriği okunamadı", ex);
            }

            if (KarakterSayisi.HasValue)
            {
                switch (KarakterSayisi.Value)
                {
                    case 9:
                        {
                            TestModu = true;
                            break;
                        }
                    case 3:
                        {
                            if (!TestModu)
                            {
                                TurnikeAc.Calistir();
                                LogTut("Turnike açıldı");
                            }
                            break;
                        }
                    case 10:
                        {
                            TestModu = false;
                            break;
                        }
                }
            }

            if (KarakterSayisi == 5 || KarakterSayisi == 10 || KarakterSayisi == 9 || KarakterSayisi == 3)
                try
                {
                    IsletimSistemi?.TextBoxIcineDegerYaz(TextBoxIsaretcisi, "");
                }
                catch (Exception ex)
                {
                    LogTutKC("TP programındaki TextBox içeriği silinemedi", ex);
                }
        }
    }
}
