/*
 * Defines the message record and the base for SMS providers. Olustur picks a concrete provider by
 * key; callers then set Kripto, Log and Win7Mi, which the providers read at send time. Subclasses
 * implement the two send methods and log through the null-safe LogTut helper.
 */
using Torteto.Model;
using System;
using System.Collections.Generic;

namespace Torteto
{
    public struct SMSMesaj
    {
        public string KayitNo { get; set; }
        public string GSMNO { get; set; }
        public string Icerik { get; set; }
    }
    public abstract class SMSServis : ISMSServisi
    {
        /// <summary>
        /// Keys match exactly and case-sensitively; an unknown key throws ArgumentException.
        /// </summary>
        public static ISMSServisi Olustur(string ServisSaglayici, string KullaniciAdi, string Sifre)
        {
            ISMSServisi SMSServis;

            switch (ServisSaglayici)
            {
                case "kobikom-yeni":
                    // Both kobikom variants get only KullaniciAdi as their constructor argument;
                    // Sifre is not passed to them.
                    SMSServis = new KobikomYeni(KullaniciAdi);
                    break;
                case "kobikom":
                    SMSServis = new Kobikom(KullaniciAdi);
                    break;
                case "gold":
                    SMSServis = new Gold(KullaniciAdi, Sifre);
                    break;
                case "evyapan":
                    SMSServis = new Evyapan(KullaniciAdi, Sifre);
                    break;
                default:
                    throw new System.ArgumentException("Bilinmeyen SMS Servis Sağlayıcı: " + ServisSaglayici);
            }

            return SMSServis;
        }

        #region Abstract
        public abstract void AyniMesajiCokKisiyeGonder(SMSKullanicisi SMSBilgileri, string Mesaj, List<string> Alicilar);
        public abstract void FarkliMesajiCokKisiyeGonder(SMSKullanicisi SMSBilgileri, List<SMSMesaj> AlicilarVeMesajlar);
        #endregion

        public TimeSpan Timeout { get; set; }
        public KriptoServisi Kripto { get; set; }
        public ILog Log { get; set; }
        public bool Win7Mi { get; set; }

        /// <summary>
        /// Does nothing when Log is unset.
        /// </summary>
        protected void LogTut(string mesaj, Exception Hata = null)
        {
            Log?.LogTut(mesaj, Hata);
        }
    }
}
