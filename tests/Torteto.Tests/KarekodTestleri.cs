/*
 * Creates karekod's Form1 in the test process in the dq, e and kq modes and with no arguments, and
 * finally starts karekod.exe on its own. The constructor points terminal.ini in the output folder
 * at terminal 57 and institution 5700 and resets that terminal's log and error settings. Dispose
 * puts the earlier ini back. Because ralrovo.exe has no karekod command, each hand-off shows up as
 * a "Komut bulunamadı" line in its daily log, and the tests count those lines.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using KareKod;
using MySqlConnector;
using Xunit;
using ZXing;

namespace Torteto.Tests
{
    // karekod.exe'nin kipleri Form1 üzerinden; terminal 57, kurum 5700 (vtkapi), başlatılan ralrovo.exe'nin günlüğü sınırdır.
    [Collection("Sistem")]
    public class KarekodTestleri : IDisposable
    {
        static readonly string Klasor = AppContext.BaseDirectory;
        static readonly string IniYolu = Path.Combine(Klasor, "terminal.ini");
        /// <summary>
        /// Field initializers run before the constructor body, so this captures the ini before the
        /// constructor overwrites it.
        /// </summary>
        readonly string EskiIni = File.Exists(IniYolu) ? File.ReadAllText(IniYolu) : null;
        readonly VeritabaniServisi Veritabani = new VeritabaniServisi("localhost", Ayarlar.VeritabaniAdi, Ayarlar.VeritabaniKullaniciAdi, Ayarlar.VeritabaniSifre, "");

        public KarekodTestleri()
        {
            File.WriteAllText(IniYolu, "\"/var/lib/kapi/vtkapi.fdb\"\n\"57\"\n\"5700\"\nKT\n");
            Calistir(Ayarlar.VeritabaniAdi, "INSERT IGNORE INTO kurum (KURUMID, OKULADI) VALUES ('5700', 'Karekod Deneme')");
            // The upsert empties HATALAR, so HatalariOku returns only the errors raised during the
            // current test.
            Calistir(Ayarlar.VeritabaniAdi, "INSERT INTO terminalayarlari (TERMINALNO, LOGLAR, HATALAR) VALUES (57, 1, '') ON DUPLICATE KEY UPDATE LOGLAR = 1, HATALAR = ''");
        }

        public void Dispose()
        {
            if (EskiIni == null) File.Delete(IniYolu); else File.WriteAllText(IniYolu, EskiIni);
            Veritabani.Dispose();
        }

        static void Calistir(string vt, string sql, params object[] degerler)
        {
            using (var Baglanti = new MySqlConnection($"Server=localhost;Database={vt};User ID={Ayarlar.VeritabaniKullaniciAdi};Password={Ayarlar.VeritabaniSifre}"))
            using (var Komut = new MySqlCommand(sql, Baglanti))
            {
                for (int i = 0; i < degerler.Length; i++) Komut.Parameters.AddWithValue("@p" + i, degerler[i]);
                Baglanti.Open();
                Komut.ExecuteNonQuery();
            }
        }

        // ralrovo.exe'nin (karekod komutu yok) günlüğünde "karekod <argümanlar>" satırlarının sayısı
        static int RalrovoyaVerilen(string argumanlar) => File.ReadAllLines(Path.Combine(Klasor, "LogRALROVO", DateTime.Now.ToString("yyyy.MM.dd") + " ralrovo.txt"), Encoding.GetEncoding("iso-8859-9"))
            .Count(s => s.Contains("Komut bulunamadı at line: karekod " + argumanlar + " Kapanıyor"));

        // Pencereyi kapı programı denetimi olmadan gösterir (kapı programı yokken kapanmasın).
        static void Goster(Form1 form)
        {
            ((System.Windows.Forms.Timer)typeof(Form1).GetField("timerKapiProgramKontrol", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form)).Enabled = false;
            form.Show();
        }

        // İletileri (zamanlayıcılar, kameradan gelen kareler) koşul doğrulanana ya da süre dolana dek işler.
        static void Isle(Func<bool> kosul, int sn)
        {
            // The condition is checked before each pass. Each pass pumps the pending messages and
            // then sleeps 100 ms. A timeout is not an error here, because the assertion that
            // follows decides the result, and Isle(() => false, n) simply pumps messages for n
            // seconds.
            for (var Son = DateTime.Now.AddSeconds(sn); !kosul() && DateTime.Now < Son; Thread.Sleep(100))
                Application.DoEvents();
        }

        [Fact]
        public void QRMetniGuidKurumTerminalTurVeZamanTasir()
        {
            using (var Form = new Form1(new[] { "dq" }))
            {
                // The QR shown on the form is decoded with ZXing and decrypted. Splitting on
                // spaces gives six parts: a 32-digit hex GUID, the institution id, terminal 57,
                // KT, the date and the time.
                var Okunan = new BarcodeReader().Decode((Bitmap)((PictureBox)Form.Controls["pictureBoxQR"]).Image);
                var Parcalar = Sifreleme.QRSifreCoz(Okunan.Text).Split(' ');

                Assert.Equal(6, Parcalar.Length);
                Assert.True(Guid.TryParseExact(Parcalar[0], "N", out _));
                Assert.Equal(new[] { Veritabani.KurumID(), "57", "KT" }, Parcalar.Skip(1).Take(3));
                Assert.InRange(DateTime.ParseExact(Parcalar[4] + " " + Parcalar[5], "dd.MM.yyyy HH:mm:ss", null), DateTime.Now.AddMinutes(-1), DateTime.Now);
            }
        }

        [Fact]
        public void dqBekleyenQRGecisiniRalrovoyaVerir()
        {
            // A new GUID makes the pass text unique, so log lines from earlier runs are not
            // counted.
            string Gecis = "57-" + Guid.NewGuid().ToString("N");
            using (var Form = new Form1(new[] { "dq" }))
            {
                Calistir("merkez", "INSERT INTO karekodgecisleri (KURUMID, TERMINALNO, TERMINALTURU, GECIS) VALUES (@p0, '57', 'KT', @p1)", Veritabani.KurumID(), Gecis);
                Goster(Form);
                Isle(() => RalrovoyaVerilen(Gecis) > 0, 20);
                Assert.Equal(1, RalrovoyaVerilen(Gecis));
            }
        }

        [Fact]
        public void eKameradakiQRKodunuBirKezRalrovoyaVerir()
        {
            string Metin = "KK57 " + Guid.NewGuid().ToString("N");
            string Kameralar = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(Path.Combine(Kameralar, "CAM57"));
            new BarcodeWriter { Format = BarcodeFormat.QR_CODE, Options = { Width = 320, Height = 240 } }.Write(Metin).Save(Path.Combine(Kameralar, "CAM57", "qr.png"));
            Environment.SetEnvironmentVariable("AFORGE_KAMERALAR", Kameralar);

            using (var Form = new Form1(new[] { "e", "CAM57" }))
            {
                Goster(Form);
                Isle(() => RalrovoyaVerilen(Metin + " CAM57") > 0, 20);
                // Pumping for 2 s more lets repeated frames of the same code arrive, and the count
                // must still be 1.
                Isle(() => false, 2);
                Assert.Equal(1, RalrovoyaVerilen(Metin + " CAM57"));
                var Ilk = ((PictureBox)Form.Controls["pictureBox1"]).Image;
                Assert.NotNull(Ilk);
                // Yeni kare gelince önceki bırakılır.
                Isle(() => ((PictureBox)Form.Controls["pictureBox1"]).Image != Ilk, 5);
                // A disposed Bitmap throws ArgumentException on Width, which shows the earlier
                // frame was released when the new one replaced it.
                Assert.Throws<ArgumentException>(() => Ilk.Width);
                Form.Close();
                Isle(() => false, 1);
            }
            // Clearing the variable sends later camera lookups back to the default kameralar
            // folder.
            Environment.SetEnvironmentVariable("AFORGE_KAMERALAR", null);
        }

        [Fact]
        public void kqKameraYoksaHataGosterirVeSaklar()
        {
            // No folder named YOK57 exists, so the camera list has no such device.
            using (var Form = new Form1(new[] { "kq", "YOK57" }))
            {
                Goster(Form);
                var Etiket = Form.Controls["labelKamera1Hata"];
                Assert.True(Etiket.Visible);
                Assert.Equal("Kamera bulunamadı!", Etiket.Text);
                Assert.False(Form.Controls["pictureBoxQR"].Visible);
                Assert.Equal("Kamera [YOK57] bağlı değil", Veritabani.HatalariOku("57"));
            }
        }

        [Fact]
        public void ParametresizBaslayincaParametreYokSaklanir()
        {
            // With no arguments, the constructor alone stores the error.
            using (var Form = new Form1(new string[0]))
                Assert.Equal("Parametre yok", Veritabani.HatalariOku("57"));
        }

        [Fact]
        public void KapiProgramiCalismiyorsaKapanir()
        {
            // As a separate process, karekod.exe keeps its door-program check timer, which Goster
            // switches off in the other tests. With no door program running, it must exit within
            // 30 s. Kill stops a hung process from outliving the test.
            var Bilgi = new System.Diagnostics.ProcessStartInfo("mono", "\"" + Path.Combine(Klasor, "karekod.exe") + "\" dq") { UseShellExecute = false, WorkingDirectory = Klasor };
            using (var Islem = System.Diagnostics.Process.Start(Bilgi))
            {
                bool Kapandi = Islem.WaitForExit(30000);
                if (!Kapandi) Islem.Kill();
                Assert.True(Kapandi);
            }
        }
    }
}
