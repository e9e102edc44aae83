/*
 * Runs mesajgonder end to end for institution 7701 and people 770001 to 770005, checking requests
 * recorded in merkez.smsgateway and rows in merkez.bildirimler. xUnit creates a new instance per
 * test, so the field initializers make a fresh program folder and record the highest existing IDs.
 * The constructor then clears and reseeds the vtkapi rows, and Dispose clears them again and
 * deletes the folder. Gateway and Bildirimler read only rows above those IDs that belong to these
 * people. Gateway turns each provider's JSON body into a number-to-text map, so assertions do not
 * depend on the body layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MySqlConnector;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Torteto.Tests
{
    // mesajgonder uçtan uca: vtkapi'de kurum 7701 / kayıt 7700xx; gateway ve bildirimler sunucu stand-in'inin merkez'inde.
    [Collection("Sistem")]
    public class SMSTestleri : IDisposable
    {
        const string Yoklama = "7701@Sabah";

        static List<object[]> Sorgu(string Vt, string Sql, params object[] Degerler)
        {
            var Satirlar = new List<object[]>();
            using (var Baglanti = new MySqlConnection($"Server=localhost;Database={Vt};User ID=ralrovo;Password=ralrovo"))
            using (var Komut = new MySqlCommand(Sql, Baglanti))
            {
                Baglanti.Open();
                for (int i = 0; i < Degerler.Length; i++) Komut.Parameters.AddWithValue("@p" + i, Degerler[i]);
                using (var Okuyucu = Komut.ExecuteReader())
                    while (Okuyucu.Read()) Satirlar.Add(Enumerable.Range(0, Okuyucu.FieldCount).Select(Okuyucu.GetValue).ToArray());
            }
            return Satirlar;
        }

        readonly ProgramKlasoru Klasor = new ProgramKlasoru();
        /// <summary>
        /// IFNULL gives 0 for an empty table. Rows with a higher ID are the ones this test caused.
        /// </summary>
        readonly long IlkGateway = Convert.ToInt64(Sorgu("merkez", "SELECT IFNULL(MAX(ID), 0) FROM smsgateway")[0][0]);
        readonly long IlkBildirim = Convert.ToInt64(Sorgu("merkez", "SELECT IFNULL(MAX(ID), 0) FROM bildirimler")[0][0]);

        public SMSTestleri()
        {
            // Clearing first removes rows left by a run that stopped before Dispose.
            Temizle();
            // Seeds these cases: 770001 has three numbers in different formats with TEYZE on the
            // third and a last move at 08:05; 770002 has VELI ANNE, a NULL move time and an entry
            // today; 770003 is on leave around today; 770004 is boarding with an entry three days
            // ago; 770005 is only in the Etüt roll call. @p0 is the per-entry template.
            Sorgu("vtkapi", @"INSERT INTO kurum (KURUMID, OKULADI, SMSFIRMA, SMSORJIN, SMSKULLANICIADI, SMSSIFRE, SMSSALTERI, HERGIRISTESMS, HERGIRISSMSICERIK)
                VALUES ('7701', 'Şirinyer Lisesi', 'gold', 'xTORTETO', 'goldkullanici', 'gizli', '1', '1', @p0);
              INSERT INTO rehber (KAYITNO, KURUMID, ADI, SOYADI, SINIFI, YATILI, VELI, VELI1CEPTEL, VELI1SMSGONDER, VELI2CEPTEL, VELI2SMSGONDER, VELI3CEPTEL, VELI3YAKINLIK, VELI3SMSGONDER, SONHAREKETYONU, SONHAREKETZAMANI) VALUES
                ('770001', '7701', 'Ayşe', 'Çelik', '7701@9A', '0', '', '0532 770 00 11', '1', '05327700012', '1', '+90 532 770 00 13', 'teyze', '1', 'GİRİŞ', '08:05:00'),
                ('770002', '7701', 'Mehmet', 'Öz', '7701@9A', '0', 'ANNE', '05327700021', '1', '05327700022', '1', '', '', '0', 'ÇIKIŞ', NULL),
                ('770003', '7701', 'Zeynep', 'İnce', '7701@9A', '0', '', '05327700031', '1', '', '0', '', '', '0', '', NULL),
                ('770004', '7701', 'Ali', 'Yurt', '7701@9A', '1', '', '05327700041', '1', '', '0', '', '', '0', '', NULL),
                ('770005', '7701', 'Deniz', 'Dış', '7701@9B', '0', '', '05327700051', '1', '', '0', '', '', '0', '', NULL);
              INSERT INTO yoklama (ID, KURUMID, YOKLAMAADI, BITIS, GELMEYENSMSGONDER, GECIKENSMSGONDER, MESAJGELMEYEN, MESAJGECIKEN, SMSENGELI) VALUES
                ('770091', '7701', @p1, '23:59:59', '1', '1', '#Öğrenci Adı #Yoklama Adı yoklamasına gelmedi.', '#Öğrenci Adı #Yoklama Adı yoklamasına geç kaldı.', 50),
                ('770092', '7701', '7701@Etüt', '23:59:59', '1', '0', '#Öğrenci Adı etüde gelmedi.', '', 50);
              INSERT INTO yoklamaeslesme (KURUMID, YOKLAMAADI, KAYITNO) VALUES ('7701', @p1, '770001'), ('7701', @p1, '770002'), ('7701', @p1, '770003'), ('7701', @p1, '770004'),
                ('7701', '7701@Etüt', '770001'), ('7701', '7701@Etüt', '770005');
              INSERT INTO izin (KURUMID, KAYITNO, BASLANGICTARIH, BITISTARIH) VALUES ('7701', '770003', CURDATE() - INTERVAL 1 DAY, CURDATE() + INTERVAL 1 DAY);
              INSERT INTO giriscikis (KURUMID, KAYITNO, TARIH, SAAT, GIRISCIKIS, TERMINALNO) VALUES ('7701', '770002', CURDATE(), '00:00:01', 'Giriş', '610'),
                ('7701', '770004', CURDATE() - INTERVAL 3 DAY, '18:00:00', 'Giriş', '610'), ('7701', '770001', CURDATE() - INTERVAL 3 DAY, '16:00:00', 'Giriş', '610');",
                "Sayın veli, #Öğrenci Adı #Öğrenci Soyadı #Saat itibarıyla girdi. Son hareket: #Son Hareket Yönü #Son Hareket Saati (#Veli Yakınlığı)", Yoklama);
        }

        static void Temizle()
        {
            Sorgu("vtkapi", @"DELETE FROM rehber WHERE KAYITNO LIKE '7700%'; DELETE FROM kurum WHERE KURUMID = '7701'; DELETE FROM yoklama WHERE KURUMID = '7701';
                DELETE FROM yoklamaeslesme WHERE KURUMID = '7701'; DELETE FROM izin WHERE KURUMID = '7701'; DELETE FROM giriscikis WHERE KURUMID = '7701';
                UPDATE terminalayarlari SET WEBSOKET_KULAN = 0 WHERE TERMINALNO = 610;");
            // merkez rows are matched by the number prefix 53277000 shared by all seeded phones,
            // and by the 7700 prefix of person and roll-call IDs.
            Sorgu("merkez", "DELETE FROM smsgateway WHERE CONTENT LIKE '%53277000%'; DELETE FROM bildirimler WHERE KISIID LIKE '7700%' OR YOKLAMAID LIKE '7700%'");
        }

        public void Dispose()
        {
            Temizle();
            Klasor.Dispose();
        }

        // Gateway'e ya da sağlayıcı stand-in'ine bu testte gelen istekler: (adres, numara → metin).
        List<(string Url, Dictionary<string, string> Mesajlar)> Gateway() =>
            Sorgu("merkez", "SELECT URL, CONTENT FROM smsgateway WHERE ID > @p0 AND CONTENT LIKE '%53277000%' ORDER BY ID", IlkGateway).Select(S =>
            {
                var Icerik = JToken.Parse((string)S[1]);
                // Recognises five body shapes, in this order: a top-level array of to/sms objects;
                // a message array with gsm[0] and text; one message with a gsm list and one text;
                // numbers with content; phones with text. Any other shape throws.
                var Mesajlar = Icerik is JArray Kobikom ? Kobikom.ToDictionary(M => (string)M["to"], M => (string)M["sms"])
                    : Icerik["message"] is JArray Dizi ? Dizi.ToDictionary(M => (string)M["gsm"][0], M => (string)M["text"])
                    : Icerik["message"] != null ? Icerik["message"]["gsm"].ToDictionary(N => (string)N, N => (string)Icerik["message"]["text"])
                    : Icerik["numbers"] != null ? Icerik["numbers"].ToDictionary(N => (string)N, N => (string)Icerik["content"])
                    : Icerik["phones"].ToDictionary(N => (string)N, N => (string)Icerik["text"]);
                return ((string)S[0], Mesajlar);
            }).ToList();

        /// <summary>
        /// CONCAT_WS drops NULL fields. An entry notification without a roll call therefore reads
        /// "GIRIS|770001|610|7701" with four parts.
        /// </summary>
        List<string> Bildirimler() => Sorgu("merkez", "SELECT CONCAT_WS('|', MESAJTURU, YOKLAMAID, KISIID, TERMINALNO, KURUMKODU) FROM bildirimler WHERE ID > @p0 AND (KISIID LIKE '7700%' OR YOKLAMAID LIKE '7700%') ORDER BY ID", IlkBildirim)
            .Select(S => (string)S[0]).ToList();

        string SonGelmedigi(string KayitNo) => (string)Sorgu("vtkapi", "SELECT SONGELMEDIGIYOKLAMA FROM rehber WHERE KAYITNO = @p0", KayitNo)[0][0];

        [Fact]
        public void GiristeHerVeliyeDoldurulmusMetinGiderBildirimSunucuyaUlasir()
        {
            // Each number reaches the request as ten digits starting with 5: "0532 770 00 11"
            // becomes 5327700011, and "+90 532 770 00 13" becomes 5327700013.
            Assert.Equal(0, Klasor.Ralrovo("mesajgonder giris 770001"));

            var Istek = Assert.Single(Gateway());
            Assert.Equal("http://lorsator.goldmesaj.net/api/multiSendSMS", Istek.Url);
            Assert.Equal(new[] { "5327700011", "5327700012", "5327700013" }, Istek.Mesajlar.Keys.OrderBy(N => N));
            // Texts come without Turkish letters (Ayşe Çelik becomes Ayse Celik) and end with the
            // guardian index. The relation is expected as BABA and ANNE for the first two numbers
            // and the upper-cased TEYZE for the third.
            foreach (var (Numara, Yakinlik, Ek) in new[] { ("5327700011", "BABA", 1), ("5327700012", "ANNE", 2), ("5327700013", "TEYZE", 3) })
                Assert.Matches(@"^Sayin veli, Ayse Celik \d\d:\d\d itibariyla girdi\. Son hareket: Giris 08:05 \(" + Yakinlik + @"\) \(" + Ek + @"\)$", Istek.Mesajlar[Numara]);
            Assert.Equal(new[] { "GIRIS|770001|610|7701" }, Bildirimler());
        }

        [Fact]
        public void BelirlenenVeliyeTekMesajVeFatihHattiWebSoketAyarindanGelir()
        {
            Sorgu("vtkapi", "UPDATE kurum SET SMSFIRMA = 'evyapan' WHERE KURUMID = '7701'");
            // With VELI ANNE only the second number gets a message. The NULL move time leaves two
            // spaces after "Cikis".
            Klasor.Ralrovo("mesajgonder giris 770002 00:00:01");
            var Evyapan = Assert.Single(Gateway());
            Assert.Equal("http://panel2.evyapanltd.com.tr:9587/sms/create", Evyapan.Url);
            var Anne = Assert.Single(Evyapan.Mesajlar);
            Assert.Equal("5327700022", Anne.Key);
            Assert.Matches(@"^Sayin veli, Mehmet Oz \d\d:\d\d itibariyla girdi\. Son hareket: Cikis  \(ANNE\) \(2\)$", Anne.Value);

            // WEBSOKET_KULAN=0: FatihHatti, KobikomYeni gateway'den gider.
            Sorgu("vtkapi", "UPDATE kurum SET SMSFIRMA = 'kobikom-yeni' WHERE KURUMID = '7701'");
            // A second run for the same person adds a request and a notification. Last() picks
            // this run's request.
            Klasor.Ralrovo("mesajgonder giris 770002");
            Assert.Equal("http://127.0.0.1:8765/kobikom-yeni/sms/create", Gateway().Last().Url);
            Assert.Contains("win7 bizim üzerimizden", Klasor.Log);
            Assert.Equal(2, Bildirimler().Count(B => B == "GIRIS|770002|610|7701"));
        }

        [Fact]
        public void KobikomHerZamanDogrudanSaglayiciyaGider()
        {
            // SMSKULLANICIADI becomes the api_key in the request address.
            Sorgu("vtkapi", "UPDATE kurum SET SMSFIRMA = 'kobikom', SMSKULLANICIADI = 'kobikom-anahtar' WHERE KURUMID = '7701'");
            Klasor.Ralrovo("mesajgonder yoklama 770091");

            var Istek = Assert.Single(Gateway());
            Assert.Equal("http://127.0.0.1:8765/kobikom/sms/api/multiple?action=send-sms&api_key=kobikom-anahtar", Istek.Url);
            Assert.Equal(new[] { "5327700011", "5327700012", "5327700013" }, Istek.Mesajlar.Keys.OrderBy(N => N));
            // This roll-call text for the second number ends with its index 2.
            Assert.Equal("Ayse 7701@Sabah yoklamasina gelmedi. (2)", Istek.Mesajlar["5327700012"]);
            Assert.Contains("direkt mesaj gidecek", Klasor.Log);
            Assert.Contains("Kobikom cevap [OK]: [{\"ID\":", Klasor.Log);
        }

        [Fact]
        public void SalterKapaliKullanmayacakVeBilinmeyenKisiDurdururBildirimGider()
        {
            // Three runs cover an unknown person, the switch turned off and a provider value
            // meaning no SMS. None may send a request, but each still records a notification. Only
            // the entry of known 7701 carries KURUMKODU 7701; the others get 12 from terminal.ini.
            Klasor.Ralrovo("mesajgonder cikis 770099");
            Sorgu("vtkapi", "UPDATE kurum SET SMSSALTERI = '0' WHERE KURUMID = '7701'");
            Klasor.Ralrovo("mesajgonder giris 770001");
            Sorgu("vtkapi", "UPDATE kurum SET SMSSALTERI = '1', SMSFIRMA = 'kullanmayacak' WHERE KURUMID = '7701'");
            Klasor.Ralrovo("mesajgonder yoklama 770091");

            var Log = Klasor.Log;
            Assert.Contains("Kişi kaydı bulunamadı: 770099", Log);
            Assert.Contains("SMS Şalteri kapalı", Log);
            Assert.Contains("Kurum SMS Kullanmıyor", Log);
            Assert.Empty(Gateway());
            Assert.Equal(new[] { "CIKIS|770099|610|12", "GIRIS|770001|610|7701", "YOKLAMA|770091|610|12" }, Bildirimler());
        }

        [Fact]
        public void YoklamadaYalnizGelmeyenlereGiderGecikenCikistaBildirilir()
        {
            // Restricting the roll call to terminal 610 makes 770001's entry today on 611 not
            // count as arrival.
            Sorgu("vtkapi", "UPDATE yoklama SET GECERLITERMINALLER = '610' WHERE ID = '770091'; INSERT INTO giriscikis (KURUMID, KAYITNO, TARIH, SAAT, GIRISCIKIS, TERMINALNO) VALUES ('7701', '770001', CURDATE(), '00:00:02', 'Giriş', '611')");
            // Sondaki süre yalnız bildirimi geciktirir, kayıt no sayılmaz.
            Klasor.Ralrovo("mesajgonder yoklama 770091 00:00:01");

            // 770002 içeride (770001'in üç gün önceki girişi ve bugün yoklamanın terminali olmayan 611'deki girişi sayılmaz),
            // 770003 izinli, 770004 son hareketi giriş olan yatılı, 770005 yoklamada değil.
            var Gelmeyen = Assert.Single(Gateway());
            Assert.Equal(new[] { "5327700011", "5327700012", "5327700013" }, Gelmeyen.Mesajlar.Keys.OrderBy(N => N));
            Assert.Equal("Ayse 7701@Sabah yoklamasina gelmedi. (1)", Gelmeyen.Mesajlar["5327700011"]);
            // The absence mark is today's date as yyyy-MM-dd directly followed by "7701@Sabah".
            // Only the absent person gets it.
            Assert.Equal(DateTime.Today.ToString("yyyy-MM-dd") + Yoklama, SonGelmedigi("770001"));
            Assert.All(new[] { "770002", "770003", "770004", "770005" }, K => Assert.Equal("", SonGelmedigi(K)));

            // The exit of the person marked absent sends the late text to all three numbers, logs
            // one recipient and clears the mark.
            Klasor.Ralrovo("mesajgonder cikis 770001");
            var Geciken = Gateway().Last();
            Assert.Equal("Ayse 7701@Sabah yoklamasina gec kaldi. (3)", Geciken.Mesajlar["5327700013"]);
            Assert.Equal(3, Geciken.Mesajlar.Count);
            Assert.Contains("[Mesaj: YOKLAMA GECİKENLER Yoklama: 7701@Sabah] 1 kişiye sms gidecek", Klasor.Log);
            Assert.Equal("", SonGelmedigi("770001"));
            Assert.Equal(new[] { "YOKLAMA|770091|610|12", "CIKIS|770001|610|7701" }, Bildirimler());
        }

        // Her sağlayıcıda farklı metinler (770001'in üç velisi) ve tek metin (770002'nin belirlenen velisi); kısa kullanıcı adı.
        [Fact]
        public void TirnakVeSatirSonuTasiyanMetinHerSaglayicidaGecerliJSONOlur()
        {
            // The template holds a double quote, a newline and a backslash, which the JSON bodies
            // must escape. The short user name 'kul' is part of the same case.
            Sorgu("vtkapi", "UPDATE kurum SET SMSKULLANICIADI = 'kul', HERGIRISSMSICERIK = @p0 WHERE KURUMID = '7701'", "Sayın veli, \"#Öğrenci Adı\"\n\\ girdi.");
            foreach (var Firma in new[] { "gold", "evyapan", "kobikom" })
            {
                Sorgu("vtkapi", "UPDATE kurum SET SMSFIRMA = @p0 WHERE KURUMID = '7701'", Firma);
                Assert.Equal(0, Klasor.Ralrovo("mesajgonder giris 770001"));
                Assert.Equal(0, Klasor.Ralrovo("mesajgonder giris 770002"));
            }

            // Taking every string value in the parsed body finds the text whatever the layout. A
            // body that is not valid JSON fails in JToken.Parse.
            var Metinler = Sorgu("merkez", "SELECT CONTENT FROM smsgateway WHERE ID > @p0 AND CONTENT LIKE '%53277000%' ORDER BY ID", IlkGateway)
                .Select(S => ((JContainer)JToken.Parse((string)S[0])).Descendants().OfType<JValue>().Select(V => V.ToString()).ToList()).ToList();
            // Three providers times two people gives 6 requests. In ID order they alternate
            // between 770001 (even index, guardian 1) and 770002 (odd index, guardian 2).
            Assert.Equal(6, Metinler.Count);
            for (int i = 0; i < 6; i++)
                Assert.Contains(i % 2 == 0 ? "Sayin veli, \"Ayse\"\n\\ girdi. (1)" : "Sayin veli, \"Mehmet\"\n\\ girdi. (2)", Metinler[i]);
        }

        [Fact]
        public void SMSEngeliTopluGonderimiEngeller()
        {
            // The Etüt roll call has two people. The log shows they were blocked with the SMS
            // limit of 50, no request is made, and the roll-call notification is still recorded.
            Klasor.Ralrovo("mesajgonder yoklama 770092");

            Assert.Contains("Yoklamada 2 kişi var", Klasor.Log);
            Assert.Contains("2 kişiye sms gidecek, engellendi. SMS Engeli: 50", Klasor.Log);
            Assert.Empty(Gateway());
            Assert.Equal(new[] { "YOKLAMA|770092|610|12" }, Bildirimler());
        }
    }
}
