/*
 * Client for the central server. Each operation becomes SQL plus named parameters; Gonder encrypts
 * these with KriptoServisi and posts them to Url, and Sorgu parses the reply as a JSON array of
 * rows. A WebSocket path through SoketIstegi carries the QR pass lookup when SoketApiAktif is set.
 * Most public members run inside Dene, which logs a failure and then either returns a fallback or
 * rethrows. Private converters at the end turn rows into string-column DataTables, Kisi lists or
 * ParmakIzi lists.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using RALROVO.Torteto;
using Torteto.Model;
using WebSocketSharp;

namespace Torteto
{
    /// <summary>
    /// Merkez sunucuyla konuşur: SQL'i değerleri parametre olarak, KriptoServisi ile şifreli gönderir ve JSON
    /// satırları okur. Hata dönen üyeler hatayı loglar; boş cevabı hatadan ayıramayan çağıranlar için
    /// (kişi, rehber, parmak izi, son ID, hareket resmi istekleri) hata fırlatılır, satır tabloları null döner.
    /// </summary>
    public class SunucuServisi
    {
        public ILog Log { get; set; }
        /// <summary>
        /// Only KarekodGecisKontrol reads this flag, to choose the WebSocket path over SQL.
        /// </summary>
        public bool SoketApiAktif { get; set; }
        private string Url { get; }
        private KriptoServisi Kripto { get; }

        // Türkçe harfler \u kaçışıyla gider: şifreli metin ASCII kalır, iso-8859-9 dönüşümünde harf kaybolmaz.
        private static readonly JsonSerializerSettings Ayar = new JsonSerializerSettings
        {
            StringEscapeHandling = StringEscapeHandling.EscapeNonAscii,
            DateFormatString = "yyyy-MM-dd HH:mm:ss",
            Converters = { new StringEnumConverter() }
        };
        /// <summary>
        /// Uses the same settings as Ayar when parameter objects and GirisCikis rows are turned
        /// into JObjects. Enums therefore become their names, and dates get the yyyy-MM-dd HH:mm:ss
        /// format once Gonder writes them with Ayar.
        /// </summary>
        private static readonly JsonSerializer Serilestirici = JsonSerializer.Create(Ayar);

        public SunucuServisi(string url, KriptoServisi kripto)
        {
            Url = url;
            Kripto = kripto;
        }

        public bool WebSoketAPIAktif()
        {
            // Returns true only when a reply arrived, reported success and echoes the "kontrol"
            // operation. A connection failure or timeout gives null and therefore false.
            var Sonuc = SoketIstegi("kontrol", new JObject());
            return Sonuc != null && Sonuc.Basarili && Sonuc.Islem == "kontrol";
        }

        /// <summary>
        /// Takes the oldest pending QR pass for this terminal, deletes it, and returns its GECIS
        /// text, or "" when none is waiting. The read and the delete are two separate requests. On
        /// the SQL path, errors are not caught here and reach the caller.
        /// </summary>
        public string KarekodGecisKontrol(string kurumID, string terminalNo, string terminalTuru)
        {
            var Degerler = JObject.FromObject(new { kurum_id = kurumID, terminal_no = terminalNo, terminal_turu = terminalTuru });
            if (SoketApiAktif)
            {
                // With no reply, the null-conditional makes Gecis null, so "" is returned.
                var Gecis = SoketIstegi("karekod_gecis", Degerler)?.Data.FirstOrDefault();
                if (Gecis == null)
                    return "";
                SoketIstegi("karekod_gecis_sil", new JObject { ["id"] = Gecis["ID"] });
                return (string)Gecis["GECIS"];
            }

            var Satir = Sorgu("SELECT ID, GECIS FROM karekodgecisleri WHERE KURUMID = @kurum_id AND TERMINALNO = @terminal_no AND TERMINALTURU = @terminal_turu ORDER BY ID LIMIT 1", Degerler).FirstOrDefault();
            if (Satir == null)
                return "";
            Sorgu("DELETE FROM karekodgecisleri WHERE ID = @id", new { id = Satir["ID"] });
            return (string)Satir["GECIS"];
        }

        /// <summary>
        /// Bekleyen komut önce sunucudan silinir, sonra çalıştırılır: yeniden başlatma gibi bir komut döngüye girmez.
        /// </summary>
        public bool BilgisayarKomutuGetir(string hddSeriNo, string macAdresi) => Dene("Bilgisayar komutu alınamadı", () =>
        {
            var Komut = Sorgu("SELECT ID, KOMUT FROM bilgisayarkomutlari WHERE HDDSERINO = @hdd AND MACADRESI = @mac ORDER BY ID LIMIT 1", new { hdd = hddSeriNo, mac = macAdresi }).FirstOrDefault();
            if (Komut == null)
                return false;
            Sorgu("DELETE FROM bilgisayarkomutlari WHERE ID = @id", new { id = Komut["ID"] });
            Log?.LogTut("Bilgisayar komutu çalıştırılıyor: ralrovo.exe " + Komut["KOMUT"]);
            using (var Islem = new Process())
            {
                // The command text becomes the argument string for ralrovo.exe in the program
                // folder. It is launched with the same start info as ProgramCalistir, including
                // the Mono wrapping.
                Islem.StartInfo = BilgisayarServisi.BaslatmaBilgisi(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ralrovo.exe"), (string)Komut["KOMUT"]);
                // This returns Process.Start's result. Any exception is logged by Dene and gives
                // false, and by then the command row may already be deleted.
                return Islem.Start();
            }
        }, false);

        public List<GirisCikis> HareketResmiIstekleri(List<string> kurumKodu, string terminalTuru)
        {
            // Gonder expands the IN list. Only requests that have no uploaded file yet are
            // returned, oldest first. This member has no Dene wrapper, so failures reach the
            // caller.
            string Json = Gonder("SELECT i.Id, i.RehberId, i.Zaman, i.Hareket FROM hareketresmiistekleri i JOIN kurumkodlari k ON k.KURUMID = i.KURUMID WHERE k.KURUMKODU IN (@kurumKodu) AND i.TERMINALTURU = @terminalTuru AND i.Dosya IS NULL ORDER BY i.Id", new { kurumKodu, terminalTuru });
            // The date format must match the server's date text, or reading Zaman throws.
            var Okuyucu = new DataContractJsonSerializer(typeof(List<HareketResmiIstegi>), new DataContractJsonSerializerSettings { DateTimeFormat = new System.Runtime.Serialization.DateTimeFormat("yyyy-MM-dd HH:mm:ss") });
            // Each request becomes a GirisCikis: the ids turn into strings, a true Giris gives
            // GirisCikisTuru.Giris, and false gives Cikis.
            using (var Akis = new MemoryStream(Encoding.UTF8.GetBytes(Json)))
                return ((List<HareketResmiIstegi>)Okuyucu.ReadObject(Akis)).Select(Istek => new GirisCikis
                {
                    ID = Istek.Id.ToString(),
                    KayitNo = Istek.RehberId.ToString(),
                    HareketZamani = Istek.Zaman,
                    HareketTuru = Istek.Giris ? GirisCikisTuru.Giris : GirisCikisTuru.Cikis
                }).ToList();
        }

        /// <summary>
        /// Her resmi yükler ve isteği yüklenen dosyanın adıyla cevaplanmış işaretler.
        /// </summary>
        public Task<bool> HareketResmiYukle(List<string> kurumKodu, string terminalTuru, Dictionary<string, GirisCikis> resimler) => Task.Run(() => Dene("Hareket resimleri yüklenemedi", () =>
        {
            // Runs on a thread-pool task. Each image is uploaded and then its request row gets the
            // bare file name. A failure stops the loop, so earlier requests stay answered and
            // later ones stay pending.
            foreach (var Resim in resimler)
            {
                string DosyaAdi = Path.GetFileName(Resim.Key);
                // The raw file bytes are posted, and the escaped file name goes in the query
                // string; for example "a b.jpg" becomes "a%20b.jpg".
                using (var Istemci = new WebClient())
                    Istemci.UploadData(Ayarlar.HareketResmiYuklemeURL + "?dosya=" + Uri.EscapeDataString(DosyaAdi), File.ReadAllBytes(Resim.Key));
                Gonder("UPDATE hareketresmiistekleri SET Dosya = @dosya WHERE Id = @id", new { dosya = DosyaAdi, id = Resim.Value.ID });
            }
            return true;
        }, false));

        public Task<bool> SonAktiflikBilgisiGonder(List<string> kurumKodu, string terminalTuru, string hddSeriNo, string macAdresi) => Task.Run(() => Dene("Son aktiflik bilgisi gönderilemedi", () =>
        {
            // One upsert is sent per institution code. On a key clash only ZAMAN is refreshed, to
            // the server's NOW(). A null terminal type is sent as "".
            foreach (string Kod in kurumKodu)
                Gonder("INSERT INTO sonaktiflik (KURUMKODU, TERMINALTURU, HDDSERINO, MACADRESI, ZAMAN) VALUES (@kod, @tur, @hdd, @mac, NOW()) ON DUPLICATE KEY UPDATE ZAMAN = NOW()", new { kod = Kod, tur = terminalTuru ?? "", hdd = hddSeriNo, mac = macAdresi });
            return true;
        }, false));

        public bool DurumBilgisiGonder(string kurumKodu, string terminalNo, string terminalTuru, string hddSeriNo, string macAdresi, bool acilis, Dictionary<string, int> hataSayilari, string karekodHatalari) => Dene("Durum bilgisi gönderilemedi", () =>
        {
            // The error counts go as JSON text, for example {"ralrovo":3,"tp":0}. A null terminal
            // type and null QR errors are sent as empty strings.
            Gonder("INSERT INTO terminaldurumlari (KURUMKODU, TERMINALNO, TERMINALTURU, HDDSERINO, MACADRESI, ACILIS, HATASAYILARI, KAREKODHATALARI, ZAMAN) VALUES (@kod, @no, @tur, @hdd, @mac, @acilis, @hatalar, @karekod, NOW())",
                new { kod = kurumKodu, no = terminalNo, tur = terminalTuru ?? "", hdd = hddSeriNo, mac = macAdresi, acilis, hatalar = JsonConvert.SerializeObject(hataSayilari), karekod = karekodHatalari ?? "" });
            return true;
        }, false);

        /// <summary>
        /// Hareketler GirisCikis'in JSON adlarıyla gider; aynı terminalden aynı hareket ikinci kez gelirse sunucu atlar.
        /// </summary>
        public bool HareketleriGonder(string kurumKodu, string terminalTuru, List<GirisCikis> hareketler) => Dene("Hareketler gönderilemedi", () =>
        {
            // An empty list succeeds without a request, because the VALUES clause would otherwise
            // be empty.
            if (hareketler.Count == 0)
                return true;
            // Only properties with a JsonProperty name are sent. This one list orders both the
            // column names and every row's placeholders, so the two always line up.
            var Kolonlar = typeof(GirisCikis).GetProperties().Select(Ozellik => Ozellik.GetCustomAttribute<JsonPropertyAttribute>()?.PropertyName).Where(Ad => Ad != null).ToList();
            var Degerler = new Dictionary<string, object> { ["kod"] = kurumKodu, ["tur"] = terminalTuru ?? "" };
            var Satirlar = hareketler.Select((Hareket, i) =>
            {
                var Json = JObject.FromObject(Hareket, Serilestirici);
                // Each row gets indexed parameters. Example: with columns id and zaman, the second
                // row (i=1) adds id1 and zaman1 and yields "(@kod, @tur, @id1, @zaman1)". @kod and
                // @tur are shared by all rows.
                Kolonlar.ForEach(Kolon => Degerler[Kolon + i] = Json[Kolon]);
                return "(@kod, @tur, " + string.Join(", ", Kolonlar.Select(Kolon => "@" + Kolon + i)) + ")";
            }).ToList();
            Gonder($"INSERT IGNORE INTO hareketler (kurum_kodu, terminal_turu, {string.Join(", ", Kolonlar)}) VALUES {string.Join(", ", Satirlar)}", Degerler);
            return true;
        }, false);

        public bool BildirimGonder(string mesajTuru, string yoklamaId, string kisiId, string terminalNo, string kurumKodu) => Dene("Bildirim gönderilemedi", () =>
        {
            // ZAMAN is taken from the server's clock, not the terminal's.
            Gonder("INSERT INTO bildirimler (MESAJTURU, YOKLAMAID, KISIID, TERMINALNO, KURUMKODU, ZAMAN) VALUES (@tur, @yoklama, @kisi, @no, @kod, NOW())", new { tur = mesajTuru, yoklama = yoklamaId, kisi = kisiId, no = terminalNo, kod = kurumKodu });
            return true;
        }, false);

        public bool ProgramIndir(string programAdi, string hedefYol) => Dene("Program indirilemedi: " + programAdi, () =>
        {
            // The program name is appended to GuncellemeURL without escaping, so that setting must
            // end with a separator.
            using (var Istemci = new WebClient())
                Istemci.DownloadFile(Ayarlar.GuncellemeURL + programAdi, hedefYol);
            return true;
        }, false);

        /// <summary>
        /// Kurum kodlarının kurum id'lerine göre, bu terminal türünün bekleyen değişiklikleri; değişikliği olmayan kurum boş listeyle gelir.
        /// </summary>
        public Dictionary<string, List<string>> KurumDegisiklikleri(string kurumKodu, string terminalTuru) => Dene("Kurum değişiklikleri alınamadı", () =>
            Sorgu("SELECT k.KURUMID, d.DEGISIKLIK FROM kurumkodlari k LEFT JOIN kurumdegisiklikleri d ON d.KURUMID = k.KURUMID AND d.TERMINALTURU = @tur WHERE k.KURUMKODU IN (@kodlar) ORDER BY d.ID", new { kodlar = kurumKodu.Split(','), tur = terminalTuru })
                .GroupBy(Satir => (string)Satir["KURUMID"])
                .ToDictionary(Grup => Grup.Key, Grup => Grup.Select(Satir => (string)Satir["DEGISIKLIK"]).Where(Degisiklik => Degisiklik != null).ToList()),
            new Dictionary<string, List<string>>());

        /// <summary>
        /// Only the listed changes are deleted, so changes added after the list was read stay
        /// pending. An empty list becomes IN (NULL), which matches no row.
        /// </summary>
        public bool KurumDegisiklikleriSil(List<string> kurumID, string terminalTuru, List<string> degisiklikler) => Dene("Kurum değişiklikleri silinemedi", () =>
        {
            Gonder("DELETE FROM kurumdegisiklikleri WHERE KURUMID IN (@kurumID) AND TERMINALTURU = @tur AND DEGISIKLIK IN (@degisiklikler)", new { kurumID, tur = terminalTuru, degisiklikler });
            return true;
        }, false);

        public bool KurumDegisiklikleriniTemizle(List<string> kurumID, string terminalTuru) => Dene("Kurum değişiklikleri temizlenemedi", () =>
        {
            // Removes every pending change of this terminal type for the institutions, whether or
            // not it was read.
            Gonder("DELETE FROM kurumdegisiklikleri WHERE KURUMID IN (@kurumID) AND TERMINALTURU = @tur", new { kurumID, tur = terminalTuru });
            return true;
        }, false);

        /// <summary>
        /// Returns null when no row matches. Because Firlat is true, a request or parse failure is
        /// logged and rethrown instead of looking like "no such person".
        /// </summary>
        public Kisi KisiGetir(List<string> kurumID, string kayitNo) => Dene("Kişi alınamadı: " + kayitNo, () =>
            Kisiler(Sorgu("SELECT * FROM rehber WHERE KURUMID IN (@kurumID) AND KAYITNO = @kayitNo", new { kurumID, kayitNo })).FirstOrDefault(), null, true);

        /// <summary>
        /// People flagged OkuldanAyrilan are left out. Failures are rethrown, so an empty list
        /// really means no people.
        /// </summary>
        public List<Kisi> Rehber(List<string> kurumID) => Dene("Rehber alınamadı", () =>
            Kisiler(Sorgu("SELECT * FROM rehber WHERE KURUMID IN (@kurumID) ORDER BY KAYITNO", new { kurumID })).Where(Kisi => !Kisi.OkuldanAyrilan).ToList(), null, true);

        public List<ParmakIzi> ParmakIzleriniGetir(string kayitNo) => Dene("Parmak izleri alınamadı: " + kayitNo, () =>
            ParmakIzleri(Sorgu("SELECT * FROM parmakizi WHERE KAYITNO = @kayitNo", new { kayitNo })), null, true);

        /// <summary>
        /// Both fingerprint readers rethrow after logging. A missing or null PARMAKIZI column
        /// becomes "", while KAYITNO may stay null.
        /// </summary>
        public List<ParmakIzi> ParmakIzleriListesi(List<string> kurumID) => Dene("Parmak izleri alınamadı", () =>
            ParmakIzleri(Sorgu("SELECT * FROM parmakizi WHERE KURUMID IN (@kurumID)", new { kurumID })), null, true);

        // Yerel tabloların kolon adlarıyla satırlar (VeritabaniServisi.*Yenile bunları yazar); alınamazsa null.
        public DataTable EskiKartListesi(List<string> kurumID) => KurumTablosu("eskikartlar", kurumID);
        public DataTable YoklamaBilgileri(List<string> kurumID, List<YoklamaTuru> yoklamaTurleri) => KurumTablosu("yoklama", kurumID, yoklamaTurleri);
        public DataTable SubeGirisCikisBilgileri(List<string> kurumID) => KurumTablosu("subegiriscikis", kurumID);
        public DataTable SinifBilgileri(List<string> kurumID) => KurumTablosu("siniflar", kurumID);
        public DataTable IzinBilgileri(List<string> kurumID) => KurumTablosu("izin", kurumID);
        public DataTable GrupBilgileri(List<string> kurumID) => KurumTablosu("gruplar", kurumID);
        public DataTable GrupAyrintiBilgileri(List<string> kurumID) => KurumTablosu("grupayrinti", kurumID);
        public DataTable GrupEslesmeBilgileri(List<string> kurumID) => KurumTablosu("grupeslesme", kurumID);
        public DataTable YoklamaEslesmeBilgileri(List<string> kurumID) => KurumTablosu("yoklamaeslesme", kurumID);
        public DataTable KurumBilgileri(List<string> kurumID) => KurumTablosu("kurum", kurumID);

        /// <summary>
        /// SALTER counts as on only when its text is exactly "1". A failure returns an empty array.
        /// </summary>
        public KeyValuePair<string, bool>[] SMSSalteri(List<string> kurumID, string terminalTuru) => Dene("SMS şalteri alınamadı", () =>
            Sorgu("SELECT KURUMID, SALTER FROM smssalterleri WHERE KURUMID IN (@kurumID) AND TERMINALTURU = @tur", new { kurumID, tur = terminalTuru })
                .Select(Satir => new KeyValuePair<string, bool>((string)Satir["KURUMID"], (string)Satir["SALTER"] == "1")).ToArray(),
            new KeyValuePair<string, bool>[0]);

        /// <summary>
        /// MAX always gives one row. With no movements its ID is null, so the result is "".
        /// Failures are rethrown.
        /// </summary>
        public string SonGirisCikisIDGetir(List<string> kurumID) => Dene("Son giriş-çıkış id alınamadı", () =>
            (string)Sorgu("SELECT MAX(id) AS ID FROM hareketler WHERE kurum_id IN (@kurumID)", new { kurumID })[0]["ID"] ?? "", null, true);

        private DataTable KurumTablosu(string Tablo, List<string> KurumID, List<YoklamaTuru> Turler = null) => Dene(Tablo + " alınamadı", () =>
            TabloOlustur(Sorgu($"SELECT * FROM {Tablo} WHERE KURUMID IN (@kurumID)" + (Turler == null ? "" : " AND TURU IN (@turler)"), new { kurumID = KurumID, turler = Turler?.Select(Tur => (int)Tur) })), null);

        /// <summary>
        /// A column is added the first time a property name appears, and every column is of type
        /// string. Each row's values are placed by position in that row's property order, and JSON
        /// nulls become DBNull.
        /// </summary>
        private static DataTable TabloOlustur(JArray Json)
        {
            var Tablo = new DataTable();
            foreach (JObject Satir in Json)
            {
                foreach (var Ozellik in Satir.Properties().Where(Ozellik => !Tablo.Columns.Contains(Ozellik.Name)))
                    Tablo.Columns.Add(Ozellik.Name, typeof(string));
                Tablo.Rows.Add(Satir.Properties().Select(Ozellik => (object)(string)Ozellik.Value ?? DBNull.Value).ToArray());
            }
            return Tablo;
        }

        private static List<Kisi> Kisiler(JArray Json)
        {
            var Liste = new List<Kisi>();
            // The rows are read through a DataTable reader for Kisi.VeritabanindanOlustur. Gender
            // and institution id are then set here: "E" gives Erkek, "K" gives Kiz, and anything
            // else gives Bilinmiyor.
            using (var Okuyucu = TabloOlustur(Json).CreateDataReader())
                while (Okuyucu.Read())
                {
                    var Yeni = Kisi.VeritabanindanOlustur(Okuyucu);
                    string Cinsiyeti = Okuyucu.GetString("CINSIYETI", "").Trim();
                    Yeni.Cinsiyeti = Cinsiyeti == "E" ? Cinsiyet.Erkek : Cinsiyeti == "K" ? Cinsiyet.Kiz : Cinsiyet.Bilinmiyor;
                    Yeni.KurumID = Okuyucu.GetString("KURUMID", "").Trim();
                    Liste.Add(Yeni);
                }
            return Liste;
        }

        private static List<ParmakIzi> ParmakIzleri(JArray Satirlar) => Satirlar.Select(Satir => new ParmakIzi
        {
            KayitNo = (string)Satir["KAYITNO"],
            ParmakIzi1 = (string)Satir["PARMAKIZI1"] ?? "",
            ParmakIzi2 = (string)Satir["PARMAKIZI2"] ?? "",
            ParmakIzi3 = (string)Satir["PARMAKIZI3"] ?? "",
            ParmakIzi4 = (string)Satir["PARMAKIZI4"] ?? ""
        }).ToList();

        /// <summary>
        /// Runs Is and returns its value. On any exception it logs the Hata text with the
        /// exception, then rethrows the original with its stack trace when Firlat is true, or else
        /// returns Varsayilan.
        /// </summary>
        private T Dene<T>(string Hata, Func<T> Is, T Varsayilan, bool Firlat = false)
        {
            try
            {
                return Is();
            }
            catch (Exception Ex)
            {
                Log?.LogTut(Hata, Ex);
                if (Firlat)
                    throw;
                return Varsayilan;
            }
        }

        private JArray Sorgu(string Sql, object Degerler = null)
        {
            // DateParseHandling.None keeps dates as the server's text, so later casts get it
            // unchanged. A reply that is not a JSON array makes JArray.Load throw.
            using (var Okuyucu = new JsonTextReader(new StringReader(Gonder(Sql, Degerler))) { DateParseHandling = DateParseHandling.None })
                return JArray.Load(Okuyucu);
        }

        /// <summary>
        /// Liste değerli parametre (@ad) SQL'de @ad0, @ad1… olarak açılır; boş liste NULL olur.
        /// </summary>
        private string Gonder(string Sql, object Degerler)
        {
            var Parametreler = new JObject();
            // Parameters come from an object's properties or a dictionary's keys, converted with
            // Serilestirici. A null Degerler gives no parameters.
            foreach (var Ozellik in JObject.FromObject(Degerler ?? new object(), Serilestirici).Properties())
            {
                if (Ozellik.Value is JArray Liste)
                {
                    // Example: with kurumID = ["3","7"], "IN (@kurumID)" becomes "IN (@kurumID0,
                    // @kurumID1)" and both values are added. \b keeps longer names such as
                    // @kurumIDx from matching.
                    Sql = Regex.Replace(Sql, "@" + Ozellik.Name + @"\b", Liste.Count == 0 ? "NULL" : string.Join(", ", Liste.Select((Deger, i) => "@" + Ozellik.Name + i)));
                    for (int i = 0; i < Liste.Count; i++)
                        Parametreler["@" + Ozellik.Name + i] = Liste[i];
                }
                else
                    Parametreler["@" + Ozellik.Name] = Ozellik.Value;
            }

            // The whole request, {"sql": ..., "parametreler": {...}}, is written with Ayar and
            // encrypted as one string. The reply is returned as received, read as UTF-8.
            string Govde = Kripto.Sifrele(JsonConvert.SerializeObject(new JObject { ["sql"] = Sql, ["parametreler"] = Parametreler }, Ayar));
            try
            {
                using (var Istemci = new WebClient { Encoding = Encoding.UTF8 })
                    return Istemci.UploadString(Url, Govde);
            }
            catch (WebException Hata) when (Hata.Response != null)
            {
                // An HTTP error that carries a response is rethrown with the server's body in its
                // message. Errors without a response, such as a failed connection, pass through
                // unchanged.
                using (var Okuyucu = new StreamReader(Hata.Response.GetResponseStream()))
                    throw new Exception("Sunucu hatası: " + Okuyucu.ReadToEnd(), Hata);
            }
        }

        private WebSocketIslemSonucu SoketIstegi(string Islem, JObject Degerler)
        {
            // The operation name and the values are merged into one flat object, for example
            // {"islem":"karekod_gecis","kurum_id":...}.
            var Istek = new JObject { ["islem"] = Islem };
            Istek.Merge(Degerler);
            try
            {
                // Opens a new connection for each request and waits up to 10 seconds. The first
                // message received is taken as the reply.
                using (var Geldi = new ManualResetEventSlim())
                using (var Soket = new WebSocket(Ayarlar.WebSoketURL))
                {
                    string Cevap = null;
                    Soket.OnMessage += (Gonderen, Mesaj) => { Cevap = Mesaj.Data; Geldi.Set(); };
                    Soket.Connect();
                    if (Soket.ReadyState != WebSocketState.Open)
                        throw new Exception("Web soket bağlantısı açılamadı: " + Ayarlar.WebSoketURL);
                    Soket.Send(Istek.ToString(Formatting.None));
                    if (!Geldi.Wait(TimeSpan.FromSeconds(10)))
                        throw new TimeoutException("Web soket cevap vermedi");
                    var Sonuc = new WebSocketIslemSonucu(Cevap);
                    // A failed reply is logged but still returned, so callers check Basarili. Any
                    // exception, including one raised while building the result, is logged and
                    // gives null.
                    if (!Sonuc.Basarili)
                        Log?.LogTut($"Web soket işlemi başarısız ({Islem}): {Sonuc.HataMesaji}");
                    return Sonuc;
                }
            }
            catch (Exception Hata)
            {
                Log?.LogTut("Web soket isteği yapılamadı: " + Islem, Hata);
                return null;
            }
        }
    }
}
