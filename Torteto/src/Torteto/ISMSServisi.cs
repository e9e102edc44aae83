/*
 * SMS sending contract whose timeout, crypto and log dependencies are settable properties. It
 * sends either one text to many recipients or a separate text to each recipient, using
 * SMSKullanicisi account details.
 */
using System;
using System.Collections.Generic;
using Torteto.Model;

namespace Torteto
{
    public interface ISMSServisi
    {
        TimeSpan Timeout { get; set; }
        KriptoServisi Kripto { get; set; }
        ILog Log { get; set; }
        void AyniMesajiCokKisiyeGonder(SMSKullanicisi SMSBilgileri, string Mesaj, List<string> Alicilar);
        void FarkliMesajiCokKisiyeGonder(SMSKullanicisi SMSBilgileri, List<SMSMesaj> AlicilarVeMesajlar);
        bool Win7Mi { get; set; }
    }
}
