/*
 * Holds four camera connection strings on top of Tuple, so the values cannot change and two
 * instances with the same values compare equal. FromJson turns a null token into four empty
 * strings and any missing field into an empty one.
 */
using Newtonsoft.Json.Linq;
using System;

namespace RALROVO.Torteto {
  public class HareketKamerasi : Tuple<string, string, string, string> {
    public HareketKamerasi(string IP, string Port, string KullaniciAdi, string Sifre)
        : base(IP, Port, KullaniciAdi, Sifre) {
    }
    internal string IP { get => Item1; }
    internal string Port { get => Item2; }
    internal string KullaniciAdi { get => Item3; }
    internal string Sifre { get => Item4; }
    public static HareketKamerasi FromJson(JToken json = null) {
      return json == null ? new HareketKamerasi("", "", "", "") : new HareketKamerasi(json.Value<String>("ip") ?? "", json.Value<String>("port") ?? "", json.Value<String>("kullanici_adi") ?? "", json.Value<String>("sifre") ?? "");
    }
  }
}
