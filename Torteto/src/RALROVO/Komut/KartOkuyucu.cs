/*
 * Shared base for serial card readers. It holds the port, window handle, delay, test mode and
 * turnstile opener that the subclasses set up, plus the wait loop they start from.
 * SeriPortuKontrolEt checks once a second until the port appears in the system list, then calls
 * the subclass's SeriPortOku. The readers shown call SeriPortuKontrolEt again when their port
 * vanishes, so the two alternate until kc.st appears or the window is lost.
 */
using Torteto;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;

namespace RALROVO.Komut
{
    internal abstract class KartOkuyucu : Komut
    {
        public ILog LogKC { get; set; }

        protected string PortAdi;
        protected KartOkuyucuTuru KartOkuyucuTuru;
        protected string COMKontrol;
        protected int UykuSuresi;
        protected SerialPort SeriPort;
        protected IntPtr TextBoxIsaretcisi;
        protected string SonOkunanDeger = "";
        /// <summary>
        /// Evaluated on every read, so each loop check asks the system for the current port list.
        /// </summary>
        protected bool SeriPortVar => SeriPortVarMi();
        protected bool TestModu = false;
        protected IKomut TurnikeAc;
        protected abstract void SeriPortOku();

        /// <summary>
        /// These messages go only to LogKC and are dropped when none is set.
        /// </summary>
        protected void LogTutKC(string Mesaj, Exception Hata = null)
        {
            LogKC?.LogTut(Mesaj, Hata);
        }

        protected void SeriPortuKontrolEt(List<string> SanalCOM)
        {
            while (!SeriPortVar)
            {
                if (File.Exists(Directory.GetCurrentDirectory() + "\\kc.st"))
                {
                    LogTut("kc.st dosyası görüldü");
                    break;
                }
                TextBoxIsaretcisi = IsletimSistemi.PenceredeTextboxBul("KKKARTOKUYUCU", int.Parse(COMKontrol), false);
                if (TextBoxIsaretcisi == IntPtr.Zero) 
                {
                    LogTut("Kartokuyucu pencere işaretçisi bulunamadı [" + COMKontrol + "] at line: " +TextBoxIsaretcisi.ToString());
                    break;
                }
                LogTutKC("Seri port bulunamadı: " + PortAdi);
                // While waiting, each virtual COM is reported with status 0 and a fresh run time,
                // with its name reduced to the number, for example "COM7" to "7".
                foreach (string sanalCom in SanalCOM)
                {
                    IsletimSistemi?.KartOkuyucuCalismaZamaniniGuncelle(sanalCom.ToLower().Replace("com", "").Trim(), DateTime.Now);
                    IsletimSistemi?.KartOkuyucuPortDurumunuGuncelle(sanalCom.ToLower().Replace("com", "").Trim(), "0");
                }
                Thread.Sleep(1000);
            }

            // This point is reached when the port appears, kc.st is found or the window is lost.
            // Reading starts only in the first case, because the other two leave kc.st present or
            // a zero handle.
            if (TextBoxIsaretcisi != IntPtr.Zero && !File.Exists(Directory.GetCurrentDirectory() + "\\kc.st"))
            {
                SeriPortOku();
            }
        }

        private bool SeriPortVarMi(int Deneme = 0)
        {
            string[] PortListesi = new string[0];

            // Deneme counts the tries and is handed to the recursive call, so a failing
            // GetPortNames is retried up to three times.
            try
            {
                Deneme++;
                PortListesi = SerialPort.GetPortNames();
            }
            catch (Exception ex)
            {
                // After the fourth failed call the error is logged, and the empty list makes the
                // result false.
                if (Deneme <= 3)
                {
                    Thread.Sleep(1000);
                    return SeriPortVarMi(Deneme);
                }
                else
                    LogTut("Aktif olan seri portlar okunamadı",ex);
            }
            // The port name is compared upper case, for example "com3" as "COM3", with the system
            // list.
            return PortListesi.Contains(PortAdi.ToUpper());
        }
    }
}
