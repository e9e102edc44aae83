/*
 * Extension helpers for strings, enums, byte counts and data readers. PhoneNumber, ReplaceForSMS
 * and ToUpperAll prepare text for SMS and display. GetString and GetInt32 find a column by name
 * through the private Oku and turn a missing column or a database NULL into a default value
 * instead of throwing.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;

namespace Torteto
{
    /// <summary>
    /// Projede her yerde kullanılan yardımcı uzantı metotları.
    /// </summary>
    public static class Uzantilar
    {
        /// <summary>
        /// Turkish culture makes upper-casing map "i" to "İ" and "ı" to "I", which invariant rules
        /// do not.
        /// </summary>
        private static readonly CultureInfo Turkce = new CultureInfo("tr-TR");

        /// <summary>
        /// A null array gives false; Contains compares strings exactly, with case mattering.
        /// </summary>
        public static bool InArray(this string Deger, string[] Dizi) => Dizi != null && Dizi.Contains(Deger);

        public static string NullIfWhiteSpace(this string Deger) => string.IsNullOrWhiteSpace(Deger) ? null : Deger;

        /// <summary>
        /// Türk cep telefonunu tek biçime getirir: 5XXXXXXXXX (10 hane). Cep numarası değilse "".
        /// </summary>
        public static string PhoneNumber(this string Deger)
        {
            // Keeps digits only: "0532 000 00 00" becomes "05320000000", which has 11 digits.
            string Rakamlar = new string((Deger ?? "").Where(char.IsDigit).ToArray());
            // The country code is stripped only when exactly 12 digits start with 90, so
            // "905320000000" becomes "5320000000".
            if (Rakamlar.StartsWith("90") && Rakamlar.Length == 12) Rakamlar = Rakamlar.Substring(2);
            // An 11-digit number with a leading trunk zero loses it: "05320000000" becomes
            // "5320000000".
            if (Rakamlar.StartsWith("0") && Rakamlar.Length == 11) Rakamlar = Rakamlar.Substring(1);
            // Only ten digits starting with 5 pass; landline numbers and other lengths give "".
            return Rakamlar.Length == 10 && Rakamlar[0] == '5' ? Rakamlar : "";
        }

        /// <summary>
        /// Türkçe harfleri SMS'te sorun çıkarmayan Latin karşılıklarına çevirir.
        /// </summary>
        public static string ReplaceForSMS(this string Deger)
        {
            if (Deger == null) return null;
            // Only these twelve letters change; every other character passes through unchanged.
            return Deger.Replace("ç", "c").Replace("Ç", "C").Replace("ğ", "g").Replace("Ğ", "G").Replace("ı", "i").Replace("İ", "I")
                .Replace("ö", "o").Replace("Ö", "O").Replace("ş", "s").Replace("Ş", "S").Replace("ü", "u").Replace("Ü", "U");
        }

        public static string ToUpperAll(this string Deger) => Deger?.ToUpper(Turkce);

        public static string GetDescription(this Enum Deger)
        {
            // Looks up the enum field by name; for a value the enum does not define, GetField
            // returns null and the plain name or number is returned.
            var Alan = Deger.GetType().GetField(Deger.ToString());
            var Aciklama = Alan?.GetCustomAttributes(typeof(DescriptionAttribute), false).OfType<DescriptionAttribute>().FirstOrDefault();
            return Aciklama?.Description ?? Deger.ToString();
        }

        /// <summary>
        /// Divides by 1024 twice: 1048576 bytes gives 1.0 and 524288 gives 0.5.
        /// </summary>
        public static double AsMB(this long Bayt) => Bayt / 1024d / 1024d;

        /// <summary>
        /// Replacements run in array order, so text produced by an earlier replacement can match a
        /// later entry.
        /// </summary>
        public static string Replace(this string Deger, string[] Arananlar, string Yeni)
        {
            foreach (string Aranan in Arananlar)
                Deger = Deger.Replace(Aranan, Yeni);
            return Deger;
        }

        /// <summary>
        /// Returns the first column whose name matches, ignoring case; a missing column and a NULL
        /// value both give null, so callers cannot tell them apart.
        /// </summary>
        private static object Oku(IDataRecord Kayit, string Kolon)
        {
            for (int i = 0; i < Kayit.FieldCount; i++)
                if (string.Equals(Kayit.GetName(i), Kolon, StringComparison.OrdinalIgnoreCase))
                    return Kayit.IsDBNull(i) ? null : Kayit.GetValue(i);
            return null;
        }

        /// <summary>
        /// Kolonun metin değeri; kolon yoksa ya da NULL ise varsayılan.
        /// </summary>
        public static string GetString(this IDataReader Kayit, string Kolon, string Varsayilan)
        {
            object Deger = Oku(Kayit, Kolon);
            if (Deger == null) return Varsayilan;
            // A date at midnight is written as "yyyy-MM-dd" alone; any other time adds "
            // HH:mm:ss".
            if (Deger is DateTime Zaman) return Zaman.TimeOfDay == TimeSpan.Zero ? Zaman.ToString("yyyy-MM-dd") : Zaman.ToString("yyyy-MM-dd HH:mm:ss");
            // Invariant culture keeps a decimal point as "." whatever the machine's regional
            // settings are.
            return Convert.ToString(Deger, CultureInfo.InvariantCulture);
        }

        public static int GetInt32(this IDataReader Kayit, string Kolon)
        {
            object Deger = Oku(Kayit, Kolon);
            // NULL, a missing column or blank text gives 0; other text goes to Convert.ToInt32 and
            // throws if it is not numeric.
            return Deger == null || Convert.ToString(Deger).Trim() == "" ? 0 : Convert.ToInt32(Deger, CultureInfo.InvariantCulture);
        }
    }
}
