// Stand-in: üreticinin merkez sunucusu. Tek süreç, 127.0.0.1: sql.php (şifreli SQL'i parametreleriyle MariaDB
// "merkez"te çalıştırır, satırları JSON döner), ogrenciresimleri/ ve guncelleme/ dosyaları, hareket-resmi-yukle.php
// (gelen resmi kaydeder), web soket API'si ({"islem":…} işlemin SQL'i websoketislemleri tablosundan) ve SMS
// gateway.php (aktarılan isteği çözüp smsgateway tablosuna yazar); kobikom/ ve kobikom-yeni/ SMS sağlayıcılarının yerine
// doğrudan gelen isteği (adres, Authorization/Content-Type, gövde) aynı tabloya yazar. Adresler ve anahtar ralrovo'nun App.config'inden.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using MySqlConnector;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace Sunucu
{
    static class Program
    {
        static string Klasor;
        static readonly Encoding Latin5 = Encoding.GetEncoding("iso-8859-9");
        static readonly byte[] Anahtar = Latin5.GetBytes(Ayar("SifrelemeAnahtari"));
        static readonly string Baglanti = $"Server=127.0.0.1;Database=merkez;User ID={Ayar("VeritabaniKullaniciAdi")};Password={Ayar("VeritabaniSifre")};TreatTinyAsBoolean=false";

        static string Ayar(string Ad) => ConfigurationManager.AppSettings[Ad];

        static void Main(string[] args)
        {
            Klasor = Path.GetFullPath(args[0]);
            var Http = new Uri(Ayar("SQLPHPURL"));
            var Ws = new Uri(Ayar("WebSoketURL"));
            var Soket = new WebSocketServer($"ws://{Ws.Host}:{Ws.Port}");
            var Dinleyici = new HttpListener();
            try
            {
                Soket.AddWebSocketService<Api>(Ws.AbsolutePath);
                Soket.Start();
                Dinleyici.Prefixes.Add($"http://{Http.Host}:{Http.Port}/");
                Dinleyici.Start();
            }
            catch (Exception Hata)
            {
                Console.WriteLine("Başlatılamadı: " + Hata.Message);
                Environment.Exit(1);
            }
            Console.WriteLine($"Dinleniyor: http://{Http.Host}:{Http.Port}/ ve {Ws}, dosyalar: {Klasor}");
            while (true)
            {
                var Baglam = Dinleyici.GetContext();
                ThreadPool.QueueUserWorkItem(_ => Isle(Baglam));
            }
        }

        static void Isle(HttpListenerContext Baglam)
        {
            string Yol = Uri.UnescapeDataString(Baglam.Request.Url.AbsolutePath).TrimStart('/');
            string Dosya = Path.Combine(Klasor, Yol);
            int Kod = 200;
            byte[] Cevap;
            try
            {
                string Govde() => new StreamReader(Baglam.Request.InputStream, Encoding.UTF8).ReadToEnd();
                if (Yol == "sql.php")
                {
                    var Istek = Oku(Coz(Govde()));
                    Cevap = Json(Calistir((string)Istek["sql"], ((JObject)Istek["parametreler"]).Properties().ToDictionary(P => P.Name, P => ((JValue)P.Value).Value)));
                }
                else if (Yol == "gateway.php")
                {
                    string Istek = Govde();
                    Istek = Istek.StartsWith("url=") ? Istek : Coz(Istek);
                    int Baslik = Istek.IndexOf("&header="), Icerik = Istek.IndexOf("&content=");
                    Cevap = SMSKaydet(Istek.Substring(4, Baslik - 4), Istek.Substring(Baslik + 8, Icerik - Baslik - 8), Istek.Substring(Icerik + 9));
                }
                else if (Yol.StartsWith("kobikom/") || Yol.StartsWith("kobikom-yeni/"))
                    Cevap = SMSKaydet(Baglam.Request.Url.ToString(), string.Join("|", new[] { "Authorization", "Content-Type" }
                        .Where(Ad => Baglam.Request.Headers[Ad] != null).Select(Ad => Ad + ": " + Baglam.Request.Headers[Ad])), Govde());
                else if (Yol == "hareket-resmi-yukle.php")
                {
                    Dosya = Path.Combine(Klasor, "hareketresimleri", Path.GetFileName(Baglam.Request.QueryString["dosya"]));
                    Directory.CreateDirectory(Path.GetDirectoryName(Dosya));
                    using (var Akis = File.Create(Dosya))
                        Baglam.Request.InputStream.CopyTo(Akis);
                    Cevap = Json(new JArray(new JObject { ["dosya"] = Path.GetFileName(Dosya), ["boyut"] = new FileInfo(Dosya).Length }));
                }
                else if ((Yol.StartsWith("ogrenciresimleri/") || Yol.StartsWith("guncelleme/")) && File.Exists(Dosya))
                    Cevap = File.ReadAllBytes(Dosya);
                else
                {
                    Kod = 404;
                    Cevap = Encoding.UTF8.GetBytes("Bulunamadı: /" + Yol);
                }
            }
            catch (Exception Hata)
            {
                Kod = 500;
                Cevap = Encoding.UTF8.GetBytes(new JObject { ["hata"] = Hata.Message }.ToString(Formatting.None));
            }
            Console.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {Baglam.Request.HttpMethod} /{Yol} {Kod}");
            Baglam.Response.StatusCode = Kod;
            Baglam.Response.ContentLength64 = Cevap.Length;
            Baglam.Response.OutputStream.Write(Cevap, 0, Cevap.Length);
            Baglam.Response.Close();
        }

        // SMS isteği (gateway'in aktardığı ya da sağlayıcıya doğrudan gelen) smsgateway'e yazılır; cevap satırın ID'si.
        static byte[] SMSKaydet(string Url, string Baslik, string Icerik) =>
            Json(Calistir("INSERT INTO smsgateway (ZAMAN, URL, HEADER, CONTENT) VALUES (NOW(), @url, @header, @content); SELECT LAST_INSERT_ID() AS ID",
                new Dictionary<string, object> { ["@url"] = Url, ["@header"] = Baslik, ["@content"] = Icerik }));

        static byte[] Json(JArray Satirlar) => Encoding.UTF8.GetBytes(Satirlar.ToString(Formatting.None));

        static JObject Oku(string Metin)
        {
            using (var Okuyucu = new JsonTextReader(new StringReader(Metin)) { DateParseHandling = DateParseHandling.None })
                return JObject.Load(Okuyucu);
        }

        // KriptoServisi.Sifrele'nin tersi: base64 (XYZ/XYA/XYB yerine + = /), anahtarla XOR, iso-8859-9 baytlarından metin.
        static string Coz(string Metin)
        {
            byte[] Baytlar = Convert.FromBase64String(Metin.Replace("XYZ", "+").Replace("XYA", "=").Replace("XYB", "/"));
            for (int i = 0; i < Baytlar.Length; i++)
                Baytlar[i] ^= Anahtar[i % Anahtar.Length];
            return Latin5.GetString(Baytlar);
        }

        /// <summary>SQL'i parametreleriyle çalıştırır; satır dönen sonuç kümelerinin satırları.</summary>
        internal static JArray Calistir(string Sql, Dictionary<string, object> Parametreler)
        {
            var Satirlar = new JArray();
            using (var Vt = new MySqlConnection(Baglanti))
            using (var Komut = new MySqlCommand(Sql, Vt))
            {
                Vt.Open();
                foreach (var Parametre in Parametreler)
                    Komut.Parameters.AddWithValue(Parametre.Key, Parametre.Value);
                using (var Okuyucu = Komut.ExecuteReader())
                    do
                        while (Okuyucu.Read())
                        {
                            var Satir = new JObject();
                            for (int i = 0; i < Okuyucu.FieldCount; i++)
                            {
                                object Deger = Okuyucu.GetValue(i);
                                Satir[Okuyucu.GetName(i)] = Deger is DBNull ? JValue.CreateNull()
                                    : Deger is DateTime Zaman ? Zaman.ToString(Okuyucu.GetDataTypeName(i) == "DATE" ? "yyyy-MM-dd" : "yyyy-MM-dd HH:mm:ss")
                                    : JToken.FromObject(Deger);
                            }
                            Satirlar.Add(Satir);
                        }
                    while (Okuyucu.NextResult());
            }
            return Satirlar;
        }

        /// <summary>Web soket API'si: {"islem":…, diğer alanlar} işlemin SQL'ini alanları @parametre olarak çalıştırır.</summary>
        class Api : WebSocketBehavior
        {
            protected override void OnMessage(MessageEventArgs e)
            {
                var Cevap = new JObject { ["islem"] = JValue.CreateNull(), ["basarili"] = false, ["data"] = new JArray(), ["hata"] = JValue.CreateNull() };
                try
                {
                    var Istek = Oku(e.Data);
                    Cevap["islem"] = Istek["islem"];
                    var Sql = Calistir("SELECT SQLMETNI FROM websoketislemleri WHERE ISLEM = @islem", new Dictionary<string, object> { ["@islem"] = (string)Istek["islem"] });
                    if (Sql.Count == 0)
                        throw new Exception("Bilinmeyen işlem: " + Istek["islem"]);
                    Cevap["data"] = Calistir((string)Sql[0]["SQLMETNI"], Istek.Properties().Where(P => P.Name != "islem").ToDictionary(P => "@" + P.Name, P => ((JValue)P.Value).Value));
                    Cevap["basarili"] = true;
                }
                catch (Exception Hata)
                {
                    Cevap["hata"] = Hata.Message;
                }
                Console.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss} WS {Cevap["islem"]} {Cevap["basarili"]} {Cevap["hata"]}");
                Send(Cevap.ToString(Formatting.None));
            }
        }
    }
}
