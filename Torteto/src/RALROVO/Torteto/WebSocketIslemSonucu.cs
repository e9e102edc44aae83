/*
 * Parses a raw websocket reply at construction into Islem, Basarili, Data and HataMesaji. The
 * steps run in a fixed order and the first failure stops the rest. That failure leaves Basarili
 * false and HataMesaji starting with JSON Hatası, so any malformed reply reads as unsuccessful.
 */
using Newtonsoft.Json.Linq;
using System;

namespace RALROVO.Torteto {
  public class WebSocketIslemSonucu {

#pragma warning disable CS8603 // Olası null başvuru döndürülüyor.
    public string HamMesaj { get; internal set; }
    public string Islem { get; internal set; }
    public Boolean Basarili { get; internal set; }
    public string HataMesaji { get; internal set; }
    public JObject Json { get; internal set; }
    /// <summary>
    /// Stays an empty array when parsing stops early.
    /// </summary>
    public JArray Data { get; internal set; } = new JArray();
#pragma warning restore CS8603 // Olası null başvuru döndürülüyor.

    public WebSocketIslemSonucu(string Mesaj) {
      HamMesaj = Mesaj;
      MesajiIsle();
    }

    private void MesajiIsle() {
      try {
        Json = JObject.Parse(HamMesaj);
      } catch (Exception ex) {
        this.HataMesaji = $"JSON Hatası: {ex.Message}";
        return;
      }

      if (!Json.TryGetValue("islem", out var IslemToken)) {
        Basarili = false;
        this.HataMesaji = $"JSON Hatası: İşlem okunamadı";
        return;
      }


      if (!Json.TryGetValue("basarili", out var BasariliToken)) {
        Basarili = false;
        this.HataMesaji = $"JSON Hatası: Durum okunamadı";
        return;
      }


      // data and hata are optional: absent data becomes an empty array, and absent hata sets
      // HataMesaji to null.
      Json.TryGetValue("data", out var DataToken);
      Json.TryGetValue("hata", out var HataToken);


      try {
        Islem = IslemToken.Value<String>();
      } catch (Exception ex) {
        Basarili = false;
        this.HataMesaji = $"JSON Hatası: {ex.Message}";
        return;
      }
      try {
        Basarili = BasariliToken.Value<Boolean>();
      } catch (Exception ex) {
        Basarili = false;
        this.HataMesaji = $"JSON Hatası: {ex.Message}";
        return;
      }
      try {
        // A data value that is not an array, e.g. an object, fails to parse and marks the result
        // unsuccessful even if basarili was true.
        Data = JArray.Parse(DataToken?.ToString() ?? "[]");
      } catch (Exception ex) {
        Basarili = false;
        this.HataMesaji = $"JSON Hatası: {ex.Message}";
        return;
      }
      try {
        HataMesaji = HataToken?.Value<String>();
      } catch (Exception ex) {
        Basarili = false;
        this.HataMesaji = $"JSON Hatası: {ex.Message}";
        return;
      }
    }
  }
}
