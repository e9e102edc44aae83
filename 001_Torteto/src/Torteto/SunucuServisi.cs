using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using Torteto.Model;

namespace Torteto
{
    // ISKELET: gövdeler yazılacak (issue 4).
    public class SunucuServisi
    {
        public ILog Log { get; set; }
        public bool SoketApiAktif { get; set; }

        public SunucuServisi(string url, KriptoServisi kripto) { throw new NotImplementedException(); }

        public bool WebSoketAPIAktif() { throw new NotImplementedException(); }
        public string KarekodGecisKontrol(string kurumID, string terminalNo, string terminalTuru) { throw new NotImplementedException(); }
        public bool BilgisayarKomutuGetir(string hddSeriNo, string macAdresi) { throw new NotImplementedException(); }

        public List<GirisCikis> HareketResmiIstekleri(List<string> kurumKodu, string terminalTuru) { throw new NotImplementedException(); }
        public Task<bool> HareketResmiYukle(List<string> kurumKodu, string terminalTuru, Dictionary<string, GirisCikis> resimler) { throw new NotImplementedException(); }
        public Task<bool> SonAktiflikBilgisiGonder(List<string> kurumKodu, string terminalTuru, string hddSeriNo, string macAdresi) { throw new NotImplementedException(); }

        public Dictionary<string, List<string>> KurumDegisiklikleri(string kurumKodu, string terminalTuru) { throw new NotImplementedException(); }
        public bool KurumDegisiklikleriSil(List<string> kurumID, string terminalTuru, List<string> degisiklikler) { throw new NotImplementedException(); }
        public bool KurumDegisiklikleriniTemizle(List<string> kurumID, string terminalTuru) { throw new NotImplementedException(); }

        public Kisi KisiGetir(List<string> kurumID, string kayitNo) { throw new NotImplementedException(); }
        public List<Kisi> Rehber(List<string> kurumID) { throw new NotImplementedException(); }
        public List<ParmakIzi> ParmakIzleriniGetir(string kayitNo) { throw new NotImplementedException(); }
        public List<ParmakIzi> ParmakIzleriListesi(List<string> kurumID) { throw new NotImplementedException(); }

        // Yerel tabloların kolon adlarıyla satırlar (VeritabaniServisi.*Yenile bunları yazar).
        public DataTable EskiKartListesi(List<string> kurumID) { throw new NotImplementedException(); }
        public DataTable YoklamaBilgileri(List<string> kurumID, List<YoklamaTuru> yoklamaTurleri) { throw new NotImplementedException(); }
        public DataTable SubeGirisCikisBilgileri(List<string> kurumID) { throw new NotImplementedException(); }
        public DataTable SinifBilgileri(List<string> kurumID) { throw new NotImplementedException(); }
        public DataTable IzinBilgileri(List<string> kurumID) { throw new NotImplementedException(); }
        public DataTable GrupBilgileri(List<string> kurumID) { throw new NotImplementedException(); }
        public DataTable GrupAyrintiBilgileri(List<string> kurumID) { throw new NotImplementedException(); }
        public DataTable GrupEslesmeBilgileri(List<string> kurumID) { throw new NotImplementedException(); }
        public DataTable YoklamaEslesmeBilgileri(List<string> kurumID) { throw new NotImplementedException(); }
        public DataTable KurumBilgileri(List<string> kurumID) { throw new NotImplementedException(); }
        public KeyValuePair<string, bool>[] SMSSalteri(List<string> kurumID, string terminalTuru) { throw new NotImplementedException(); }
        public string SonGirisCikisIDGetir(List<string> kurumID) { throw new NotImplementedException(); }
    }
}
