/*
 * Single entry point that turns a command-line verb into one Komut object, runs it and shuts down.
 * It first builds the app, computer, server and database services. A shared log is wired into them
 * only when the database reports logs on for this terminal. It stops early if Terminal.ini is
 * absent or no verb is given, and a few known executable names can supply the verb themselves.
 * After the main command, any extra commands run in parallel, some commands trigger a
 * computer-command request to the server, and the database is disposed last.
 */
using Torteto;
using Torteto.Model;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace ralrovo {
  internal class Program {
    private static ILog Log { get; set; }
    private static void Main(string[] args) {

      var Uygulama = new Uygulama(Ayarlar.TerminalIniYolu);
      var EkKomutlar = new List<RALROVO.Komut.IKomut>();

      var Bilgisayar = new BilgisayarServisi(Ayarlar.AlpemixDosyasi);
      var Sunucu = new SunucuServisi(Ayarlar.SQLPHPURL, new KriptoServisi(Ayarlar.SifrelemeAnahtari));
      // The host comes from a UNC-style folder: for \\SRV\Data the text between index 2 and the
      // next backslash gives "SRV", and without a double backslash "localhost" is used.
      var Veritabani = new VeritabaniServisi(Uygulama.VeritabaniKlasoru.Contains(@"\\") ? Uygulama.VeritabaniKlasoru.Substring(2, Uygulama.VeritabaniKlasoru.IndexOf(@"\", 2) - 2) : "localhost", Ayarlar.VeritabaniAdi, Ayarlar.VeritabaniKullaniciAdi, Ayarlar.VeritabaniSifre, Uygulama.VeritabaniKlasoru);

      // Log stays null unless logs are on for this terminal, so every Log?.LogTut call below is
      // then a no-op; otherwise the same Log object is shared by all four services.
      if (Veritabani.LoglarAcik(Uygulama.TerminalNo)) {
        Log = new LogRALROVO(Ayarlar.LogKlasorYolu);
        Veritabani.Log = Log;
        Bilgisayar.Log = Log;
        Uygulama.Log = Log;
        Sunucu.Log = Log;
      }
      Veritabani.Sifreleme = new KriptoServisi(Ayarlar.SifrelemeAnahtari);


      if (!Uygulama.TerminalIniVar) {
        Log?.LogTut("Terminal.ini yok. Kapanıyor..");
        return;
      }

      RALROVO.Komut.IKomut Komut = null;

      /* Uygulama adını değiştirerek başlatmak */

      if (Path.GetFileName(Process.GetCurrentProcess().MainModule.FileName) == "hareket-resmi-kontrol.exe") {
        args = (args.Length > 0) ? new string[] {
          "hareket-resmi-kontrolu",
          args[0]
        } : new string[] { "hareket-resmi-kontrolu" };
      }

      if (Path.GetFileName(Process.GetCurrentProcess().MainModule.FileName) == "status.exe") {
        args = args.Length != 0 ? new string[] { "status", args[0] } : new string[] { "status" };
      }

      // Here every original argument is kept and shifted one place right behind the verb, e.g.
      // fotograf-indir.exe 5 becomes fotograf-indir 5.
      if (Path.GetFileName(Process.GetCurrentProcess().MainModule.FileName) == "fotograf-indir.exe") {
        var Yeni = new String[args.Length];
        Array.Copy(args, 0, Yeni, 0, args.Length);
        args = new string[Yeni.Length + 1];
        args[0] = "fotograf-indir";
        Array.Copy(Yeni, 0, args, 1, Yeni.Length);
      }
      if (Path.GetFileName(Process.GetCurrentProcess().MainModule.FileName) == "servis-programi-guncelle.exe") {
        var Yeni = new String[args.Length];
        Array.Copy(args, 0, Yeni, 0, args.Length);
        args = new string[Yeni.Length + 1];
        args[0] = "servis-programi-guncelle";
        Array.Copy(Yeni, 0, args, 1, Yeni.Length);
      }

      // Reached when no arguments were given and the executable name added no verb.
      if (args.Length == 0) {
        Veritabani.Dispose();
        Log?.LogTut("at line: Komut verilmedi. Kapanıyor..");
        return;
      }

      Log?.LogTut("Komut : " + String.Join(" ", args));


      // Each case builds at most one Komut from args, and an unknown verb leaves Komut null so the
      // program exits below; cases that index args directly need those arguments to be present.
      switch (args[0]) {
      case "api-kontrol":
        //API AKTIFLIGI icin terminali kullanarak sunucu ile baglanti kontrolu yap ve sonucu ayarlara kaydet
        Komut = new RALROVO.Komut.APIKontrol(Veritabani, Sunucu, Convert.ToInt32(Uygulama.TerminalNo));
        break;
      case "hareket-resmi-cek":
        // Expects args[1] as the id, args[2] as a time in yyyy-MM-dd_HH-mm-ss format, and args[3],
        // where "1" gives Giris and any other value gives Cikis.
        Komut = new RALROVO.Komut.HareketResmiCek(
          args[1], //PDKSHareketId
          DateTime.ParseExact(args[2], "yyyy-MM-dd_HH-mm-ss", null), //HareketZamani
          args[3] == "1" ? GirisCikisTuru.Giris : GirisCikisTuru.Cikis, //HareketTuru 
          Path.Combine(Uygulama.VeritabaniKlasoru, "HareketResimleri"), //DestinationFolder
          Veritabani.TerminalAyarlariniGetir(Convert.ToInt32(Uygulama.TerminalNo))
        );
        break;
      case "hareket-resmi-kontrolu":
        Komut = new RALROVO.Komut.HareketResmiIstegiKontrolEt(Sunucu, Uygulama.TerminalKurumKodu, Uygulama.VeritabaniKlasoru, Uygulama.TerminalTuru);

        break;
      case "mesajgonder":
        // Kinds not listed keep BILINMIYOR; both giris and ozelizinlegiris map to GIRIS.
        RALROVO.Komut.MESAJTURU MesajTuru = RALROVO.Komut.MESAJTURU.BILINMIYOR;
        switch (args[1]) {
        case "giris":
        case "ozelizinlegiris":
          MesajTuru = RALROVO.Komut.MESAJTURU.GIRIS;
          break;
        case "cikis":
          MesajTuru = RALROVO.Komut.MESAJTURU.CIKIS;
          break;
        case "ozelizinlecikis":
          MesajTuru = RALROVO.Komut.MESAJTURU.IZINLICIKIS;
          break;
        case "yoklama":
          MesajTuru = RALROVO.Komut.MESAJTURU.YOKLAMA;
          break;
        default:
          break;
        }

        // For entry/exit kinds args[2] is the phone; for other kinds such as roll call args[2] is
        // the extra text and the phone is the optional args[3], unless args[3] is the trailing delay.
        var Telefon = args[1].InArray(new[] { "giris", "cikis", "ozelizinlegiris", "ozelizinlecikis" }) ? args[2] : args.Take(TimeSpan.TryParseExact(args.Last(), @"hh\:mm\:ss", System.Globalization.CultureInfo.InvariantCulture, out _) ? args.Length - 1 : args.Length).ElementAtOrDefault(3);
        // The four entry/exit kinds pass no extra text. FatihHatti is set when the terminal's
        // stored WebSoketKullan is false, which is the value the api-kontrol command writes.
        Komut = new RALROVO.Komut.SMSGonder(MesajTuru, args[1].InArray(new[] { "giris", "cikis", "ozelizinlegiris", "ozelizinlecikis" }) ? null : args[2], Telefon) {
          Veritabani = Veritabani,
          Kripto = new KriptoServisi(Ayarlar.SifrelemeAnahtari),
          FatihHatti = !Veritabani.TerminalAyarlariniGetir(Convert.ToInt32(Uygulama.TerminalNo)).WebSoketKullan
        };
        TimeSpan? Gecikme = null;
        // A trailing hh:mm:ss argument becomes the notification delay, e.g. 00:05:00 gives five
        // minutes; the SMS command itself gets no delay.
        if (TimeSpan.TryParseExact(args.Last(), @"hh\:mm\:ss", System.Globalization.CultureInfo.InvariantCulture, out var GecikmeSuresi)) {
          Gecikme = GecikmeSuresi;
        }
        // The notification does not replace the SMS command: it is queued in EkKomutlar to run
        // after it, and it is handed Log even when Log is null.
        RALROVO.Komut.IKomut Bildirim = new RALROVO.Komut.BildirimGonder(
            MesajTuru,
            args[1].InArray(new[] { "giris", "cikis", "ozelizinlegiris", "ozelizinlecikis" }) ? null : args[2],
            Telefon,
            Gecikme
            ) {
            Sunucu = Sunucu,
            Veritabani = Veritabani,
            Uygulama = Uygulama
          };
        Bildirim.LogServisi(Log);
        EkKomutlar.Add(Bildirim);
        break;
      case "temizlikci":
        Komut = new RALROVO.Komut.Temizlikci();
        break;
      case "monitor":
        // Only an exact "on" in args[1] passes true; a missing or different argument passes false.
        Komut = new RALROVO.Komut.MonitorAcKapat(args.Length > 1 && args[1] == "on");
        break;
      case "restart":
        Komut = new RALROVO.Komut.YenidenBaslat();
        break;
      case "servis-programi-guncelle":
        // A missing program name falls back to "".
        Komut = new RALROVO.Komut.ServisProgramiGuncelle(args.ElementAtOrDefault(1) ?? "", Sunucu, Bilgisayar);
        break;
      case "kartokuyucu":
        // args[2] names the reader model case-insensitively. Vigent also reads args[4],
        // AKSPROXIMITY always gets 250, and any other model gets 250 for PROXIMITY and 70
        // otherwise.
        switch (args[2].ToUpper()) {
        case "VIGENT":
          Komut = new RALROVO.Komut.VigentKartOkuyucu(args[1], args[3], args[4]);
          break;
        case "AKSPROXIMITY":
          Komut = new RALROVO.Komut.AksKartOkuyucu(args[1], args[3], 250);
          break;
        default:
          Komut = new RALROVO.Komut.TortetoKartOkuyucu(args[1], args[3], args[2].ToUpper() == "PROXIMITY" ? 250 : 70);
          break;
        }
        // Card readers get their own LogKC only when general logging is on.
        if (Komut is RALROVO.Komut.KartOkuyucu) {
          if (Log != null) {
            (Komut as RALROVO.Komut.KartOkuyucu).LogKC = new LogKC(Ayarlar.LogKlasorYolu);

          }
        }
        break;
      case "fotograf-indir":

        // Both branches set the same properties; they differ only in whether args[1] is passed.
        Komut = args.Length > 1 ? new RALROVO.Komut.FotografIndir(args[1]) {
          Veritabani = Veritabani,
          Uygulama = Uygulama,
          OgrenciResmiSunucuYolu = Ayarlar.OgrenciResmiURL,
          OgrenciResmiKlasoru = Path.Combine(Uygulama.VeritabaniKlasoru, "Fotograflar")
        } : new RALROVO.Komut.FotografIndir() {
          Veritabani = Veritabani,
          Uygulama = Uygulama,
          OgrenciResmiSunucuYolu = Ayarlar.OgrenciResmiURL,
          OgrenciResmiKlasoru = Path.Combine(Uygulama.VeritabaniKlasoru, "Fotograflar")
        };
        break;
      case "statusonline":
        // TerminalKurumKodu may hold several codes separated by commas, e.g. "A,B" gives the list
        // A and B.
        Komut = new RALROVO.Komut.SonAktiflikGonder(Sunucu, Bilgisayar, Uygulama.TerminalKurumKodu.Split(',').ToList(), Uygulama.TerminalTuru);
        break;
      case "status":
        // The flag is true only for an exact acilis in args[1]; TPLog is created even when logging
        // is off.
        Komut = new RALROVO.Komut.DurumGonder(Uygulama.TerminalKurumKodu, Uygulama.TerminalNo, Uygulama.TerminalTuru, args.Length > 1 && args[1] == "acilis", Bilgisayar, Veritabani, Sunucu, Uygulama) {
          TPLog = new LogTP(Ayarlar.LogKlasorYolu)
        };
        break;
      case "insertsql":
        // Underscores stand for spaces so a statement fits in one argument, e.g. SELECT_1 becomes
        // SELECT 1; with no argument, null is passed.
        Komut = new RALROVO.Komut.SQLCalistir(Veritabani, args.Length > 1 ? args[1].Replace("_", " ").Trim() : null);
        break;
      case "hatalikayitduzelt":
        Komut = new RALROVO.Komut.HataliKayitDuzelt(Veritabani);
        break;
      case "webdenal":
        // TerminalTuru falls back to KT. The first flag needs args[2] to be internet2local, and
        // the second holds when args[3] is missing or empty, e.g. webdenal X internet2local gives
        // true and true.
        Komut = new RALROVO.Komut.WebdenAl(args[1], Uygulama.TerminalTuru ?? "KT", args.Length >= 3 && args[2] == "internet2local", args.Length <= 3 || args[3] == "", Veritabani, Sunucu, Bilgisayar, Uygulama);
        break;
      case "webegonder":
        Komut = new RALROVO.Komut.WebeGonder(args[1], Uygulama.TerminalTuru ?? "KT", Veritabani, Sunucu);
        break;
      default:
        break;
      }

      if (Komut == null) {
        Log?.LogTut("Komut bulunamadı at line: " + String.Join(" ", args) + " Kapanıyor...");
        return;
      }

      // Only these four command types get the Windows operating-system service.
      if (Komut is RALROVO.Komut.MonitorAcKapat || Komut is RALROVO.Komut.YenidenBaslat || Komut is RALROVO.Komut.KartOkuyucu || Komut is RALROVO.Komut.WebdenAl) Komut.IsletimSistemiServisi(new Windows());


      if (Log != null) Komut.LogServisi(Log);

      // The main command finishes before any extra command starts.
      Komut.Calistir();

      if (EkKomutlar.Count > 0) {
        // Parallel.ForEach returns only after every extra command has finished, so the later steps
        // and Dispose run after them; only mesajgonder adds an extra command.
        System.Threading.Tasks.Parallel.ForEach(EkKomutlar, EkKomut => {
          Log?.LogTut("Ek komut çalıştırılıyor: " + EkKomut.GetType().Name);
          EkKomut.Calistir();
        }
           );
      }

      // After these three server-facing commands, the server is asked for a computer command keyed
      // by the disk serial number and MAC address.
      if (Komut is RALROVO.Komut.SonAktiflikGonder || Komut is RALROVO.Komut.WebdenAl || Komut is RALROVO.Komut.WebeGonder) Sunucu.BilgisayarKomutuGetir(Bilgisayar.HDDSeriNo(), Bilgisayar.MACAdresi());
      // Dispose comes last because the commands and extra commands above still use the database.
      Veritabani.Dispose();
      Log?.LogTut("Kapanıyor..");
    }
  }
}
