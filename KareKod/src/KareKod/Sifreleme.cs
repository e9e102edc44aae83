/*
 * Obscures strings by XOR-ing them with a fixed key and Base64-encoding the result, with some
 * Base64 characters swapped for other text. Sifrele uses an instance key and the iso-8859-9 code
 * page. QRSifrele and QRSifreCoz share a static key and form a round trip.
 */
using System;
using System.Text;

namespace KareKod
{
    public class Sifreleme
    {
        private readonly string SifrelemeAnahtari = "<ENCRYPTION_KEY>";
        private static readonly string QRSifrelemeAnahtari = "<QR_ENCRYPTION_KEY>";

        public String Sifrele(String Metin)
        {
            // Empty input skips encoding and returns an empty string.
            if (Metin.Length == 0)
                return "";
            string Sifrelenmis = XOREncryption(Metin, this.SifrelemeAnahtari);
            Sifrelenmis = System.Convert.ToBase64String(Encoding.GetEncoding("iso-8859-9").GetBytes(Sifrelenmis));
            return Sifrelenmis.Replace("+", "XYZ").Replace("=", "XYA").Replace("/", "XYB");
        }

        private string XOREncryption(string Veri, string SifrelemeAnahtari)
        {
            string output = "";
            for (int i = 0; i < Veri.Length; i++)
            {
                // iso-8859-9 is single-byte, so each character yields one byte.
                byte[] Vbyt = Encoding.GetEncoding("iso-8859-9").GetBytes(Veri.Substring(i, 1));
                // The key repeats: with a 5-character key, position 7 uses key index 2.
                byte[] Kbyt = Encoding.GetEncoding("iso-8859-9").GetBytes(SifrelemeAnahtari.Substring(i % SifrelemeAnahtari.Length, 1));
                int sonuc = Vbyt[0] ^ Kbyt[0];
                output += System.Convert.ToString((char)sonuc);
            }
            return output;
        }

        public static String QRSifrele(String Metin)
        {
            string Sifrelenmis = "";
            for (int i = 0; i < Metin.Length; i++)
            {
                // XOR on UTF-16 character values; applying the same key again restores them, which
                // QRSifreCoz relies on.
                Sifrelenmis += System.Convert.ToString((char)(Metin[i] ^ QRSifrelemeAnahtari[i % QRSifrelemeAnahtari.Length]));
            }
            Sifrelenmis = System.Convert.ToBase64String(Encoding.UTF8.GetBytes(Sifrelenmis));
            return Sifrelenmis.Replace("+", "%2B").Replace("/", "%2F").Replace("=", "%3D");
        }

        public static String QRSifreCoz(String Metin)
        {
            // The escapes are reversed before decoding, because FromBase64String rejects the
            // percent tokens.
            string Sifrelenmis = Metin.Replace("%2B", "+").Replace("%2F", "/").Replace("%3D", "=");
            string Cozulmus = "";
            Sifrelenmis = Encoding.UTF8.GetString(System.Convert.FromBase64String(Sifrelenmis));
            for (int i = 0; i < Sifrelenmis.Length; i++)
            {
                Cozulmus += System.Convert.ToString((char)(Sifrelenmis[i] ^ QRSifrelemeAnahtari[i % QRSifrelemeAnahtari.Length]));
            }
            return Cozulmus;
        }
    }
}
