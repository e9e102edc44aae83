using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;

namespace RALROVO.Komut
{
    /// <summary>
    /// Polls like TortetoKartOkuyucu, but the read command carries the controller address and the
    /// turnstile is opened by VigentTurnikeAc at that address.
    /// </summary>
    internal class VigentKartOkuyucu : KartOkuyucu
    {
        private readonly byte[] OkumaKomutu;

        public VigentKartOkuyucu(string port, string comKontrol, string adres)
        {
            PortAdi = port.ToLower().StartsWith("com") ? port.ToUpper() : "com" + port;
            COMKontrol = comKontrol.ToLower().StartsWith("com") ? comKontrol.ToLower().Replace("com", "") : comKontrol;
            UykuSuresi = 70;
            KartOkuyucuTuru = KartOkuyucuTuru.VIGENT;
            SeriPort = new SerialPort
            {
                PortName = PortAdi,
                BaudRate = 115200,
                Parity = Parity.None,
                StopBits = StopBits.One,
                DataBits = 8,
                Handshake = Handshake.None
            };
            int Adres = int.Parse(adres);
            TurnikeAc = new VigentTurnikeAc(PortAdi, Adres);
            // Bytes 5 and 6 are the ASCII hex of the XOR of the bytes before them, as in VigentTurnikeAc.
            OkumaKomutu = new byte[] { 0x02, 0xff, (byte)Adres, 0x04, 0x0b, 0, 0, 0x03 };
            Encoding.ASCII.GetBytes(OkumaKomutu.Take(5).Aggregate(0, (Xor, Bayt) => Xor ^ Bayt).ToString("X2")).CopyTo(OkumaKomutu, 5);
        }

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
                LogTut("Kartokuyucu pencere işaretçisi bulunamadı [" + COMKontrol + "] at line: " + TextBoxIsaretcisi.ToString());
                return;
            }
            SeriPortuKontrolEt(new List<string> { COMKontrol });
        }

        protected override void SeriPortOku()
        {
            int KO = 0;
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
                KO = SeriPort.IsOpen ? 1 : 0;
                string sonOkunaneleman = "";
                if (SeriPort.IsOpen)
                {
                    try
                    {
                        SeriPort.Write(OkumaKomutu, 0, OkumaKomutu.Length);
                    }
                    catch (Exception ex)
                    {
                        LogTutKC("Seri porta oku emri verilemedi [" + PortAdi + "]", ex);
                        KO = 0;
                    }
                    Thread.Sleep(UykuSuresi);
                    try
                    {
                        byte[] outEvmResult = new byte[SeriPort.BytesToRead];
                        SeriPort.Read(outEvmResult, 0, outEvmResult.Length);
                        sonOkunaneleman = Encoding.Default.GetString(outEvmResult);
                    }
                    catch (Exception ex)
                    {
                        LogTutKC("Seri port okunamadı [" + PortAdi + "]", ex);
                        KO = 1;
                    }
                    try
                    {
                        SeriPort.Close();
                    }
                    catch (Exception ex)
                    {
                        LogTutKC("Seri port, okuma işlemi ardından kapatılamadı [" + PortAdi + "]", ex);
                        KO = 1;
                    }
                    KO = sonOkunaneleman != "" ? 2 : KO;
                    if (SonOkunanDeger != sonOkunaneleman || TestModu)
                    {
                        SonOkunanDeger = sonOkunaneleman;
                        if (sonOkunaneleman.Length >= 11)
                        {
                            sonOkunaneleman = sonOkunaneleman.Substring(7);
                            sonOkunaneleman = sonOkunaneleman.Substring(0, sonOkunaneleman.Length - 3);
                            sonOkunaneleman = sonOkunaneleman.Replace(" ", "");

                            ProgramMesajiOku();

                            if (sonOkunaneleman != "RR")
                            {
                                IsletimSistemi?.TextBoxIcineDegerYaz(TextBoxIsaretcisi, sonOkunaneleman);
                                LogTut("Com" + COMKontrol + (TestModu ? " Test Modunda" : "") + " okundu : " + sonOkunaneleman);
                                if (TestModu)
                                {
                                    TurnikeAc.Calistir();
                                    LogTut("Turnike açıldı");
                                }
                            }
                        }
                    }
                }
                IsletimSistemi?.KartOkuyucuPortDurumunuGuncelle(COMKontrol, KO.ToString());
                Thread.Sleep(UykuSuresi);
            }
            SeriPort.Close();

            if (TextBoxIsaretcisi != IntPtr.Zero && !File.Exists(Directory.GetCurrentDirectory() + "\\kc.st"))
            {
                SeriPortuKontrolEt(new List<string> { COMKontrol });
            }
        }

        /// <summary>
        /// Reads the gate program's command from the text box length, as TortetoKartOkuyucu does.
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
            switch (KarakterSayisi)
            {
                case 9:
                    TestModu = true;
                    break;
                case 3:
                    if (!TestModu)
                    {
                        TurnikeAc.Calistir();
                        LogTut("Turnike açıldı");
                    }
                    break;
                case 10:
                    TestModu = false;
                    break;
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
