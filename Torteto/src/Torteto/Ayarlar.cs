/*
 * Exposes settings as static properties that read appSettings on every access, so nothing is
 * cached and a changed config is seen on the next read. A missing key gives its default, mostly an
 * empty string. The folder paths come from the application base directory, not from the config
 * file.
 */
using System;
using System.Configuration;
using System.IO;

namespace Torteto
{
    /// <summary>
    /// Programın ayarları: her değer exe'nin .config dosyasındaki appSettings'ten okunur.
    /// </summary>
    public static class Ayarlar
    {
        /// <summary>
        /// ConfigurationManager gives null for a missing key. Only null is replaced, so a key that
        /// is present with an empty value stays empty.
        /// </summary>
        private static string Oku(string Anahtar, string Varsayilan = "") => ConfigurationManager.AppSettings[Anahtar] ?? Varsayilan;

        /// <summary>exe'nin bulunduğu klasör</summary>
        public static string ProgramKlasoru => AppDomain.CurrentDomain.BaseDirectory;
        public static string TerminalIniYolu => Path.Combine(ProgramKlasoru, "terminal.ini");
        public static string AlpemixDosyasi => Oku("AlpemixDosyasi");
        public static string SQLPHPURL => Oku("SQLPHPURL");
        public static string WebSoketURL => Oku("WebSoketURL");
        public static string SMSGatewayURL => Oku("SMSGatewayURL");
        public static string KobikomURL => Oku("KobikomURL");
        public static string KobikomYeniURL => Oku("KobikomYeniURL");
        public static string GuncellemeURL => Oku("GuncellemeURL");
        public static string HareketResmiYuklemeURL => Oku("HareketResmiYuklemeURL");
        public static string SifrelemeAnahtari => Oku("SifrelemeAnahtari");
        public static string VeritabaniAdi => Oku("VeritabaniAdi", "vtkapi");
        public static string VeritabaniKullaniciAdi => Oku("VeritabaniKullaniciAdi");
        public static string VeritabaniSifre => Oku("VeritabaniSifre");
        public static string LogKlasorYolu => ProgramKlasoru;
        public static string OgrenciResmiURL => Oku("OgrenciResmiURL");
        /// <summary>
        /// Only the exact lowercase text "true" turns this on; "True" or "1" leave it off.
        /// </summary>
        public static bool SMSLoglariniDetayliTut => Oku("SMSLoglariniDetayliTut") == "true";
    }
}
