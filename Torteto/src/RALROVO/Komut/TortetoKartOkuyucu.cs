/*
 * Polls a MIFARE reader over a serial port with a fixed read command, passes each new card number
 * into a text box of the KKKARTOKUYUCU window and opens the turnstile through TortetoTurnikeAc.
 * Calistir checks the OS service and the window, then the wait loop in KartOkuyucu hands over to
 * SeriPortOku. On each pass SeriPortOku opens the port, writes the command, reads the reply and
 * closes the port. The text box also serves as a command channel from the other program, read by
 * ProgramMesajiOku through its character count. One character of the reply can switch the opener
 * to AKS mode.
 */
using Torteto;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Text;
using System.Threading;

namespace RALROVO.Komut
{
    internal class TortetoKartOkuyucu : KartOkuyucu
    {
        /// <summary>
        /// Sent unchanged on every pass of SeriPortOku.
        /// </summary>
        protected byte[] okumaKomutu = new byte[8] { 0x02, 0xff, 0x96, 0x04, 0x0b, 0x36, 0x34, 0x03 };

        public TortetoKartOkuyucu(string portAdi, string comKontrol, int uykuSuresi)
        {
            // Input without a prefix becomes lower case "com5"; SeriPortVarMi upper-cases it to
            // match the port list.
            PortAdi = portAdi.ToLower().StartsWith("com") ? portAdi.ToUpper() : "com" + portAdi;
            // Only the number is kept: "COM7" or "com7" gives "7", and "7" stays as is. Calistir
            // passes it to int.Parse, which throws if anything else is left.
            COMKontrol = comKontrol.ToLower().StartsWith("com") ? comKontrol.ToLower().Replace("com", "") : comKontrol;
            // A delay of 0 becomes 70 ms; since the delay is slept twice per pass, a pass then
            // lasts at least 140 ms.
            UykuSuresi = uykuSuresi == 0 ? 70 : uykuSuresi;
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
            // The opener gets the adjusted delay, not the raw argument.
            TurnikeAc = new TortetoTurnikeAc(PortAdi, UykuSuresi);
        }

        /// <summary>
        /// If there is no OS service, or the text box for this reader number is not found, this
        /// only logs and returns. Otherwise it stays in the wait and read loops until they stop.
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

            TextBoxIsaretcisi = IsletimSistemi.PenceredeTextboxBul("KKKARTOKUYUCU", int.Parse(COMKontrol), false);
            if (TextBoxIsaretcisi == IntPtr.Zero)
            {
                LogTut("Kartokuyucu pencere işaretçisi bulunamadı ["+ COMKontrol + "] at line: " + TextBoxIsaretcisi.ToString());
                return;
            }
            SeriPortuKontrolEt(new List<string> { COMKontrol });
        }

        protected override void SeriPortOku()
        {
            int PortDurumu = 0;
            // Each pass ends early on kc.st or a lost window. Otherwise it refreshes the run time,
            // handles a text box command, does one full open, write, wait, read and close
            // exchange, and reports PortDurumu.
            while (SeriPortVar)
            {
                if (File.Exists(Directory.GetCurrentDirectory() + "\\kc.st"))
                {
                    LogTut("kc.st dosyası görüldü");
                    break;
                }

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
                // PortDurumu is the port status reported to the OS service: 0 means not open or the
                // write failed, 1 means open, 2 means data was read.
                PortDurumu = SeriPort.IsOpen ? 1 : 0;
                string sonOkunaneleman = "";
                if (SeriPort.IsOpen)
                {
                    
                    try
                    {
                        SeriPort.Write(okumaKomutu,0,okumaKomutu.Length);
                     }
                    catch (Exception ex)
                    {
                        LogTutKC("Seri porta oku emri verilemedi [" + PortAdi + "]", ex);
                        PortDurumu = 0;
                    }
                    Thread.Sleep(UykuSuresi);
                    try
                    {
                        // Only what arrived during the UykuSuresi wait is read; an empty buffer
                        // gives an empty string, and the status stays 0 or 1.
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
                    // The raw reply is compared, so a card still on the reader is not handled
                    // again. An empty reply in between, or test mode, lets the same card through
                    // again.
                    if (SonOkunanDeger != sonOkunaneleman || TestModu)
                    {
                        SonOkunanDeger = sonOkunaneleman;
                        if (sonOkunaneleman.Length >= 11)
                        {
                            // If character 4 is "b", AKS is set on the opener. Nothing in this
                            // class sets it back, so later openings stay in AKS mode.
                            if (sonOkunaneleman.Substring(4,1) == "b")
                            {
                                (TurnikeAc as TortetoTurnikeAc).AKS = true;
                            }
                            // Drops the first 7 characters and the last 3. A 20-character reply
                            // keeps positions 7 to 16, ten characters, before spaces are removed;
                            // the minimum of 11 leaves one character.
                            sonOkunaneleman = sonOkunaneleman.Substring(7);
                            sonOkunaneleman = sonOkunaneleman.Substring(0, sonOkunaneleman.Length - 3);
                            sonOkunaneleman = sonOkunaneleman.Replace(" ", "");
                            
                            // Checked again so that a command typed in the meantime is handled
                            // before the card number is written into the box; for counts 3, 5, 9
                            // and 10 the box is also cleared.
                            ProgramMesajiOku();

                            if (sonOkunaneleman != "RR")
                            {
                                IsletimSistemi?.TextBoxIcineDegerYaz(TextBoxIsaretcisi, sonOkunaneleman);
                                LogTut("Com" + COMKontrol + (TestModu ? " Test Modunda" : "") + " okundu : " + sonOkunaneleman);
                                // A read opens the turnstile only in test mode; otherwise the
                                // other program must send the 3-character command.
                                if (TestModu)
                                {
                                    TurnikeAc.Calistir();
                                    LogTut("Turnike açıldı");
                                }
                            }
                        }
                    }
                }
                IsletimSistemi?.KartOkuyucuPortDurumunuGuncelle(COMKontrol, PortDurumu.ToString());
                Thread.Sleep(UykuSuresi);
            }
            // After the loop the port is closed. Unless kc.st exists or the window is gone,
            // control returns to the wait loop until the port comes back.
            SeriPort.Close();

            if (TextBoxIsaretcisi != IntPtr.Zero && !File.Exists(Directory.GetCurrentDirectory() + "\\kc.st"))
            {
                SeriPortuKontrolEt(new List<string> { COMKontrol });
            }
        }

        /// <summary>
        /// Reads only the length of the text box, not its text. A length of 9 turns test mode on,
        /// 10 turns it off, 3 opens the turnstile when test mode is off, and 5 is only cleared.
        /// Those four lengths are cleared after handling so each acts once, while other lengths
        /// stay. A read that throws leaves the count at 0, and a missing OS service gives null;
        /// neither does anything.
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
                    LogTutKC("TP programının TextBox içeriği silinemedi", ex);
                }
        }
    }
}
