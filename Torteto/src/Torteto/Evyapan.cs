/*
 * Sends SMS batches to one provider through an intermediate gateway rather than calling the
 * provider directly. Each send method builds the provider's JSON body by string concatenation and
 * wraps it, with the provider URL and an HTTP Basic header, into a url=…&header=…&content=… text.
 * That text passes through Kripto when one is set, is posted to Ayarlar.SMSGatewayURL, and the
 * method blocks until the reply is read. Failures during the post are caught and logged instead of
 * thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Torteto
{
    public class Evyapan : SMSServis, ISMSServisi
    {
        private string KullaniciAdi { get; }
        private string Sifre { get; }
        private string ApiAdresi { get; } = "http://panel2.evyapanltd.com.tr:9587/";
        private string GatewayAdresi { get; } = Ayarlar.SMSGatewayURL;
        private HttpClient Istemci { get; } = new HttpClient();

        public Evyapan(string kullaniciAdi, string sifre)
        {
            KullaniciAdi = kullaniciAdi;
            Sifre = sifre;
            // This is a process-wide setting, so creating any provider instance changes the
            // protocol for every later connection in the process.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            Istemci.Timeout = TimeSpan.FromMinutes(1);
        }

        public override void AyniMesajiCokKisiyeGonder(Model.SMSKullanicisi SMSBilgileri, string Mesaj, List<string> Alicilar)
        {
            // sendingType 1 sends one content to all numbers, and JsonConvert.ToString quotes and
            // escapes the message. Numbers are joined with "," inside one pair of quotes, so
            // recipients a and b give ["a","b"] after PhoneNumber(), and an empty list gives [""].
            string postVeri = "{ \"type\": 1,\"sendingType\": 1,"
                + $"\"title\": \"{DateTime.Now:yyyy_MM_dd_HH_mm_ss}\","
                + $"\"sender\": \"{SMSBilgileri.Orjinator}\","
                + $"\"content\": {JsonConvert.ToString(Mesaj)},"
                + $"\"numbers\": [\"{string.Join("\",\"", Alicilar.Select(Alici => Alici.PhoneNumber()))}\"],"
                + "\"encoding\": 1,\"validity\": 60,\"commercial\": false }";

            if (Ayarlar.SMSLoglariniDetayliTut)
                LogTut("SMS Metni: " + postVeri);

            string Response = "";

            try
            {
                // Headers inside the wrapper are separated by |. The Basic token is base64 of
                // user:password in ASCII, so user a and password b give YTpi.
                string Veri = $"url=" + ApiAdresi + $"sms/create&header=Authorization: Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes(KullaniciAdi + ":" + Sifre)) + "|Content-Type: application/json;charset=UTF-8&content=" + postVeri;

                LogTut("SMS Kanalı: 8d8");
                // With Kripto set, the whole wrapper is XOR-encoded with its key and
                // base64-encoded, with +, = and / swapped for letter groups; otherwise it travels
                // as plain text.
                Task<HttpResponseMessage> gonder = Istemci.PostAsync(GatewayAdresi, new StringContent(Kripto != null ? Kripto.Sifrele(Veri) : Veri, Encoding.UTF8));
                gonder.Wait();
                // A non-success HTTP status does not throw here; its body is read and logged like
                // any other reply.
                Response = gonder.Result.Content.ReadAsStringAsync().Result;
            }
            catch (Exception hata)
            {
                // Returning here skips the reply log below.
                Log?.LogTut("Aynı mesaj çok kişiye gönderilemedi", hata);
                return;
            }

            Log?.LogTut("Evyapan cevap: " + Response);
        }

        public override void FarkliMesajiCokKisiyeGonder(Model.SMSKullanicisi SMSBilgileri, List<SMSMesaj> AlicilarVeMesajlar)
        {
            List<string> MesajListesi = new List<string>();
            foreach (SMSMesaj Guncellenecek in AlicilarVeMesajlar)
            {
                // Each recipient gets its own object, so two entries yield {"nr":"x",
                // "msg":"…"},{"nr":"y", "msg":"…"} inside numbers; sendingType 2 marks this
                // per-number content.
                MesajListesi.Add("{\"nr\":\"" + Guncellenecek.GSMNO.PhoneNumber() + "\", \"msg\":" + JsonConvert.ToString(Guncellenecek.Icerik) + "}");
            }

            string postVeri = "{ \"type\": 1,\"sendingType\": 2,\"encoding\": 1,\"validity\": 60,\"commercial\": false,"
                + $"\"title\": \"{DateTime.Now:yyyy_MM_dd_HH_mm_ss}\",\"numbers\": ["
                + (string.Join(",", MesajListesi))
                + "],"
                + $"\"sender\": \"{SMSBilgileri.Orjinator}\" }}";

            if (Ayarlar.SMSLoglariniDetayliTut)
                LogTut("SMS Metni: " + postVeri);

            string Response = "";

            try
            {
                string Veri = $"url=" + ApiAdresi + $"sms/create&header=Authorization: Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes(KullaniciAdi + ":" + Sifre)) + "|Content-Type: application/json;charset=UTF-8&content=" + postVeri;

                LogTut("SMS Kanalı: 8d8");
                Task<HttpResponseMessage> gonder = Istemci.PostAsync(GatewayAdresi, new StringContent(Kripto != null ? Kripto.Sifrele(Veri) : Veri, Encoding.UTF8));
                gonder.Wait();
                Response = gonder.Result.Content.ReadAsStringAsync().Result;
            }
            catch (Exception hata)
            {
                Log?.LogTut("Farklı mesaj çok kişiye gönderilemedi", hata);
                return;
            }

            Log?.LogTut("Evyapan cevap: " + Response);
        }
    }

}
