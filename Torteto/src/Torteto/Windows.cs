using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32;

namespace Torteto
{
    public class Windows : IIsletimSistemi
    {
        #region MonitorAc()
        [DllImport("user32.dll", EntryPoint = "mouse_event")]
        private static extern void mouse_event(int dwFlags, int dx, int dy, int dwData, System.UIntPtr dwExtraInfo);

        /// <summary>
        ///     Bilgisayara bağlı monitörü uyandırır
        /// </summary>
        public void MonitorAc()
        {
            mouse_event(1, 0, 1, 0, System.UIntPtr.Zero);
        }
        #endregion

        #region MonitorKapat()
        [DllImport("user32.dll", EntryPoint = "SendMessage", CharSet = CharSet.Auto)]
        private static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, int wParam, int lParam);

        /// <summary>
        ///     Bilgisayara bağlı monitörün uyku moduna geçirir
        /// </summary>
        public void MonitorKapat()
        {
            SendMessage(GetConsoleWindow(), 0x0112, 0xF170, 2);
        }
        #endregion

        #region BilgisayariYenidenBaslat()
        /// <summary>
        ///     Bilgisayarı yeniden başlatır
        /// </summary>
        public void BilgisayariYenidenBaslat()
        {
            using (var proc = new Process())
            {
                proc.StartInfo = new ProcessStartInfo()
                {
                    FileName = "cmd",
                    Arguments = "/C shutdown /r /t 3",
                    UseShellExecute = false,
                    CreateNoWindow = true
                };
                proc.Start();
            }
        }
        #endregion

        #region PenceredeTextboxBul

        private const int GW_CHILD = 5;
        private const int GW_HWNDNEXT = 2;

        [DllImport("user32.dll", EntryPoint = "SendMessage", CharSet = CharSet.Auto)]
        public static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam,
            [MarshalAs(UnmanagedType.LPWStr)] string lParam);

        [DllImport("kernel32.dll")]
        private static extern IntPtr GetConsoleWindow();

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern IntPtr FindWindow(IntPtr Handle, string Caption);

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern IntPtr GetWindow(IntPtr hWnd, int uCmd);

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern long GetClassName(IntPtr hWnd, StringBuilder lpClassName, int nMaxCount);

        /// <summary>
        /// Başlığa göre bir pencerenin arayüzünde bulunan textbox'lardan sıra no'su belli olanın pointer'ını verir
        /// </summary>
        /// <param name="PencereBasligi">Pencerenin başlık yazısı</param>
        /// <param name="TextBoxSirasi">Bulunacak textbox'ın sıra numarası</param>
        /// <param name="ShortCut">Verilen pencerenin ilgili alt elemanlarında aramaya başlar. Boş geçilirse her zaman ilk textbox dönderilebilir veya bulunamayabilir.</param>
        /// <returns>Verilen sıra numarasındaki textbox'ın pointer'ı döndürülür</returns>
        /// <example>
        ///  <para>3 adet textbox pencerenin interface'inde olsun</para>
        ///  <para>TextBoxSirasi = 2 geçilsin</para>
        ///  <para>ShortCut = false olsun ki; pencerenin altındaki tüm alt niteliklere bakılarak sıra numarasısa en yakın olan textBox bulunsun</para>
        ///  <para>Return: 2. Textbox'ın pointer'ı dönderilir</para>
        /// </example> 
        public IntPtr PenceredeTextboxBul(string PencereBasligi, int TextBoxSirasi, bool ShortCut = false)
        {
            #region pointer bul

            //ilgili pencerenin pointer'ı bulunuyor
            IntPtr Ptr = GetWindow(FindWindow(IntPtr.Zero, PencereBasligi), GW_CHILD);

            //Ptr aranacak pencere bulunamadıysa
            if (Ptr.ToInt32() == 0)
                return IntPtr.Zero;

            #endregion

            //textbox'ları tek tek gezer
            StringBuilder className = new StringBuilder(255);
            int TBNo = 0;

            do
            {
                if (Ptr.ToInt32() == 0)
                    return IntPtr.Zero;

                try
                {
                    GetClassName(Ptr, className, className.Capacity);
                }
                catch
                {
                    return IntPtr.Zero;
                }

                if (className.ToString().Trim().IndexOf("TextBox") != -1)
                {
                    TBNo++;
                }

                if (!ShortCut && TBNo != TextBoxSirasi)
                {
                    Ptr = GetWindow(Ptr, GW_HWNDNEXT);
                }
            } while (TBNo != TextBoxSirasi && !ShortCut);

            return ShortCut && TBNo == 0 ? IntPtr.Zero : Ptr;
        }
        #endregion

        #region KartOkuyucuCalismaZamaniniGuncelle(string KapiKontrolNo, DateTime Zaman)
        protected string KitapliktanOku(string klasor, string altKlasor, string anahtar, RegistryHive topluluk = RegistryHive.CurrentUser, string yol = "Software\\VB and VBA Program Settings")
        {
            RegistryKey baseRegistryKey = RegistryKey.OpenBaseKey(topluluk, RegistryView.Default);
            RegistryKey sk1 = baseRegistryKey.OpenSubKey(yol + "\\" + klasor + "\\" + altKlasor, true);
            if (sk1 == null)
            {
                sk1 = baseRegistryKey.CreateSubKey(yol + "\\" + klasor + "\\" + altKlasor, true);
            }
            using (baseRegistryKey) using (sk1) return sk1.GetValue(anahtar)?.ToString();
        }

        protected void KitapligaYaz(string klasor, string altKlasor, string anahtar, string deger, RegistryHive topluluk = RegistryHive.CurrentUser, string yol = "Software\\VB and VBA Program Settings")
        {
            RegistryKey baseRegistryKey = RegistryKey.OpenBaseKey(topluluk, RegistryView.Default);
            RegistryKey sk1 = baseRegistryKey.OpenSubKey(yol + "\\" + klasor + "\\" + altKlasor, true);
            if (sk1 == null)
            {
                sk1 = baseRegistryKey.CreateSubKey(yol + "\\" + klasor + "\\" + altKlasor, true);
            }
            using (baseRegistryKey) using (sk1) sk1.SetValue(anahtar, deger);
        }

        public void KartOkuyucuCalismaZamaniniGuncelle(string PortNo, DateTime Zaman)
        {
            KitapligaYaz("KapiKontrolTerminali", "ComPort", "A" + PortNo, Zaman.ToString("dd.MM.yyyy HH:mm:ss"));
        }
        #endregion

        #region TextBoxKarakterSayisiniOku

        /// <summary>
        /// Verilen textBox pointer'ının içindeki karakter sayısını verir
        /// </summary>
        /// <param name="TextBoxIsaretcisi">Karakter sayısı bilgisi edinilmek istenen textbox pointer'ı</param>
        /// <returns>TextBox'ın içindeki karakter sayısı</returns>
        public int TextBoxKarakterSayisiniOku(IntPtr TextBoxIsaretcisi)
        {
            var result = SendMessage(TextBoxIsaretcisi, 0x000E, IntPtr.Zero, "");
            return result.ToInt32();
        }
        #endregion

        #region TextBoxIcineDegerYaz

        /// <summary>
        /// Verilen TextBox pointer'ının içindeki metni Deger olarak günceller
        /// </summary>
        /// <param name="textBoxIsaretcisi">Değer yazılmak istenen textbox pointer'ı</param>
        /// <param name="Deger">TextBox'ın içine yazılacak metin</param>
        public void TextBoxIcineDegerYaz(IntPtr textBoxIsaretcisi, string Deger)
        {
            SendMessage(textBoxIsaretcisi, 0x000C, IntPtr.Zero, Deger);
        }
        #endregion



        #region KartOkuyucuPortDurumunuGuncelle
        public void KartOkuyucuPortDurumunuGuncelle(string portNo, string Durum)
        {
            KitapligaYaz("KapiKontrolTerminali", "ComPort", portNo, Durum);
        }
        #endregion


        #region RALROVODurumuYaz
        public void RALROVODurumuYaz(string Mesaj)
        {
            //Kapi RALROVO Progress
            IntPtr Pen = PenceredeTextboxBul("Kapi RALROVO Progress", 1, true);
            if (Pen == IntPtr.Zero)
                return;

            TextBoxIcineDegerYaz(Pen, Mesaj);
        }
        #endregion




    }
}
