/*
 * Integration tests that call SunucuServisi against the server at Ayarlar.SQLPHPURL and check its
 * effects in the merkez MySQL database. The Merkez helper both seeds rows and reads them back, so
 * each test writes fixture rows, calls the service, then queries the same tables to confirm what
 * was read, consumed or stored. The constructor deletes kurum 4401's rows from the tables most
 * tests touch and re-inserts the single kurumkodlari mapping, so each test starts from the same
 * state. The shared "Sistem" collection keeps these tests from running in parallel with the other
 * classes that use the same databases.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MySqlConnector;
using Torteto.Model;
using Xunit;

namespace Torteto.Tests
{
    // Çalışan sunucu stand-in'ine (stubs/sunucu) karşı; merkez'de yalnız kurum 4401 / kayıt 4400xx kullanılır.
    [Collection("Sistem")]
    public class SunucuServisiTestleri
    {
        /// <summary>
        /// xUnit creates a new instance of the test class for each test, so each test gets its own
        /// service object built with the shared encryption key.
        /// </summary>
        readonly SunucuServisi Sunucu = new SunucuServisi(Ayarlar.SQLPHPURL, new KriptoServisi(Ayarlar.SifrelemeAnahtari));
        /// <summary>
        /// The only kurum ID passed to service calls that take a list of kurum IDs; it matches the
        /// ID the constructor clears.
        /// </summary>
        static readonly List<string> Kurum = new List<string> { "4401" };

        /// <summary>
        /// Runs one SQL text, which may hold several statements, against merkez and returns every
        /// row of the first result set as raw column values; statements without a result set give
        /// an empty list.
        /// </summary>
        static List<object[]> Merkez(string Sql, params object[] Degerler)
        {
            var Satirlar = new List<object[]>();
            using (var Vt = new MySqlConnection($"Server=127.0.0.1;Database=merkez;User ID={Ayarlar.VeritabaniKullaniciAdi};Password={Ayarlar.VeritabaniSifre}"))
            using (var Komut = new MySqlCommand(Sql, Vt))
            {
                Vt.Open();
                // Parameters are bound by position, so Merkez(sql, x) exposes x as @p0; SQL
                // without placeholders ignores the empty list.
                for (int i = 0; i < Degerler.Length; i++)
                    Komut.Parameters.AddWithValue("@p" + i, Degerler[i]);
                using (var Okuyucu = Komut.ExecuteReader())
                    while (Okuyucu.Read())
                        Satirlar.Add(Enumerable.Range(0, Okuyucu.FieldCount).Select(Okuyucu.GetValue).ToArray());
            }
            return Satirlar;
        }

        /// <summary>
        /// Clears leftovers from earlier runs, including failed ones, then restores the one
        /// code-to-kurum mapping that the calls using KÖY-4401 depend on.
        /// </summary>
        public SunucuServisiTestleri()
        {
            Merkez(@"DELETE FROM kurumkodlari WHERE KURUMID = '4401'; DELETE FROM kurumdegisiklikleri WHERE KURUMID = '4401';
                DELETE FROM rehber WHERE KURUMID = '4401'; DELETE FROM kurum WHERE KURUMID = '4401'; DELETE FROM karekodgecisleri WHERE KURUMID = '4401';
                DELETE FROM hareketresmiistekleri WHERE KURUMID = '4401'; DELETE FROM hareketler WHERE kurum_id = '4401';
                INSERT INTO kurumkodlari VALUES ('KÖY-4401', '4401');");
        }

        [Fact]
        public void DegisikliklerVeKisilerOkunurOnaylananlarSilinir()
        {
            // Two people and three change markers: two for terminal type KT and one for type E, so
            // the type filter can be checked.
            Merkez(@"INSERT INTO kurum (KURUMID, OKULADI, SMSSALTERI) VALUES ('4401', 'Şirinyer Lisesi', '1');
                INSERT INTO rehber (KAYITNO, KURUMID, ADI, SOYADI, CINSIYETI, YATILI, SONHAREKETZAMANI) VALUES ('440001', '4401', 'Ayşe', 'Öz', 'K', '1', '08:15:00'), ('440002', '4401', 'Can', 'Ak', 'E', '0', NULL);
                INSERT INTO kurumdegisiklikleri (KURUMID, TERMINALTURU, DEGISIKLIK) VALUES ('4401', 'KT', 're(440001)'), ('4401', 'KT', 'kurum'), ('4401', 'E', 'kurum');");

            // Changes come back grouped by kurum ID, only for the requested terminal type and in
            // insertion order; an unknown code yields an empty map, not an entry holding an empty
            // list.
            Assert.Equal(new[] { "re(440001)", "kurum" }, Sunucu.KurumDegisiklikleri("KÖY-4401", "KT")["4401"]);
            Assert.Empty(Sunucu.KurumDegisiklikleri("YOK-4401", "KT"));

            Kisi Ayse = Sunucu.KisiGetir(Kurum, "440001");
            // The stored '08:15:00' becomes 495 minutes (8×60+15), 'K' maps to Cinsiyet.Kiz and
            // '1' to a true Yatili.
            Assert.Equal(("Ayşe", "Öz", "4401", Cinsiyet.Kiz, true, TimeSpan.FromMinutes(495)), (Ayse.Adi, Ayse.Soyadi, Ayse.KurumID, Ayse.Cinsiyeti, Ayse.Yatili, Ayse.SonHareketZamani.Value));
            // A record number looked up under a kurum it does not belong to returns null.
            Assert.Null(Sunucu.KisiGetir(new List<string> { "4402" }, "440001"));
            // The 'K' and 'E' codes of the two rehber rows map to Kiz and Erkek.
            Assert.Equal("Kiz Erkek", string.Join(" ", Sunucu.Rehber(Kurum).Select(Kisi => Kisi.Cinsiyeti)));

            // KurumBilgileri returns the raw table, so columns such as SMSSALTERI are kept
            // alongside OKULADI.
            var KurumSatirlari = Sunucu.KurumBilgileri(Kurum);
            Assert.Equal("Şirinyer Lisesi", KurumSatirlari.Rows.Cast<System.Data.DataRow>().Single()["OKULADI"]);
            Assert.Contains(KurumSatirlari.Columns.Cast<System.Data.DataColumn>(), Kolon => Kolon.ColumnName == "SMSSALTERI");

            // Deleting by exact change text removes only that KT row and clearing removes the rest
            // for KT; the E row that survives both shows the terminal type limits each operation.
            Assert.True(Sunucu.KurumDegisiklikleriSil(Kurum, "KT", new List<string> { "re(440001)" }));
            Assert.Equal(new[] { "kurum" }, Sunucu.KurumDegisiklikleri("KÖY-4401", "KT")["4401"]);
            Assert.True(Sunucu.KurumDegisiklikleriniTemizle(Kurum, "KT"));
            Assert.Empty(Sunucu.KurumDegisiklikleri("KÖY-4401", "KT")["4401"]);
            Assert.Equal(new[] { "kurum" }, Sunucu.KurumDegisiklikleri("KÖY-4401", "E")["4401"]);
        }

        [Fact]
        public void KarekodGecisiWebSoketleYaDaSQLIleAlinipTuketilir()
        {
            // Two queued passes for terminal 9 and one for terminal 8; the terminal 8 row must
            // remain after terminal 9 is drained.
            Merkez("INSERT INTO karekodgecisleri (KURUMID, TERMINALNO, TERMINALTURU, GECIS) VALUES ('4401', '9', 'KT', 'birinci'), ('4401', '9', 'KT', 'ikinci'), ('4401', '8', 'KT', 'baska')");

            // The same queue is read whether SoketApiAktif is on or off: the oldest row for the
            // terminal comes first either way.
            Assert.True(Sunucu.WebSoketAPIAktif());
            Sunucu.SoketApiAktif = true;
            Assert.Equal("birinci", Sunucu.KarekodGecisKontrol("4401", "9", "KT"));
            Sunucu.SoketApiAktif = false;
            Assert.Equal("ikinci", Sunucu.KarekodGecisKontrol("4401", "9", "KT"));
            // An empty string means nothing is left for this terminal.
            Assert.Equal("", Sunucu.KarekodGecisKontrol("4401", "9", "KT"));
            // Each read consumes its row, so only terminal 8's pass is still in the table.
            Assert.Single(Merkez("SELECT ID FROM karekodgecisleri WHERE KURUMID = '4401'"));
        }

        [Fact]
        public async System.Threading.Tasks.Task HareketResmiIstegiYuklenenResimleCevaplanirHareketlerBirKezKaydedilir()
        {
            // One photo request per terminal type; only the KT row should be listed by the KT
            // calls below.
            Merkez("INSERT INTO hareketresmiistekleri (KURUMID, TERMINALTURU, RehberId, Zaman, Hareket) VALUES ('4401', 'KT', 440001, '2026-03-05 08:15:00', 'Giriş'), ('4401', 'E', 440002, '2026-03-05 09:00:00', 'Çıkış')");
            var Kodlar = new List<string> { "KÖY-4401" };

            var Istek = Sunucu.HareketResmiIstekleri(Kodlar, "KT").Single();
            // RehberId 440001 comes back as the string KayitNo, and the text 'Giriş' as
            // GirisCikisTuru.Giris.
            Assert.Equal(("440001", new DateTime(2026, 3, 5, 8, 15, 0), GirisCikisTuru.Giris), (Istek.KayitNo, Istek.HareketZamani, Istek.HareketTuru));
            string Resim = Path.Combine(Path.GetTempPath(), "20260305_081500_440001_1.jpg");
            File.WriteAllBytes(Resim, new byte[] { 0xFF, 0xD8, 4, 4, 0, 1 });
            // The dictionary maps each local file path to the request it answers; after the upload
            // the request is no longer pending.
            Assert.True(await Sunucu.HareketResmiYukle(Kodlar, "KT", new Dictionary<string, GirisCikis> { [Resim] = Istek }));
            Assert.Empty(Sunucu.HareketResmiIstekleri(Kodlar, "KT"));
            // The request row now stores the uploaded file's name.
            Assert.Equal("20260305_081500_440001_1.jpg", Merkez("SELECT Dosya FROM hareketresmiistekleri WHERE RehberId = 440001")[0][0]);
            // The server copy is found relative to the test binary folder and must match the local
            // file byte for byte.
            Assert.Equal(File.ReadAllBytes(Resim), File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/sunucu/dosyalar/hareketresimleri/20260305_081500_440001_1.jpg")));

            var Hareketler = new List<GirisCikis>
            {
                new GirisCikis { ID = "7", KurumID = "4401", KayitNo = "440001", TerminalNo = "9", YoklamaAdi = "Öğle", HareketZamani = new DateTime(2026, 3, 5, 12, 30, 0), HareketTuru = GirisCikisTuru.Cikis },
                new GirisCikis { ID = "8", KurumID = "4401", KayitNo = "440002", TerminalNo = "9", HareketZamani = new DateTime(2026, 3, 5, 12, 31, 0) }
            };
            Assert.True(Sunucu.HareketleriGonder("KÖY-4401", "KT", Hareketler));
            // The second call resends only movement 7 after both were already sent.
            Assert.True(Sunucu.HareketleriGonder("KÖY-4401", "KT", Hareketler.Take(1).ToList()));
            // The earliest row by id shows Cikis stored as the text 'Çıkış' and the YoklamaAdi
            // kept.
            Assert.Equal(new object[] { "Öğle", "Çıkış", new DateTime(2026, 3, 5, 12, 30, 0) }, Merkez("SELECT yoklama_adi, hareket_turu, zaman FROM hareketler WHERE kurum_id = '4401' ORDER BY id").First());
            // The last movement ID for the kurum is "8", the highest one sent, even though the
            // last call carried only 7.
            Assert.Equal("8", Sunucu.SonGirisCikisIDGetir(Kurum));
        }

        [Fact]
        public void GatewayAktarilanSMSIsteginiCozupKaydeder()
        {
            // A unique message text lets the single matching smsgateway row be found, since that
            // table is not cleared between runs.
            string Mesaj = "Deneme " + Guid.NewGuid().ToString("N");
            // Sending through the SMS sender class with the shared encryption key should leave one
            // smsgateway row with the target URL, the JSON header and a body that starts with the
            // username.
            new Gold("kullanici", "sifre") { Kripto = new KriptoServisi(Ayarlar.SifrelemeAnahtari) }
                .AyniMesajiCokKisiyeGonder(new SMSKullanicisi { Orjinator = "OKUL" }, Mesaj, new List<string> { "05321234567" });

            var Kayit = Merkez("SELECT URL, HEADER, CONTENT, ZAMAN FROM smsgateway WHERE CONTENT LIKE @p0", "%" + Mesaj + "%").Single();
            Assert.Equal("http://lorsator.goldmesaj.net/api/sendSMS", Kayit[0]);
            Assert.Equal("Content-Type: application/json;charset=UTF-8", Kayit[1]);
            Assert.StartsWith("{\"username\": \"kullanici\"", (string)Kayit[2]);
            // ZAMAN is compared with the test's local clock, with a one-minute margin either way.
            Assert.InRange((DateTime)Kayit[3], DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }
    }
}
