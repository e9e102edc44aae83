/*
 * Sends SMS batches to a provider through the same gateway wrapper, but here the user name and
 * password travel inside the JSON body rather than in an Authorization header. The single-text
 * method posts to sendSMS with one message object listing every number. The per-recipient method
 * posts to multiSendSMS with one message object per entry. A caught failure does not end either
 * method, so the reply log still runs with an empty response.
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
    public class Gold : SMSServis, ISMSServisi
    {

        private string KullaniciAdi { get; }
        private string Sifre { get; }
        private HttpClient Istemci { get; } = new HttpClient();
        private string ApiAdresi { get; } = "http://lorsator.goldmesaj.net/api/";
        private string GatewayAdresi { get; } = Ayarlar.SMSGatewayURL;

        public Gold(string kullaniciAdi, string sifre)
        {
            KullaniciAdi = kullaniciAdi;
            Sifre = sifre;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            Istemci.Timeout = TimeSpan.FromMinutes(1);
        }

        public override void AyniMesajiCokKisiyeGonder(Model.SMSKullanicisi SMSBilgileri, string Mesaj, List<string> Alicilar)
        {
            LogTut(string.Format("{0} adet SMS gönderilecek", Alicilar.Count));

            // Only the inner fields are built first, so the detailed log below shows sender,
            // numbers and text without credentials. sdate is the local send time as
            // yyyyMMddHHmmss, and recipients are joined as given, without PhoneNumber().
            var Mesajcik = $"\"sdate\": \"{DateTime.Now:yyyyMMddHHmmss}\","
                + "\"vperiod\":\"48\",\"message\": {\"sender\": \"" + SMSBilgileri.Orjinator + "\",\"gsm\": "
                + "[\"" + string.Join("\",\"", Alicilar) + "\"],"
                + "\"text\":" + JsonConvert.ToString(Mesaj) + ",\"utf8\":\"1\" }";

            if (Ayarlar.SMSLoglariniDetayliTut)
                LogTut("SMS Metni: " + Mesajcik);

            // Wraps the fragment into the full object, e.g. {"username": "u", "password": "p",
            // "sdate": …, "message": {…} }.
            Mesajcik = "{\"username\": \"" + KullaniciAdi + "\", \"password\": \"" + Sifre + "\", " + Mesajcik + " }";
            string Response = "";

            try
            {
                // Only a Content-Type header is passed to the gateway, since authentication is in
                // the body.
                string Veri = $"url=" + ApiAdresi + "sendSMS&header=Content-Type: application/json;charset=UTF-8&content=" + Mesajcik;

                LogTut("SMS Kanalı: 8d8");
                Task<HttpResponseMessage> post = Istemci.PostAsync(
                    GatewayAdresi, new StringContent(Kripto != null ? Kripto.Sifrele(Veri) : Veri, Encoding.UTF8)
                );

                post.Wait();
                // Wait and Result rethrow request failures, including the one-minute timeout, as
                // AggregateException, which the catch handles.
                Response = post.Result.Content.ReadAsStringAsync().Result;
            }
            catch (Exception hata)
            {
                // No return here, so the reply line below logs an empty Response after a failure.
                LogTut("Aynı mesaj çok kişiye gönderilemedi", hata);
            }

            LogTut("Gold Cevap: " + Response);
        }

        public override void FarkliMesajiCokKisiyeGonder(Model.SMSKullanicisi SMSBilgileri, List<SMSMesaj> AlicilarVeMesajlar)
        {
            List<string> MesajListesi = new List<string>();
            LogTut($"{AlicilarVeMesajlar.Count} adet SMS gönderilecek");

            foreach (SMSMesaj Guncellenecek in AlicilarVeMesajlar)
            {
                // Every entry repeats the sender and carries one number, e.g. { "sender":
                // "S","text": "hi","utf8": "1","gsm": ["x"] }.
                MesajListesi.Add("{ \"sender\": \"" + SMSBilgileri.Orjinator + "\","
                    + "\"text\": " + JsonConvert.ToString(Guncellenecek.Icerik) + ","
                    + "\"utf8\": \"1\","
                    + "\"gsm\": [\"" + Guncellenecek.GSMNO.PhoneNumber() + "\"] }");

                if (Ayarlar.SMSLoglariniDetayliTut)
                    LogTut(MesajListesi.Last());
            }

            // Credentials join the body only here, after the per-entry logging above has run.
            var Mesajcik = "{ \"username\": \"" + KullaniciAdi + "\", \"password\": \"" + Sifre + "\", "
                + $"\"sdate\": \"{DateTime.Now:yyyyMMddHHmmss}\","
                + "\"vperiod\":\"48\",\"message\": ["
                + (string.Join(",", MesajListesi))
                + "] }";

            string Response = "";
            try
            {
                string Veri = $"url=" + ApiAdresi + "multiSendSMS&header=Content-Type: application/json;charset=UTF-8&content=" + Mesajcik;

                LogTut("SMS Kanalı: 8d8");
                Task<HttpResponseMessage> post = Istemci.PostAsync(
                    GatewayAdresi, new StringContent(Kripto != null ? Kripto.Sifrele(Veri) : Veri, Encoding.UTF8)
                );

                post.Wait();
                Response = post.Result.Content.ReadAsStringAsync().Result;
            }
            catch (Exception hata)
            {
                LogTut("Aynı mesaj çok kişiye gönderilemedi", hata);
            }

            LogTut("Gold Cevap: " + Response);
        }
    }

}
