using System;
using System.Collections.Generic;
using System.Data;
using RALROVO.Torteto;
using Torteto.Model;

namespace Torteto
{
    // ISKELET: gövdeler yazılacak (issue 3).
    public class VeritabaniServisi : IDisposable
    {
        public ILog Log { get; set; }
        public KriptoServisi Sifreleme { get; set; }

        public VeritabaniServisi(string sunucu, string veritabaniAdi, string kullaniciAdi, string sifre, string veritabaniKlasoru) { throw new NotImplementedException(); }

        public bool LoglarAcik(string terminalNo) { throw new NotImplementedException(); }
        public TerminalAyarlari TerminalAyarlariniGetir(int terminalNo) { throw new NotImplementedException(); }
        public bool TerminalAyarlariniKaydet(TerminalAyarlari ayarlar) { throw new NotImplementedException(); }
        public bool TablolardanHataliKayitlariSil() { throw new NotImplementedException(); }
        public bool SQLCalistir(string sql) { throw new NotImplementedException(); }

        public Kisi KisiBul(string kayitNo) { throw new NotImplementedException(); }
        public List<Kisi> KisiListesi(List<string> kayitNolar) { throw new NotImplementedException(); }
        public bool RehberKaydiVar(string kayitNo) { throw new NotImplementedException(); }
        public bool KisiEkle(Kisi kisi) { throw new NotImplementedException(); }
        public bool KisiEkle(List<Kisi> kisiler) { throw new NotImplementedException(); }
        public bool KisiGuncelle(Kisi kisi) { throw new NotImplementedException(); }
        public bool KisiSil(string kayitNo) { throw new NotImplementedException(); }
        public bool RehberiTemizle() { throw new NotImplementedException(); }
        public bool ParmakIzleriniGuncelle(List<ParmakIzi> parmakIzleri) { throw new NotImplementedException(); }

        public Yoklama YoklamaBul(string id) { throw new NotImplementedException(); }
        public Yoklama YoklamaAdiIleYoklamaBul(string yoklamaAdi) { throw new NotImplementedException(); }
        public List<string> YoklamadakiKisilerID(string yoklamaAdi) { throw new NotImplementedException(); }
        public List<string> IzinliKisiler() { throw new NotImplementedException(); }
        public List<string> YoklamaIcinIcerideOlanKisiler(Yoklama yoklama) { throw new NotImplementedException(); }
        public List<string> HareketiOlanKisiler(DateTime bitis, DateTime? baslangic, List<string> terminalNolar, string kurumID, List<string> kayitNolar, string hareket) { throw new NotImplementedException(); }
        public List<string> GunIcindeHareketiOlanKisiler(DateTime gun, List<string> kayitNolar, bool girisVeCikis) { throw new NotImplementedException(); }
        public bool SonGelmedigiYoklamaYaz(string yoklamaAdi, List<string> kayitNolar) { throw new NotImplementedException(); }
        public bool SonGelmedigiYoklamaSil(string kayitNo) { throw new NotImplementedException(); }

        public List<Kurum> KurumListesi() { throw new NotImplementedException(); }
        public Kurum KurumBul(string kurumID) { throw new NotImplementedException(); }
        public bool SMSSalteriniAc(string kurumID) { throw new NotImplementedException(); }
        public bool SMSSalteriniKapat(string kurumID) { throw new NotImplementedException(); }

        // Sunucudan gelen satırlarla yerel tabloyu değiştirir (DataTable kolonları yerel tablonun kolon adlarıdır).
        public bool KurumBilgileriniYenile(DataTable satirlar) { throw new NotImplementedException(); }
        public bool GruplariYenile(DataTable satirlar) { throw new NotImplementedException(); }
        public bool GrupAyrintilariYenile(DataTable satirlar) { throw new NotImplementedException(); }
        public bool GrupEslesmeleriniYenile(DataTable satirlar) { throw new NotImplementedException(); }
        public bool YoklamaEslesmeleriniYenile(DataTable satirlar) { throw new NotImplementedException(); }
        public bool IzinBilgileriniYenile(DataTable satirlar) { throw new NotImplementedException(); }
        public bool SinifBilgileriniYenile(DataTable satirlar) { throw new NotImplementedException(); }
        public bool SubeGirisCikisBilgileriYenile(DataTable satirlar) { throw new NotImplementedException(); }
        public bool YoklamaBilgileriYenile(DataTable satirlar) { throw new NotImplementedException(); }
        public bool EskiKartlariYenile(DataTable satirlar) { throw new NotImplementedException(); }
        public bool SubeGirisCikisIzinleriniYenile() { throw new NotImplementedException(); }
        public bool SubeGirisCikisIzinleriniYenile(string kayitNo) { throw new NotImplementedException(); }

        public bool GirisCikisEkle(GirisCikis hareket) { throw new NotImplementedException(); }
        public bool KapiLocalGuncelle() { throw new NotImplementedException(); }
        public bool VeritabaniniDuzenleOnar() { throw new NotImplementedException(); }

        // karekod.exe
        public string TerminalNo { get; set; } = "";
        public string KurumID() { throw new NotImplementedException(); }
        public bool HatalariGuncelle(string hata) { throw new NotImplementedException(); }

        public void Dispose() { }
    }
}
