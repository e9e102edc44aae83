/*
 * Sends SMS messages in bulk through the Kobikom HTTP API, either one shared text to many numbers
 * or a separate text for each number. Both send methods build a JSON array with one object per
 * recipient and make one blocking POST to the "/multiple" endpoint, with the API key in the query
 * string. When Win7Mi is set, the request is instead wrapped in a text envelope, optionally
 * encrypted by Kripto, and posted to a gateway. Failures and the provider's reply are only logged,
 * so callers never get an exception or a result back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Torteto.Model;

namespace Torteto
{
    public class Kobikom : SMSServis, ISMSServisi
    {
        private string ApiAnahtari { get; }
        private string ApiAdresi { get; } = Ayarlar.KobikomURL;
        private HttpClient Istemci { get; } = new HttpClient();
        public Kobikom(string apiAnahtari)
        {
            ApiAnahtari = apiAnahtari;
            // ServicePointManager is static, so this forces TLS 1.2 for the whole process, not
            // just this client, and it runs again each time an instance is built.
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
            // Each request that takes longer than one minute is cancelled; the wait below then
            // throws and the catch logs it.
            Istemci.Timeout = TimeSpan.FromMinutes(1);
        }

        /// <summary>
        /// Aynı mesaj çok kişiye gönderilecekse kullanılabilir.
        /// </summary>
        /// <param name="SMSBilgileri">gönderen SMS kullanıcısının bilgileri</param>
        /// <param name="Mesaj">çok kişinin alacağı aynı mesaj</param>
        /// <param name="Alicilar">alıcılar</param>
        public override void AyniMesajiCokKisiyeGonder(SMSKullanicisi SMSBilgileri, string Mesaj, List<string> Alicilar)
        {
            List<string> yollanacakMesaj = new List<string>();
            LogTut($"{Alicilar.Count} adet SMS gönderilecek");
            foreach (string tel in Alicilar)
            {
                // JsonConvert.ToString returns the message already quoted and escaped, so it gets
                // no extra quotes here; the sender and the number are inserted as they are. For
                // two numbers the content becomes "[{...}, {...}]", and an empty list still posts
                // "[]".
                yollanacakMesaj.Add("{ \"from\": \"" + SMSBilgileri.Orjinator + "\", \"to\": \"" + tel.PhoneNumber() + "\", \"sms\": " + JsonConvert.ToString(Mesaj) + ", \"unicode\": \"turkish\" } ");
            }
            string content = "[" + string.Join(", ", yollanacakMesaj) + "]";
            string url = ApiAdresi + "/multiple" + "?action=send-sms&api_key=" + ApiAnahtari;
            string response = "";
            Task<HttpResponseMessage> r;
            try 
            { 
                // The gateway gets a single text holding the target url, a header and the JSON
                // content; if Kripto is null, that text is sent unencrypted.
                if(Win7Mi)
                {
                    this.Log?.LogTut("bizim üzerimizden mesaj gidecek");
                    string giden = "url=" + url + "&header=Content-Type: application/json;charset=UTF-8&content=" + content;
                    r = Istemci.PostAsync(Ayarlar.SMSGatewayURL, new StringContent(Kripto?.Sifrele(giden) ?? giden, Encoding.UTF8)); 
                }
                else
                {
                    this.Log?.LogTut("direkt mesaj gidecek");
                    r = Istemci.PostAsync(url, new StringContent(content, Encoding.UTF8, "application/json"));
                } 
                // This blocks the caller until the reply arrives; network errors and timeouts
                // surface as exceptions caught below, but an error status code does not throw.
                r.Wait();
                response = r.Result.Content.ReadAsStringAsync().Result;
            } 
            catch (Exception ex) 
            { 
                this.Log?.LogTut("Aynı mesaj çok kişiye gönderilemedi", ex);
                // On failure the method returns after logging, so the caller cannot tell that
                // nothing was sent.
                return;
            }
            // The status code is read from r.Result, which is only reached when the try block
            // finished.
            this.Log?.LogTut($"Kobikom cevap [{r.Result.StatusCode}]: {response}");
        }
        
        /// <summary>
        /// Birbirinden Farklı mesaj çok kişiye gönderilecekse kullanılabilir.
        /// </summary>
        /// <param name="SMSBilgileri">gönderen SMS kullanıcısının bilgileri</param>
        /// <param name="AlicilarVeMesajlar">alıcılar ve her birine gidecek mesaj</param>
        public override void FarkliMesajiCokKisiyeGonder(SMSKullanicisi SMSBilgileri, List<SMSMesaj> AlicilarVeMesajlar)
        {
            List<string> yollanacakMesaj = new List<string>();
            LogTut($"{AlicilarVeMesajlar.Count} adet SMS Gönderilecek");
            foreach (SMSMesaj mesaj in AlicilarVeMesajlar)
            {
                // This is the same JSON object as in the shared-message method, but each entry
                // carries its own number and text.
                yollanacakMesaj.Add("{ \"from\": \"" + SMSBilgileri.Orjinator + "\", \"to\": \"" + mesaj.GSMNO.PhoneNumber() + "\", \"sms\": " + JsonConvert.ToString(mesaj.Icerik) + ", \"unicode\": \"turkish\" } ");
            }
            string content = "[" + string.Join(", ", yollanacakMesaj) + "]";
            string response = "";
            string url = ApiAdresi + "/multiple" + "?action=send-sms&api_key=" + ApiAnahtari;
            Task<HttpResponseMessage> r;
            try 
            { 
                if (Win7Mi) 
                {
                    this.Log?.LogTut("bizim üzerimizden mesaj gidecek");
                    string giden = "url=" + url + "&header=Content-Type: application/json;charset=UTF-8&content=" + content;
                    r = Istemci.PostAsync(Ayarlar.SMSGatewayURL, new StringContent(Kripto?.Sifrele(giden) ?? giden, Encoding.UTF8)); 
                }
                else
                {
                    this.Log?.LogTut("direkt mesaj gidecek");
                    r = Istemci.PostAsync(url, new StringContent(content, Encoding.UTF8, "application/json"));
                } 
                r.Wait();
                response = r.Result.Content.ReadAsStringAsync().Result;
            } 
            catch (Exception ex)
            {
                LogTut("Farklı mesaj çok kişiye gönderilemedi", ex);
                return;
            }
            this.Log?.LogTut($"Kobikom cevap [{r.Result.StatusCode}]: {response}");
        }
    }
}
