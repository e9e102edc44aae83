/*
 * Builds terminal settings from one database row. The HAREKET_KAMERASI column holds camera JSON,
 * and when a KriptoServisi is given, the stored camera user names and passwords are decrypted in
 * place before the JSON becomes HareketKamerasiAyarlari.
 */
using Torteto;
using System.Data;
using Newtonsoft.Json.Linq;
using System;

namespace RALROVO.Torteto {
  public class TerminalAyarlari {
    public int TerminalNo { get; set; }
    public HareketKamerasiAyarlari HareketKamerasi { get; set; } = new HareketKamerasiAyarlari();
    public Boolean WebSoketKullan { get; set; }


    public static TerminalAyarlari VeritabanindanOlustur(IDataReader Data,global::Torteto.KriptoServisi Sifreleme=null) {
      // The "{}" fallback parses to an object with no keys, which yields Aktif false and two empty
      // cameras.
      var HareketKamerasi = JObject.Parse(Data.GetString("HAREKET_KAMERASI", "{}"));
      if (Sifreleme != null) {
        if (HareketKamerasi.ContainsKey("giris_kamerasi")) {
          HareketKamerasi["giris_kamerasi"]["kullanici_adi"] = Sifreleme.SifreCoz(HareketKamerasi["giris_kamerasi"]?["kullanici_adi"]?.Value<String>());
          HareketKamerasi["giris_kamerasi"]["sifre"] = Sifreleme.SifreCoz(HareketKamerasi["giris_kamerasi"]?["sifre"]?.Value<String>());
        }
        if (HareketKamerasi.ContainsKey("cikis_kamerasi")) {
          HareketKamerasi["cikis_kamerasi"]["kullanici_adi"] = Sifreleme.SifreCoz(HareketKamerasi["cikis_kamerasi"]?["kullanici_adi"]?.Value<String>());
          HareketKamerasi["cikis_kamerasi"]["sifre"] = Sifreleme.SifreCoz(HareketKamerasi["cikis_kamerasi"]?["sifre"]?.Value<String>());
        }
      }
      return new TerminalAyarlari() {
        TerminalNo = Data.GetInt32("TERMINALNO"),
        HareketKamerasi = HareketKamerasiAyarlari.FromJSON(HareketKamerasi),
        WebSoketKullan = Data.GetInt32("WEBSOKET_KULAN") == 1
      };
    }
  }
}
