/*
 * Sends SMS batches to a provider whose JSON body is built with Json.NET objects, so text and
 * numbers are escaped by the serializer. Each method chooses a route from Win7Mi. When it is set,
 * the request is wrapped and posted through the shared gateway like the other providers; otherwise
 * it goes straight to Ayarlar.KobikomYeniURL with a Basic header. Both routes take the user name
 * and password from the SMSBilgileri argument, and the reply is logged with its HTTP status code.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Torteto
{
    public class KobikomYeni : SMSServis, ISMSServisi
    {
        private string ApiAnahtari { get; }
        private string ApiAdresi { get; } = Ayarlar.KobikomYeniURL;
        private HttpClient Istemci { get; } = new HttpClient();

        public KobikomYeni(string apiAnahtari)
        {
            ApiAnahtari = apiAnahtari;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            // Two minutes here matches the Wait limit used in both send methods.
            Istemci.Timeout = TimeSpan.FromMinutes(2);
        }

        public override void AyniMesajiCokKisiyeGonder(Model.SMSKullanicisi SMSBilgileri, string Mesaj, List<string> Alicilar)
        {
            LogTut($"{Alicilar.Count} adet SMS gönderilecek");

            // phones carries the raw Alicilar strings, whereas the per-recipient method applies
            // PhoneNumber(). JObject.ToString() produces indented JSON, so the body contains line
            // breaks.
            string gidecekveri = (JObject.FromObject(new
            {
                command = 1,
                sendingType = 1,
                sendingID = DateTime.Now.ToString("yyyy.MM.dd HH:mm:ss:fffff"),
                text = Mesaj,
                phones = Alicilar,
                msgTypeID = 0,
                origin = SMSBilgileri.Orjinator
            })).ToString();

            Task<HttpResponseMessage> gonder;
            var gittigiAdres = ApiAdresi + "/sms/create";
            string Response = "";
            // Base64 of KullaniciAdi:Sifre in UTF-8, so non-ASCII characters are kept; a and b
            // give YTpi.
            var API = Convert.ToBase64String(Encoding.UTF8.GetBytes(SMSBilgileri.KullaniciAdi + ":" + SMSBilgileri.Sifre));
            try
            {
                if (Win7Mi)
                {
                    Log?.LogTut("win7 bizim üzerimizden");
                    // Same url=…&header=…&content=… wrapper as the gateway-based providers, with
                    // the header list separated by |.
                    string Veri = "url=" + gittigiAdres + "&header=Authorization: BASIC " + API + "|Content-Type: application/json;charset=UTF-8" + "&content=" + gidecekveri;
                    gonder = Istemci.PostAsync(Ayarlar.SMSGatewayURL, new StringContent(Kripto != null ? Kripto.Sifrele(Veri) : Veri, Encoding.UTF8));
                }
                else
                {
                    Log?.LogTut("kobikom direkt iletisim");
                    // DefaultRequestHeaders belongs to this instance's client, so the header stays
                    // set for every later request it sends.
                    Istemci.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", API);
                    gonder = Istemci.PostAsync(gittigiAdres, new StringContent(gidecekveri, Encoding.UTF8, "application/json"));
                }

                // Wait with a limit returns false instead of throwing when time runs out. The
                // Result read below then still blocks until the request ends or the client's
                // Timeout cancels it, which throws into the catch.
                gonder.Wait(TimeSpan.FromMinutes(2));
                Response = gonder.Result.Content.ReadAsStringAsync().Result;
            }
            catch (Exception hata)
            {
                Log?.LogTut("Aynı mesaj çok kişiye gönderilemedi", hata);
                return;
            }

            // Non-success status codes do not throw, so the code is logged next to the body for
            // diagnosis.
            Log?.LogTut($"Kobikom cevap [{gonder.Result.StatusCode}]: {Response}");
        }

        public override void FarkliMesajiCokKisiyeGonder(Model.SMSKullanicisi SMSBilgileri, List<SMSMesaj> AlicilarVeMesajlar)
        {
            JArray JDiziOlustur = new JArray();
            LogTut($"{AlicilarVeMesajlar.Count} adet SMS Gönderilecek");

            foreach (SMSMesaj Alici in AlicilarVeMesajlar)
            {
                JDiziOlustur.Add(JObject.FromObject(new
                {
                    gsm = (Alici.GSMNO.PhoneNumber()),
                    text = Alici.Icerik
                }));
            }

            // sendingType 2 with an empty top-level text: each entry in phones carries its own gsm
            // and text, e.g. [{"gsm":"x","text":"a"},{"gsm":"y","text":"b"}].
            string gidecekveri = (JObject.FromObject(new
            {
                command = 1,
                sendingType = 2,
                sendingID = DateTime.Now.ToString("yyyy.MM.dd HH:mm:ss:fffff"),
                text = "",
                phones = JDiziOlustur,
                msgTypeID = 0,
                origin = SMSBilgileri.Orjinator
            })).ToString();

            string Response = "";
            Task<HttpResponseMessage> gonder;
            var gittigiAdres = ApiAdresi + "/sms/create";
            var API = Convert.ToBase64String(Encoding.UTF8.GetBytes(SMSBilgileri.KullaniciAdi + ":" + SMSBilgileri.Sifre));

            try
            {
                if (Win7Mi)
                {
                    Log?.LogTut("win7 bizim üzerimizden");
                    string Veri = "url=" + gittigiAdres + "&header=Authorization: BASIC " + API + "|Content-Type: application/json;charset=UTF-8" + "&content=" + gidecekveri;
                    gonder = Istemci.PostAsync(Ayarlar.SMSGatewayURL, new StringContent(Kripto != null ? Kripto.Sifrele(Veri) : Veri, Encoding.UTF8));
                }
                else
                {
                    Log?.LogTut("kobikom direkt iletisim");
                    Istemci.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", API);
                    gonder = Istemci.PostAsync(gittigiAdres, new StringContent(gidecekveri, Encoding.UTF8, "application/json"));
                }

                gonder.Wait(TimeSpan.FromMinutes(2));
                Response = gonder.Result.Content.ReadAsStringAsync().Result;
            }
            catch (Exception hata)
            {
                LogTut("Farklı mesaj çok kişiye gönderilemedi", hata);
                return;
            }

            LogTut($"Kobikom cevap [{gonder.Result.StatusCode}]: {Response}");
        }
    }
}
