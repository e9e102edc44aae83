/*
 * Reads this machine's identity and starts external programs. HDDSeriNo uses the Win32
 * GetVolumeInformation call on C:\ and MACAdresi picks a network adapter; both log failures and
 * return an empty string instead of throwing. ProgramCalistir builds its start info with
 * BaslatmaBilgisi, which SunucuServisi also uses, and reports the outcome as a bool.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;

namespace Torteto
{
    /// <summary>
    /// Bu bilgisayarın kimliği (disk seri no, MAC adresi) ve program başlatma.
    /// </summary>
    public class BilgisayarServisi
    {
        public ILog Log { get; set; }
        public string AlpemixDosyasi { get; }

        public BilgisayarServisi(string alpemixDosyasi)
        {
            AlpemixDosyasi = alpemixDosyasi;
        }

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool GetVolumeInformation(string rootPathName, StringBuilder volumeNameBuffer, int volumeNameSize, out uint volumeSerialNumber, out uint maximumComponentLength, out uint fileSystemFlags, StringBuilder fileSystemNameBuffer, int nFileSystemNameSize);

        /// <summary>
        /// Sistem sürücüsünün (C:\) birim seri numarası, onaltılık; okunamazsa "".
        /// </summary>
        public string HDDSeriNo()
        {
            try
            {
                // The two 261-character buffers are required by the call but are ignored here.
                // Example: serial 0x00AB12CD prints as "00AB12CD", because X8 keeps leading zeros.
                // A call that returns false also falls through to "".
                if (GetVolumeInformation("C:\\", new StringBuilder(261), 261, out uint SeriNo, out _, out _, new StringBuilder(261), 261))
                    return SeriNo.ToString("X8");
            }
            catch (Exception Hata)
            {
                Log?.LogTut("HDD seri no okunamadı", Hata);
            }
            return "";
        }

        /// <summary>
        /// Çalışan ilk ağ kartının MAC adresi (geri döngü hariç); yoksa "".
        /// </summary>
        public string MACAdresi()
        {
            try
            {
                // Adapters with a 6-byte address, excluding loopback, are sorted so those that are
                // Up come first. OrderByDescending is stable, so ties keep the order they were
                // listed in, and a down adapter is still returned when none is up. The result
                // looks like 00-1A-2B-3C-4D-5E.
                return NetworkInterface.GetAllNetworkInterfaces()
                    .Where(Kart => Kart.NetworkInterfaceType != NetworkInterfaceType.Loopback && Kart.GetPhysicalAddress().GetAddressBytes().Length == 6)
                    .OrderByDescending(Kart => Kart.OperationalStatus == OperationalStatus.Up)
                    .Select(Kart => string.Join("-", Kart.GetPhysicalAddress().GetAddressBytes().Select(b => b.ToString("X2"))))
                    .FirstOrDefault() ?? "";
            }
            catch (Exception Hata)
            {
                Log?.LogTut("MAC adresi okunamadı", Hata);
                return "";
            }
        }

        public bool ProgramCalistir(string Yol, string Argumanlar)
        {
            try
            {
                Log?.LogTut("Program başlatılıyor: " + Yol + " " + Argumanlar);
                // Disposing the Process object only releases its handle; the started program keeps
                // running.
                using (var Islem = new Process())
                {
                    Islem.StartInfo = BaslatmaBilgisi(Yol, Argumanlar);
                    Islem.Start();
                }
                return true;
            }
            catch (Exception Hata)
            {
                Log?.LogTut("Program başlatılamadı: " + Yol + " at line", Hata);
                return false;
            }
        }

        /// <summary>
        /// Mono yönetilen bir exe'yi kendini çalıştıran dosyayla açar; adı değişmiş kopyada (bundle) bu o kopyadır, bu yüzden mono ile açılır.
        /// Program kendi klasöründe başlar (bundle'ın program klasörü çalışma klasörüdür).
        /// </summary>
        internal static ProcessStartInfo BaslatmaBilgisi(string Yol, string Argumanlar)
        {
            // Under Mono the type Mono.Runtime exists. If the path also loads as a .NET assembly,
            // it is run as mono "<path>" args; otherwise the file is started directly. The working
            // directory is always the exe's own folder.
            bool Mono = Type.GetType("Mono.Runtime") != null && YonetilenExe(Yol);
            return new ProcessStartInfo(Mono ? "mono" : Yol, Mono ? "\"" + Yol + "\" " + Argumanlar : Argumanlar) { UseShellExecute = false, CreateNoWindow = true, WorkingDirectory = Path.GetDirectoryName(Path.GetFullPath(Yol)) };
        }

        private static bool YonetilenExe(string Yol)
        {
            try
            {
                // GetAssemblyName throws for a native or unreadable file, and that case counts as
                // not managed.
                AssemblyName.GetAssemblyName(Yol);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
