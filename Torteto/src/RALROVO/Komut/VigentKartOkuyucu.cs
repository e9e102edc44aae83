using System.Linq;
using System.Text;

namespace RALROVO.Komut
{
    /// <summary>
    /// Polls like TortetoKartOkuyucu, but the read command carries the controller address and the
    /// turnstile is opened by VigentTurnikeAc at that address.
    /// </summary>
    internal class VigentKartOkuyucu : TortetoKartOkuyucu
    {
        public VigentKartOkuyucu(string port, string comKontrol, string adres) : base(port, comKontrol, 70)
        {
            KartOkuyucuTuru = KartOkuyucuTuru.VIGENT;
            int Adres = int.Parse(adres);
            TurnikeAc = new VigentTurnikeAc(PortAdi, Adres);
            // Bytes 5 and 6 are the ASCII hex of the XOR of the bytes before them, as in VigentTurnikeAc.
            okumaKomutu = new byte[] { 0x02, 0xff, (byte)Adres, 0x04, 0x0b, 0, 0, 0x03 };
            Encoding.ASCII.GetBytes(okumaKomutu.Take(5).Aggregate(0, (Xor, Bayt) => Xor ^ Bayt).ToString("X2")).CopyTo(okumaKomutu, 5);
        }
    }
}
