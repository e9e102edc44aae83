/*
 * Parses camera settings from a JSON object: both flags default to false when their keys are
 * absent. Each camera is built from its subobject, or from four empty strings when its key is
 * missing, because TryGetValue then leaves the token null.
 */
using Newtonsoft.Json.Linq;
using System;

namespace RALROVO.Torteto {
  public class HareketKamerasiAyarlari {
    internal Boolean Aktif { get; set; }
    internal Boolean ResmiBulaniklastir { get; set; }
    /// <summary>
    /// A camera counts as active only when the master flag is set and both IP and port are
    /// non-empty; user name and password are not checked.
    /// </summary>
    internal Boolean GirisKamerasiAktif { get => Aktif && GirisKamerasi != null && GirisKamerasi.IP.Length > 0 && GirisKamerasi.Port.Length > 0; }
    internal Boolean CikisKamerasiAktif { get => Aktif && CikisKamerasi != null && CikisKamerasi.IP.Length > 0 && CikisKamerasi.Port.Length > 0; }
    internal HareketKamerasi GirisKamerasi { get; set; }
    internal HareketKamerasi CikisKamerasi { get; set; }
    public static HareketKamerasiAyarlari FromJSON(JObject json) {
      json.TryGetValue("giris_kamerasi", out var GirisKamerasi);
      json.TryGetValue("cikis_kamerasi", out var CikisKamerasi);
      return new HareketKamerasiAyarlari() {
        Aktif = json.GetValue("hareket_kamerasi_kullan") != null ? json.GetValue("hareket_kamerasi_kullan").Value<bool>() : false,
        ResmiBulaniklastir = json.GetValue("resmi_bulaniklastir") != null ? json.GetValue("resmi_bulaniklastir").Value<bool>() : false,
        GirisKamerasi = HareketKamerasi.FromJson(GirisKamerasi),
        CikisKamerasi = HareketKamerasi.FromJson(CikisKamerasi)
      };
    }
  }
}
