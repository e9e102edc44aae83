/*
 * Runs the database cleanup that deletes faulty records from the tables and logs whether it
 * succeeded.
 */
using Torteto;

namespace RALROVO.Komut
{
    internal class HataliKayitDuzelt : Komut
    {
        private readonly VeritabaniServisi Veritabani;

        public HataliKayitDuzelt(VeritabaniServisi veritabani)
        {
            Veritabani = veritabani;
        }
        public override void Calistir()
        {
            // Success is judged only by the returned flag.
            bool sonuc = Veritabani.TablolardanHataliKayitlariSil();

            if (!sonuc)
            {
                LogTut("Hatalı kayıtlar düzeltilemedi");
                return;
            }

            LogTut("Hatalı kayıtlar düzeltildi");
        }
    }
}
