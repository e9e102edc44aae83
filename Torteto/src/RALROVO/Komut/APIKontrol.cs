/*
 * Reads this terminal's settings, replaces WebSoketKullan with the server's WebSoketAPIAktif
 * answer and saves them back. The read-change-save order writes back the other fields as they were
 * read.
 */
using RALROVO.Torteto;

namespace RALROVO.Komut
{
    class APIKontrol : Komut {
    private global::Torteto.VeritabaniServisi Veritabani { get; }
    private global::Torteto.SunucuServisi Sunucu { get; }
    private int TerminalNo { get; }
    public APIKontrol(global::Torteto.VeritabaniServisi veritabani, global::Torteto.SunucuServisi sunucu,int terminalNo)
      {
        Veritabani = veritabani;
        Sunucu = sunucu;
        TerminalNo = terminalNo;
      }
      public override void Calistir() {
        //API AKTIFLIGI icin terminali kullanarak sunucu ile baglanti kontrolu yap ve sonucu ayarlara kaydet
        var Ayarlar = Veritabani.TerminalAyarlariniGetir(TerminalNo);
        Ayarlar.WebSoketKullan = Sunucu.WebSoketAPIAktif();
        Veritabani.TerminalAyarlariniKaydet(Ayarlar);
      }
    }
}
