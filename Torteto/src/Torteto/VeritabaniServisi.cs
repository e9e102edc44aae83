/*
 * Reads and writes the local MariaDB/MySQL database through MySqlConnector, opening a new
 * connection for each call through Baglan. Most methods go through Yaz, for statements without
 * results, or Oku, which maps each reader row with a delegate. Both catch every exception, log it,
 * and return false or null, and many public wrappers turn null into an empty list. Parameters
 * travel as flat name/value arrays that KomutOlustur binds, and InListesi expands lists into
 * numbered parameters for IN clauses. Bulk writers share one connection and transaction, while
 * some SQL strings carry their own START TRANSACTION and COMMIT. TabloyuYenile replaces whole
 * tables with rows from the server.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using MySqlConnector;
using Newtonsoft.Json.Linq;
using RALROVO.Torteto;
using Torteto.Model;

namespace Torteto
{
    /// <summary>
    /// Yerel kapı veritabanı (MariaDB, şeması Torteto/sql/vtkapi.sql). Her çağrı kendi bağlantısını açar;
    /// hatalar loglanır, çağırana false / null / boş liste döner.
    /// </summary>
    public class VeritabaniServisi : IDisposable
    {
        /// <summary>
        /// Optional; while it is null, failures are swallowed without any trace.
        /// </summary>
        public ILog Log { get; set; }
        /// <summary>
        /// While null, camera user names and passwords are stored as entered; it is also passed to
        /// the model that reads terminal settings.
        /// </summary>
        public KriptoServisi Sifreleme { get; set; }
        /// <summary>
        /// Only stored here; no method in this class reads it.
        /// </summary>
        public string VeritabaniKlasoru { get; }
        private readonly string BaglantiMetni;

        public VeritabaniServisi(string sunucu, string veritabaniAdi, string kullaniciAdi, string sifre, string veritabaniKlasoru)
        {
            VeritabaniKlasoru = veritabaniKlasoru;
            // utf8mb4 keeps Turkish letters intact. TreatTinyAsBoolean=false returns TINYINT
            // columns as numbers, so LOGLAR can be compared with 1. AllowUserVariables lets SQL
            // text contain @ names that are not bound parameters. A 5-second timeout makes an
            // unreachable server fail quickly.
            BaglantiMetni = new MySqlConnectionStringBuilder
            {
                Server = sunucu ?? "",
                Database = veritabaniAdi ?? "",
                UserID = kullaniciAdi ?? "",
                Password = sifre ?? "",
                CharacterSet = "utf8mb4",
                TreatTinyAsBoolean = false,
                AllowUserVariables = true,
                ConnectionTimeout = 5
            }.ConnectionString;
        }

        /// <summary>
        /// The caller owns the opened connection and must dispose it; if Open throws, the caller's
        /// catch handles it.
        /// </summary>
        private MySqlConnection Baglan()
        {
            var Baglanti = new MySqlConnection(BaglantiMetni);
            Baglanti.Open();
            return Baglanti;
        }

        // Parametreler ad, değer çiftleri olarak verilir: "@k", kayitNo, ...
        private static MySqlCommand KomutOlustur(MySqlConnection Baglanti, string Sql, object[] Parametreler, MySqlTransaction Islem = null)
        {
            var Komut = new MySqlCommand(Sql, Baglanti, Islem);
            // Reads pairs until fewer than two items remain, so a trailing name without a value is
            // ignored; a null value is bound as DBNull so it is sent as SQL NULL.
            for (int i = 0; i + 1 < Parametreler.Length; i += 2)
                Komut.Parameters.AddWithValue((string)Parametreler[i], Parametreler[i + 1] ?? DBNull.Value);
            return Komut;
        }

        /// <summary>
        /// The SQL text may hold several statements separated by semicolons; any exception is
        /// logged together with the SQL text.
        /// </summary>
        private bool Yaz(string Sql, params object[] Parametreler)
        {
            try
            {
                using (var Baglanti = Baglan())
                using (var Komut = KomutOlustur(Baglanti, Sql, Parametreler))
                    Komut.ExecuteNonQuery();
                return true;
            }
            catch (Exception Hata)
            {
                Log?.LogTut("SQL çalıştırılamadı: " + Sql, Hata);
                return false;
            }
        }

        /// <summary>
        /// Returns null rather than an empty list on failure, so callers can tell a failed read
        /// from no rows; rows already read are discarded.
        /// </summary>
        private List<T> Oku<T>(string Sql, Func<IDataReader, T> Olustur, params object[] Parametreler)
        {
            var Sonuc = new List<T>();
            try
            {
                using (var Baglanti = Baglan())
                using (var Komut = KomutOlustur(Baglanti, Sql, Parametreler))
                using (var Okuyucu = Komut.ExecuteReader())
                    while (Okuyucu.Read())
                        Sonuc.Add(Olustur(Okuyucu));
            }
            catch (Exception Hata)
            {
                Log?.LogTut("Veritabanı okunamadı: " + Sql, Hata);
                return null;
            }
            return Sonuc;
        }

        /// <summary>
        /// Each KAYITNO is trimmed; a failed read becomes an empty list, which looks the same as no
        /// matches.
        /// </summary>
        private List<string> KayitNoOku(string Sql, params object[] Parametreler) => Oku(Sql, K => K.GetString("KAYITNO", "").Trim(), Parametreler) ?? new List<string>();

        // "(@ad0,@ad1,…)" yazar, değerleri Parametreler'e ekler.
        private static string InListesi(IEnumerable<string> Degerler, string Ad, List<object> Parametreler)
        {
            // Produces names such as @k0, @k1; ToList forces the lazy Select so the values are
            // added before the caller calls Parametreler.ToArray.
            var Adlar = Degerler.Select((Deger, i) => { Parametreler.Add("@" + Ad + i); Parametreler.Add(Deger); return "@" + Ad + i; }).ToList();
            // An empty list gives "(NULL)", and IN (NULL) matches no row, so the query stays valid
            // and returns nothing.
            return "(" + (Adlar.Count == 0 ? "NULL" : string.Join(",", Adlar)) + ")";
        }

        public bool LoglarAcik(string terminalNo)
        {
            // A terminal number that is not numeric returns false without a query.
            if (!int.TryParse(terminalNo, out int No)) return false;
            var Deger = Oku("SELECT LOGLAR FROM terminalayarlari WHERE TERMINALNO = @no", K => K.GetInt32("LOGLAR"), "@no", No);
            // No row gives FirstOrDefault 0 and a failed read gives null, so both mean logs are
            // off.
            return Deger != null && Deger.FirstOrDefault() == 1;
        }

        // Kaydı olmayan (ya da okunamayan) terminal, kamerasız ve web soketsiz ayarlarla döner.
        public TerminalAyarlari TerminalAyarlariniGetir(int terminalNo)
        {
            var Ayarlar = Oku("SELECT * FROM terminalayarlari WHERE TERMINALNO = @no", K => TerminalAyarlari.VeritabanindanOlustur(K, Sifreleme), "@no", terminalNo);
            // When there is no row or the read fails, the result holds only the terminal number
            // and default settings.
            return Ayarlar?.FirstOrDefault() ?? new TerminalAyarlari { TerminalNo = terminalNo };
        }

        public bool TerminalAyarlariniKaydet(TerminalAyarlari ayarlar)
        {
            // Only non-empty text is encrypted, so empty credentials stay empty.
            Func<string, string> Sifrele = Metin => Sifreleme != null && !string.IsNullOrEmpty(Metin) ? Sifreleme.Sifrele(Metin) : Metin;
            Func<HareketKamerasi, JObject> Kamera = K =>
            {
                // A missing camera is replaced by FromJson's default, so the JSON always contains
                // both camera objects.
                K = K ?? HareketKamerasi.FromJson();
                return new JObject { ["ip"] = K.IP, ["port"] = K.Port, ["kullanici_adi"] = Sifrele(K.KullaniciAdi), ["sifre"] = Sifrele(K.Sifre) };
            };
            var Json = new JObject
            {
                ["hareket_kamerasi_kullan"] = ayarlar.HareketKamerasi.Aktif,
                ["resmi_bulaniklastir"] = ayarlar.HareketKamerasi.ResmiBulaniklastir,
                ["giris_kamerasi"] = Kamera(ayarlar.HareketKamerasi.GirisKamerasi),
                ["cikis_kamerasi"] = Kamera(ayarlar.HareketKamerasi.CikisKamerasi)
            };
            // Upsert on TERMINALNO that writes only the camera JSON and the socket flag; other
            // columns of an existing row, such as LOGLAR or HATALAR, keep their values.
            return Yaz("INSERT INTO terminalayarlari (TERMINALNO, HAREKET_KAMERASI, WEBSOKET_KULAN) VALUES (@no, @kamera, @soket) " +
                       "ON DUPLICATE KEY UPDATE HAREKET_KAMERASI = VALUES(HAREKET_KAMERASI), WEBSOKET_KULAN = VALUES(WEBSOKET_KULAN)",
                       "@no", ayarlar.TerminalNo, "@kamera", Json.ToString(Newtonsoft.Json.Formatting.None), "@soket", ayarlar.WebSoketKullan ? 1 : 0);
        }

        // Kişisi, tarihi ya da yönü olmayan hareketler; artık rehberde olmayan kişilerin parmak izi ve giriş-çıkış izinleri.
        public bool TablolardanHataliKayitlariSil()
        {
            // Blank rehber keys are removed before the orphan deletes, so fingerprints and
            // permissions of those rows are removed in the same call.
            return Yaz("DELETE FROM giriscikis WHERE KAYITNO = '' OR TARIH IS NULL OR SAAT IS NULL OR GIRISCIKIS = ''; " +
                       "DELETE FROM rehber WHERE TRIM(KAYITNO) = ''; " +
                       "DELETE FROM parmakizi WHERE KAYITNO NOT IN (SELECT KAYITNO FROM rehber); " +
                       "DELETE FROM giriscikisizin WHERE KAYITNO NOT IN (SELECT KAYITNO FROM rehber);");
        }

        /// <summary>
        /// The result only tells whether the statement ran without an exception.
        /// </summary>
        public bool SQLCalistir(string sql) => Yaz(sql);

        /// <summary>
        /// Null when no person has that number or the read fails.
        /// </summary>
        public Kisi KisiBul(string kayitNo) => Oku("SELECT * FROM rehber WHERE KAYITNO = @k", Kisi.VeritabanindanOlustur, "@k", kayitNo)?.FirstOrDefault();

        public List<Kisi> KisiListesi(List<string> kayitNolar)
        {
            // An empty or null list returns an empty list without a query.
            if (kayitNolar == null || kayitNolar.Count == 0) return new List<Kisi>();
            var Parametreler = new List<object>();
            return Oku("SELECT * FROM rehber WHERE KAYITNO IN " + InListesi(kayitNolar, "k", Parametreler), K =>
            {
                var Yeni = Kisi.VeritabanindanOlustur(K);
                // KURUMID is set here after the model has built the person.
                Yeni.KurumID = K.GetString("KURUMID", "").Trim();
                return Yeni;
            }, Parametreler.ToArray()) ?? new List<Kisi>();
        }

        public List<string> KayitNolar() => KayitNoOku("SELECT KAYITNO FROM rehber ORDER BY KAYITNO");

        public bool RehberKaydiVar(string kayitNo) => KayitNoOku("SELECT KAYITNO FROM rehber WHERE KAYITNO = @k", "@k", kayitNo).Count > 0;

        // Sunucudan gelen kişi kolonları; son hareket ve gelmediği yoklama yereldir, yazılmaz.
        private static object[] KisiKolonlari(Kisi K) => new object[]
        {
            "KAYITNO", K.KayitNo, "KURUMID", K.KurumID, "ADI", K.Adi, "SOYADI", K.Soyadi, "OGRENCINO", K.Numarasi, "SINIFI", K.Sinifi,
            "KAYITTURU", K.Ogrenci ? "ogrenci" : "personel", "CINSIYETI", K.Cinsiyeti == Cinsiyet.Erkek ? "E" : K.Cinsiyeti == Cinsiyet.Kiz ? "K" : "",
            "KARTID", K.KartID, "GECICIKARTID", K.GeciciKartID, "YATILI", K.Yatili ? "1" : "0", "OZELIZINKARTI", K.OzelIzinKarti ? "1" : "0",
            "HERGIRISTESMS", K.HerGiristeSMS ? "1" : "0", "HERCIKISTASMS", K.HerCikistaSMS ? "1" : "0", "VELI", K.Veli,
            "VELI1CEPTEL", K.BabaCeptelefonu, "VELI1SMSGONDER", K.BabaSMSGonder, "VELI2CEPTEL", K.AnneCeptelefonu, "VELI2SMSGONDER", K.AnneSMSGonder,
            "VELI3CEPTEL", K.UcuncuSahisCeptelefonu, "VELI3YAKINLIK", K.UcuncuSahisYakinlik, "VELI3SMSGONDER", K.UcuncuSahisSMSGonder,
            "SONHAREKETMUAFIYETI", K.SonHareketMuafiyeti
        };

        private static object[] KisiParametreleri(Kisi K) => KisiKolonlari(K).Select((Deger, i) => i % 2 == 0 ? "@" + Deger : Deger ?? "").ToArray();

        public bool KisiEkle(Kisi kisi) => KisiEkle(new List<Kisi> { kisi });

        public bool KisiEkle(List<Kisi> kisiler)
        {
            // An empty Kisi is used only to get the column names at even positions; its values are
            // ignored.
            var Kolonlar = KisiKolonlari(new Kisi()).Where((Deger, i) => i % 2 == 0).Cast<string>().ToList();
            // Upsert on the table key; every listed column is overwritten, while columns not
            // listed, such as the last movement fields, keep their values.
            string Sql = "INSERT INTO rehber (" + string.Join(",", Kolonlar) + ") VALUES (" + string.Join(",", Kolonlar.Select(K => "@" + K)) + ") ON DUPLICATE KEY UPDATE " +
                         string.Join(",", Kolonlar.Select(K => K + "=VALUES(" + K + ")"));
            try
            {
                using (var Baglanti = Baglan())
                using (var Islem = Baglanti.BeginTransaction())
                {
                    // All people go in one transaction; an exception skips Commit, and disposing
                    // the uncommitted transaction rolls back every row of the batch.
                    foreach (var K in kisiler)
                        using (var Komut = KomutOlustur(Baglanti, Sql, KisiParametreleri(K), Islem))
                            Komut.ExecuteNonQuery();
                    Islem.Commit();
                }
                return true;
            }
            catch (Exception Hata)
            {
                Log?.LogTut("Kişi eklenemedi", Hata);
                return false;
            }
        }

        public bool KisiGuncelle(Kisi kisi)
        {
            // Skip(1) drops KAYITNO, the first pair, from the SET list because it is the WHERE
            // key; the parameters still include @KAYITNO.
            var Kolonlar = KisiKolonlari(kisi).Where((Deger, i) => i % 2 == 0).Cast<string>().Skip(1);
            try
            {
                using (var Baglanti = Baglan())
                using (var Komut = KomutOlustur(Baglanti, "UPDATE rehber SET " + string.Join(",", Kolonlar.Select(K => K + "=@" + K)) + " WHERE KAYITNO = @KAYITNO", KisiParametreleri(kisi)))
                    return Komut.ExecuteNonQuery() > 0;
            }
            catch (Exception Hata)
            {
                Log?.LogTut("Kişi güncellenemedi: " + kisi.KayitNo, Hata);
                return false;
            }
        }

        public bool KisiSil(string kayitNo) => Yaz("DELETE FROM rehber WHERE KAYITNO = @k; DELETE FROM parmakizi WHERE KAYITNO = @k; DELETE FROM giriscikisizin WHERE KAYITNO = @k;", "@k", kayitNo);

        /// <summary>
        /// Only rehber is cleared; fingerprints and entry permissions stay until
        /// TablolardanHataliKayitlariSil removes the orphans.
        /// </summary>
        public bool RehberiTemizle() => Yaz("DELETE FROM rehber");

        public bool ParmakIzleriniGuncelle(List<ParmakIzi> parmakIzleri)
        {
            try
            {
                using (var Baglanti = Baglan())
                using (var Islem = Baglanti.BeginTransaction())
                {
                    // REPLACE deletes and reinserts by key, so all four fingerprint columns are
                    // overwritten; all rows share one transaction.
                    foreach (var P in parmakIzleri)
                        using (var Komut = KomutOlustur(Baglanti, "REPLACE INTO parmakizi (KAYITNO, PARMAKIZI1, PARMAKIZI2, PARMAKIZI3, PARMAKIZI4) VALUES (@k, @p1, @p2, @p3, @p4)",
                                                        new object[] { "@k", P.KayitNo, "@p1", P.ParmakIzi1, "@p2", P.ParmakIzi2, "@p3", P.ParmakIzi3, "@p4", P.ParmakIzi4 }, Islem))
                            Komut.ExecuteNonQuery();
                    Islem.Commit();
                }
                return true;
            }
            catch (Exception Hata)
            {
                Log?.LogTut("Parmak izleri güncellenemedi", Hata);
                return false;
            }
        }

        public Yoklama YoklamaBul(string id) => Oku("SELECT * FROM yoklama WHERE ID = @id", Yoklama.VeritabanindanOlustur, "@id", id)?.FirstOrDefault();

        /// <summary>
        /// When several roll calls share a name, the one with the lowest ID is returned.
        /// </summary>
        public Yoklama YoklamaAdiIleYoklamaBul(string yoklamaAdi) => Oku("SELECT * FROM yoklama WHERE YOKLAMAADI = @ad ORDER BY ID LIMIT 1", Yoklama.VeritabanindanOlustur, "@ad", yoklamaAdi)?.FirstOrDefault();

        public List<string> YoklamadakiKisilerID(string yoklamaAdi) => KayitNoOku("SELECT DISTINCT KAYITNO FROM yoklamaeslesme WHERE YOKLAMAADI = @ad", "@ad", yoklamaAdi);

        // İzni şu anı kapsayan kişiler; başlangıcı ya da bitişi okunamayan izin o yönde açıktır (Izin modeli).
        public List<string> IzinliKisiler()
        {
            // Every permit row is read and filtered in memory against the local clock.
            DateTime Simdi = DateTime.Now;
            return (Oku("SELECT * FROM izin", Izin.VeritabanindanOlustur) ?? new List<Izin>())
                .Where(I => (!I.BaslangicZamaniVar || I.BaslangicZamani <= Simdi) && (!I.BitisZamaniVar || I.BitisZamani >= Simdi))
                .Select(I => I.KayitNo.Trim()).Distinct().ToList();
        }

        // Bugün yoklamanın başlangıcından (yoksa sınırsız) bitişine kadar, geçerli terminallerdeki son hareketi giriş olanlar.
        public List<string> YoklamaIcinIcerideOlanKisiler(Yoklama yoklama)
        {
            // "1, 2;3" gives ["1","2","3"]; an empty list is passed as null so that no terminal
            // filter is applied.
            var Terminaller = yoklama.GecerliTerminaller.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries).Select(T => T.Trim()).ToList();
            // A zero end time means "until now"; a start time that is missing becomes null, and
            // HareketiOlanKisiler then starts from midnight of the end day.
            return HareketiOlanKisiler(yoklama.BitisSaati == TimeSpan.Zero ? DateTime.Now : DateTime.Today.Add(yoklama.BitisSaati),
                                       yoklama.BaslangicSaatiVar ? DateTime.Today.Add(yoklama.BaslangicSaati.Value) : (DateTime?)null,
                                       Terminaller.Count > 0 ? Terminaller : null, null, null, GirisCikisTuru.Giris.GetDescription());
        }

        // Pencerede (baslangic..bitis) son hareketi `hareket` olan kişiler; baslangic yoksa bitis'in günü başından, diğer null süzgeçler uygulanmaz.
        public List<string> HareketiOlanKisiler(DateTime bitis, DateTime? baslangic, List<string> terminalNolar, string kurumID, List<string> kayitNolar, string hareket)
        {
            // With no start, the window begins at midnight of the end day: an end of today 14:00
            // gives today 00:00 to 14:00.
            var Parametreler = new List<object> { "@bitis", bitis, "@baslangic", baslangic ?? bitis.Date };
            string Sart = "TIMESTAMP(TARIH, SAAT) <= @bitis AND TIMESTAMP(TARIH, SAAT) >= @baslangic";
            // A non-null but empty list becomes "(NULL)" and matches nothing, unlike null, which
            // skips the filter.
            if (terminalNolar != null) Sart += " AND TERMINALNO IN " + InListesi(terminalNolar, "t", Parametreler);
            if (kurumID != null) { Sart += " AND KURUMID = @kurum"; Parametreler.AddRange(new object[] { "@kurum", kurumID }); }
            if (kayitNolar != null) Sart += " AND KAYITNO IN " + InListesi(kayitNolar, "k", Parametreler);
            // ROW_NUMBER ranks each person's movements inside the window from newest to oldest,
            // with ID breaking ties, and SIRA = 1 keeps only the latest movement.
            string Sql = "SELECT KAYITNO FROM (SELECT KAYITNO, GIRISCIKIS, ROW_NUMBER() OVER (PARTITION BY KAYITNO ORDER BY TARIH DESC, SAAT DESC, ID DESC) AS SIRA " +
                         "FROM giriscikis WHERE " + Sart + ") S WHERE SIRA = 1";
            // The direction is checked after the latest movement is chosen, so a person who
            // entered and then left is excluded when asking for entries.
            if (hareket != null) { Sql += " AND GIRISCIKIS = @hareket"; Parametreler.AddRange(new object[] { "@hareket", hareket }); }
            return KayitNoOku(Sql, Parametreler.ToArray());
        }

        // O gün hareketi olanlar: girisVeCikis ise her hareket, değilse yalnız girişler sayılır.
        public List<string> GunIcindeHareketiOlanKisiler(DateTime gun, List<string> kayitNolar, bool girisVeCikis)
        {
            var Parametreler = new List<object> { "@gun", gun.Date, "@giris", GirisCikisTuru.Giris.GetDescription() };
            // When girisVeCikis is true, @giris stays bound but unused.
            string Sql = "SELECT DISTINCT KAYITNO FROM giriscikis WHERE TARIH = @gun" + (girisVeCikis ? "" : " AND GIRISCIKIS = @giris");
            if (kayitNolar != null) Sql += " AND KAYITNO IN " + InListesi(kayitNolar, "k", Parametreler);
            return KayitNoOku(Sql, Parametreler.ToArray());
        }

        // Kisi.SonKatilmadigiYoklama: 10 karakterlik tarih (yyyy-MM-dd) + yoklama adı.
        public bool SonGelmedigiYoklamaYaz(string yoklamaAdi, List<string> kayitNolar)
        {
            // Nothing to write counts as success.
            if (kayitNolar == null || kayitNolar.Count == 0) return true;
            // For a roll call named X, the value is today's date as yyyy-MM-dd followed directly
            // by X.
            var Parametreler = new List<object> { "@deger", DateTime.Today.ToString("yyyy-MM-dd") + yoklamaAdi };
            return Yaz("UPDATE rehber SET SONGELMEDIGIYOKLAMA = @deger WHERE KAYITNO IN " + InListesi(kayitNolar, "k", Parametreler), Parametreler.ToArray());
        }

        public bool SonGelmedigiYoklamaSil(string kayitNo) => Yaz("UPDATE rehber SET SONGELMEDIGIYOKLAMA = '' WHERE KAYITNO = @k", "@k", kayitNo);

        public List<Kurum> KurumListesi() => Oku("SELECT * FROM kurum ORDER BY KURUMID", Kurum.VeritabanindanOlustur) ?? new List<Kurum>();

        public Kurum KurumBul(string kurumID) => Oku("SELECT * FROM kurum WHERE KURUMID = @k", Kurum.VeritabanindanOlustur, "@k", kurumID)?.FirstOrDefault();

        /// <summary>
        /// The flag is stored as the text '1' or '0'.
        /// </summary>
        public bool SMSSalteriniAc(string kurumID) => Yaz("UPDATE kurum SET SMSSALTERI = '1' WHERE KURUMID = @k", "@k", kurumID);

        public bool SMSSalteriniKapat(string kurumID) => Yaz("UPDATE kurum SET SMSSALTERI = '0' WHERE KURUMID = @k", "@k", kurumID);

        // Tablonun satırlarını verilenlerle değiştirir; kolonlar ada göre eşlenir, tabloda olmayan kolon atlanır.
        // Boş / NULL değer (metin kolonuna boş metin dışında) kolonun varsayılanını alır.
        private bool TabloyuYenile(string Tablo, DataTable Satirlar)
        {
            // A null table means the rows could not be fetched; the table is left untouched.
            if (Satirlar == null)
            {
                Log?.LogTut(Tablo + " yenilenemedi: satırlar alınamadı");
                return false;
            }
            try
            {
                using (var Baglanti = Baglan())
                using (var Islem = Baglanti.BeginTransaction())
                {
                    var Turler = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
                    // LIMIT 0 returns no rows, only the column names and their .NET types.
                    using (var Komut = new MySqlCommand("SELECT * FROM " + Tablo + " LIMIT 0", Baglanti, Islem))
                    using (var Okuyucu = Komut.ExecuteReader())
                        for (int i = 0; i < Okuyucu.FieldCount; i++)
                            Turler[Okuyucu.GetName(i)] = Okuyucu.GetFieldType(i);
                    // DataTable columns the table lacks are skipped; names match ignoring case.
                    var Kolonlar = Satirlar.Columns.Cast<DataColumn>().Where(K => Turler.ContainsKey(K.ColumnName)).ToList();

                    // The delete runs inside the transaction, so if any insert fails the old rows
                    // come back on rollback.
                    using (var Komut = new MySqlCommand("DELETE FROM " + Tablo, Baglanti, Islem))
                        Komut.ExecuteNonQuery();
                    // When no column matches, the table is committed empty.
                    if (Kolonlar.Count > 0)
                        foreach (DataRow Satir in Satirlar.Rows)
                        {
                            var Parametreler = new List<object>();
                            var Degerler = Kolonlar.Select((K, i) =>
                            {
                                object Deger = Satir[K];
                                // DBNull, or "" for a column that is not text, becomes DEFAULT;
                                // for example "" for an INT column takes the column default, while
                                // "" for a text column is inserted as "".
                                if (Deger == DBNull.Value || Deger is string Metin && Metin == "" && Turler[K.ColumnName] != typeof(string)) return "DEFAULT";
                                // Names use the column index, so each is unique within the row
                                // even when some columns are DEFAULT.
                                Parametreler.Add("@p" + i); Parametreler.Add(Deger);
                                return "@p" + i;
                            }).ToList();
                            using (var Komut = KomutOlustur(Baglanti, "INSERT INTO " + Tablo + " (" + string.Join(",", Kolonlar.Select(K => "`" + K.ColumnName + "`")) + ") VALUES (" + string.Join(",", Degerler) + ")", Parametreler.ToArray(), Islem))
                                Komut.ExecuteNonQuery();
                        }
                    Islem.Commit();
                }
                return true;
            }
            catch (Exception Hata)
            {
                Log?.LogTut(Tablo + " yenilenemedi", Hata);
                return false;
            }
        }

        public bool KurumBilgileriniYenile(DataTable satirlar) => TabloyuYenile("kurum", satirlar);
        public bool GruplariYenile(DataTable satirlar) => TabloyuYenile("gruplar", satirlar);
        public bool GrupAyrintilariYenile(DataTable satirlar) => TabloyuYenile("grupayrinti", satirlar);
        public bool GrupEslesmeleriniYenile(DataTable satirlar) => TabloyuYenile("grupeslesme", satirlar);
        public bool YoklamaEslesmeleriniYenile(DataTable satirlar) => TabloyuYenile("yoklamaeslesme", satirlar);
        public bool IzinBilgileriniYenile(DataTable satirlar) => TabloyuYenile("izin", satirlar);
        public bool SinifBilgileriniYenile(DataTable satirlar) => TabloyuYenile("siniflar", satirlar);
        public bool SubeGirisCikisBilgileriYenile(DataTable satirlar) => TabloyuYenile("subegiriscikis", satirlar);
        public bool YoklamaBilgileriYenile(DataTable satirlar) => TabloyuYenile("yoklama", satirlar);
        public bool EskiKartlariYenile(DataTable satirlar) => TabloyuYenile("eskikartlar", satirlar);

        // Kişinin giriş-çıkış izinleri: sınıfının (siniflar.SINIFADI = rehber.SINIFI) şubesinin gün gün saatleri.
        public bool SubeGirisCikisIzinleriniYenile() => SubeGirisCikisIzinleriniKur(null);

        public bool SubeGirisCikisIzinleriniYenile(string kayitNo) => SubeGirisCikisIzinleriniKur(kayitNo);

        /// <summary>
        /// A null KayitNo rebuilds permissions for everyone; otherwise only that person's rows are
        /// deleted and rebuilt.
        /// </summary>
        private bool SubeGirisCikisIzinleriniKur(string KayitNo)
        {
            string Sart = KayitNo == null ? "" : " WHERE R.KAYITNO = @k";
            // The transaction is written into the SQL itself. The joins give one row per day of
            // the branch, and a person whose class or branch has no match gets no permissions.
            return Yaz("START TRANSACTION; DELETE FROM giriscikisizin" + (KayitNo == null ? "" : " WHERE KAYITNO = @k") + "; " +
                       "INSERT INTO giriscikisizin (KURUMID, KAYITNO, GUN, GIRISSAATI, CIKISSAATI) " +
                       "SELECT R.KURUMID, R.KAYITNO, S.GUN, S.GIRISSAATI, S.CIKISSAATI FROM rehber R " +
                       "JOIN siniflar C ON C.SINIFADI = R.SINIFI JOIN subegiriscikis S ON S.SUBEADI = C.SUBEADI" + Sart + "; COMMIT;",
                       "@k", KayitNo);
        }

        // Hareketi yazar (ID'si zaten varsa atlar), kişinin son hareket yönünü / saatini en son hareketinden günceller.
        public bool GirisCikisEkle(GirisCikis hareket)
        {
            // INSERT IGNORE skips a movement whose ID already exists. The last direction and time
            // are then recomputed from the person's newest stored movement, so an older movement
            // added late does not overwrite them. A non-numeric ID is sent as NULL, and the time
            // is cut to whole seconds: 08:15:30.9 becomes 08:15:30.
            return Yaz("START TRANSACTION; " +
                       "INSERT IGNORE INTO giriscikis (ID, KURUMID, KAYITNO, TARIH, SAAT, GIRISCIKIS, YOKLAMAADI, TERMINALNO, HAREKETKAYNAGI, KARTOKUYUCU, OKUMASURESI, GONDERMEZAMANI, KONTROLZAMANI) " +
                       "VALUES (@id, @kurum, @k, @tarih, @saat, @yon, @yoklama, @terminal, @kaynak, @okuyucu, @sure, @gonderme, @kontrol); " +
                       "UPDATE rehber R JOIN (SELECT GIRISCIKIS, SAAT FROM giriscikis WHERE KAYITNO = @k ORDER BY TARIH DESC, SAAT DESC, ID DESC LIMIT 1) S " +
                       "SET R.SONHAREKETYONU = IF(S.GIRISCIKIS = @giris, 'GİRİŞ', 'ÇIKIŞ'), R.SONHAREKETZAMANI = S.SAAT WHERE R.KAYITNO = @k; COMMIT;",
                       "@id", long.TryParse(hareket.ID, out long ID) ? (object)ID : null, "@kurum", hareket.KurumID ?? "", "@k", hareket.KayitNo ?? "",
                       "@tarih", hareket.HareketZamani.Date, "@saat", TimeSpan.FromSeconds(Math.Floor(hareket.HareketZamani.TimeOfDay.TotalSeconds)),
                       "@yon", hareket.HareketTuru.GetDescription(), "@giris", GirisCikisTuru.Giris.GetDescription(), "@yoklama", hareket.YoklamaAdi ?? "",
                       "@terminal", hareket.TerminalNo ?? "", "@kaynak", hareket.HareketKaynagi ?? "", "@okuyucu", hareket.KartOkuyucu ?? "", "@sure", hareket.OkumaSuresi ?? "",
                       "@gonderme", hareket.GondermeZamani, "@kontrol", hareket.KontrolZamani);
        }

        // Sunucuya gönderilmemiş hareketler; WebdenAl'ın son ID için eklediği 000000 kaydı sunucudan gelir, gönderilmez.
        public List<GirisCikis> GonderilmemisHareketler() => Oku("SELECT * FROM giriscikis WHERE GONDERMEZAMANI IS NULL AND KAYITNO <> '000000' ORDER BY ID", GirisCikis.VeritabanindanOlustur) ?? new List<GirisCikis>();

        public bool GonderildiIsaretle(List<GirisCikis> hareketler)
        {
            // An empty list counts as success without a query.
            if (hareketler == null || hareketler.Count == 0) return true;
            DateTime Simdi = DateTime.Now;
            var Parametreler = new List<object> { "@zaman", Simdi };
            if (!Yaz("UPDATE giriscikis SET GONDERMEZAMANI = @zaman WHERE ID IN " + InListesi(hareketler.Select(H => H.ID), "i", Parametreler), Parametreler.ToArray())) return false;
            // The in-memory objects get the time only after the update succeeds, so they match the
            // database.
            hareketler.ForEach(H => H.GondermeZamani = Simdi);
            return true;
        }

        // Kapı programına yerel verinin yenilendiğini bildirir: terminallerin SONGUNCELLEME zamanı.
        public bool KapiLocalGuncelle() => Yaz("UPDATE terminalayarlari SET SONGUNCELLEME = NOW()");

        public bool VeritabaniniDuzenleOnar()
        {
            // Uses the reader's own GetString(int), reading the first column of each SHOW TABLES
            // row.
            var Tablolar = Oku("SHOW TABLES", K => K.GetString(0));
            if (Tablolar == null) return false;
            // No tables means nothing to optimize and returns true; names are backticked.
            return Tablolar.Count == 0 || Yaz("OPTIMIZE TABLE " + string.Join(",", Tablolar.Select(T => "`" + T + "`")));
        }

        // karekod.exe
        public string TerminalNo { get; set; } = "";

        /// <summary>
        /// The lowest KURUMID, or "" when there is none or the read fails.
        /// </summary>
        public string KurumID() => Oku("SELECT KURUMID FROM kurum ORDER BY KURUMID LIMIT 1", K => K.GetString("KURUMID", "").Trim())?.FirstOrDefault() ?? "";

        public bool HatalariGuncelle(string hata)
        {
            // Uses the TerminalNo property, which must be set to a numeric value before this is
            // called.
            if (!int.TryParse(TerminalNo, out int No)) return false;
            // Upsert for the terminal row; the error time comes from the database clock through
            // NOW().
            return Yaz("INSERT INTO terminalayarlari (TERMINALNO, HATALAR, HATAZAMANI) VALUES (@no, @hata, NOW()) " +
                       "ON DUPLICATE KEY UPDATE HATALAR = VALUES(HATALAR), HATAZAMANI = VALUES(HATAZAMANI)", "@no", No, "@hata", hata ?? "");
        }

        public string HatalariOku(string terminalNo)
        {
            // A non-numeric terminal, a missing row or a failed read all give "".
            if (!int.TryParse(terminalNo, out int No)) return "";
            return Oku("SELECT HATALAR FROM terminalayarlari WHERE TERMINALNO = @no", K => K.GetString("HATALAR", ""), "@no", No)?.FirstOrDefault() ?? "";
        }

        public void Dispose()
        {
            // This object holds no open connection; ClearPool with a new connection built from the
            // same string clears the idle connections pooled for this database.
            MySqlConnection.ClearPool(new MySqlConnection(BaglantiMetni));
        }
    }
}
