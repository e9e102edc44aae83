using System;
using System.Text;

namespace Torteto
{
    /// <summary>
    /// Metins stringini xor shifreleme ile sirilar ve sifreli metin en son base64 olarak encode edilir.
    /// Sifrelemede kullanilan anahtara göre kodlama yapilmasi istendi.
    /// </summary>
    public class KriptoServisi
    {
        private string SifreAnahtari { get; }
        public KriptoServisi(string sifreAnahtari)
        {
            SifreAnahtari = sifreAnahtari;
        }

        /// <summary>
        /// Metins stringini xor shifreleme ile sirilar ve sifreli metin en son base64 olarak encode edilir.
        /// </summary>
        /// <param name="Metin">Sifrelenecek metin</param>
        /// <returns>Sifreli metin. XYZ-XYA-XYB karakterlerin + = / yerine gecirilmis hali. Url deki kulbeyi bozmamak icin</returns>
        public string Sifrele(string Metin)
        {
            //Seçilen karakterler önbelleğe alınıp, xor şifreleniyor
            if (Metin.Length == 0)
                return "";

            string Sifreli = XOREncryption(Metin);

            //son halde string base 64 olarak encode ediliyor
            Sifreli = Convert.ToBase64String(Encoding.GetEncoding("iso-8859-9").GetBytes(Sifreli));

            //olusan sifreli parolada bulunan karakter değiştiriliyor
            //(url icerisinde parametre oldugu icin sıkıntı oluyor) .
            return Sifreli.Replace("+", "XYZ").Replace("=", "XYA").Replace("/", "XYB");
        }

        internal string SifreCoz(string Metin)
        {
            if (Metin == null || Metin.Length == 0)
                return "";


            Metin = Encoding.GetEncoding("iso-8859-9").GetString(Convert.FromBase64String(Metin.Replace("XYZ", "+").Replace("XYA", "=").Replace("XYB", "/")));
            //sifreleme uygulanıyor ve metin dönderiliyor
            return XOREncryption(Metin);
        }

        #region Şifreleme
        //XOR sifreleme icın
        private string XOREncryption(string Metin)
        {
            string gidecekveri = "";

            for (int i = 0; i < Metin.Length; i++)
            {
                byte[] tmpHarf = Encoding.GetEncoding("iso-8859-9").GetBytes(Metin.Substring(i, 1));
                byte[] tmpAnahtar = Encoding.GetEncoding("iso-8859-9").GetBytes(SifreAnahtari.Substring(i % SifreAnahtari.Length, 1));
                gidecekveri += ((char)(tmpHarf[0] ^ tmpAnahtar[0])).ToString();
            }
            return gidecekveri;
        }
        #endregion


    }
}
