/*
 * Holds three commands that derive from Komut, and each does its work in Calistir. SMSGonder works
 * out who should get an SMS, either one person's entry or exit or the people missing from a
 * roll-call, and picks the institution whose settings and template apply. It then builds one text
 * per guardian phone and sends them through an SMS service in batches that never repeat a number.
 * SonAktiflikGonder blocks until a server call reporting last activity finishes. SQLCalistir runs
 * one SQL statement, with up to three attempts.
 */
using Torteto;
using Torteto.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace RALROVO.Komut
{
    /// <summary>
    /// Calistir reads Veritabani and stops with only a log line if it is unset, so set it before
    /// running. Kripto, FatihHatti and Log are passed on to the SMS service when it is created.
    /// </summary>
    public class SMSGonder : Komut
    {
        /// <summary>
        /// Calistir rewrites this value: to GECIKENLER when a person comes with a roll-call, and
        /// otherwise to GELMEYENLER or GELMEYENLER_SAATLIYOKLAMA whenever a roll-call is present.
        /// Running Calistir again on the same instance starts from the rewritten type.
        /// </summary>
        private MESAJTURU MesajTuru { get; set; }

        private string YoklamaId { get; }

        private string KisiId { get; }

        /// <summary>
        /// Set from the text before the first '@' in the person's Sinifi, then overwritten by the
        /// roll-call's YoklamaAdi prefix, so the roll-call wins when both have one.
        /// </summary>
        private string KurumID { get; set; }

        private Yoklama Yoklama { get; set; }

        private Kisi Kisi { get; set; }

        private Kurum Kurum { get; set; }

        public VeritabaniServisi Veritabani { get; set; }

        private ISMSServisi SMSServisi { get; set; }

        public KriptoServisi Kripto { get; set; }

        public bool FatihHatti { get; set; }

        /// <summary>
        /// A person id means a single-person message and a roll-call id means a roll-call message;
        /// either may be null.
        /// </summary>
        public SMSGonder(MESAJTURU mesajTuru, string yoklamaId = null, string kisiId = null)
        {
            MesajTuru = mesajTuru;
            YoklamaId = yoklamaId;
            KisiId = kisiId;
        }

        public override void Calistir()
        {
            if (Veritabani == null)
            {
                LogTut("VeritabanıServisi tanımlanmamış");
                return;
            }

            // A given id with no matching record ends the command here, before any institution or
            // SMS check.
            if (KisiId != null)
            {
                Kisi = Veritabani.KisiBul(KisiId);

                if (Kisi == null)
                {
                    LogTut("Kişi kaydı bulunamadı: " + KisiId);
                    return;
                }
            }

            if (YoklamaId != null)
            {
                Yoklama = Veritabani.YoklamaBul(YoklamaId);

                if (Yoklama == null)
                {
                    LogTut("Yoklama kaydı bulunamadı: " + YoklamaId);
                    return;
                }
            }

            String Mesaj = null;
            List<Kisi> GonderilecekKisiler = new List<Kisi>();
            List<string> YoklamadakiKisiler = new List<string>();
            List<string> IzinliKisiler = new List<string>();
            List<string> IceridekiKisiler = new List<string>();
            List<string> GunIcindeHareketiOlanlar = new List<string>();
            List<string> SonHareketiGirisOlanYatililar = new List<string>();

            if (Kisi != null)
            {
                // The Contains check keeps a Sinifi without '@' from being used whole as an
                // institution id; "K7@10A" gives "K7".
                if (Kisi.Sinifi.Contains('@'))
                {
                    KurumID = Kisi.Sinifi.Split('@').First();
                }

                if (MesajTuru == MESAJTURU.CIKIS)
                {
                    // On an exit, a roll-call this person missed earlier today is loaded, so the
                    // exit is treated as late arrival for that roll-call.
                    if (Kisi.SonKatilmadigiYoklamaVar && Kisi.SonKatilmadigiYoklamaGunu != null && Kisi.SonKatilmadigiYoklamaGunu.Value.Date == DateTime.Now.Date)
                        {
                        Yoklama = Veritabani.YoklamaAdiIleYoklamaBul(Kisi.SonKatilmadigiYoklamaAdi);

                        if (Yoklama == null)
                        {
                            LogTut("Yoklama kaydı bulunamadı: " + Kisi.SonKatilmadigiYoklamaAdi);
                            return;
                        }
                    }
                }

                // With a roll-call present, the person's entry or exit type becomes GECIKENLER,
                // which no case of the person switch below handles, so the template comes from the
                // roll-call instead.
                if (Yoklama != null)
                {
                    MesajTuru = MESAJTURU.GECIKENLER;
                    
                }

                // Runs for every resolved person before the institution and switch checks, so the
                // missed roll-call mark is cleared even when no SMS ends up being sent.
                Veritabani.SonGelmedigiYoklamaSil(Kisi.KayitNo);


            }

            if (Yoklama != null && Yoklama.YoklamaAdi.Contains('@'))
            {
                KurumID = Yoklama.YoklamaAdi.Split('@').First();
            }

            // With no prefix found, the first institution in the list is used; First throws if
            // that list is empty.
            Kurum = KurumID == null ? Veritabani.KurumListesi().First() : Veritabani.KurumBul(KurumID);

            if (Kurum == null)
            {
                LogTut("Kurum bulunamadı: " + KurumID);
                return;
            }

            // Each of these gates logs its reason and ends the command, so nothing after them runs
            // for a closed switch, a blank originator, an institution that doesn't use SMS, or
            // firm "global".
            if (!Kurum.SMSBilgileri.SalterAcik)
            {
                LogTut("SMS Şalteri kapalı");
                return;
            }

            if (Kurum.SMSBilgileri.Orjinator.NullIfWhiteSpace() == null)
            {
                LogTut("SMS Orjinatör bilgisi boş");
                return;
            }

            if (Kurum.SMSBilgileri.SMSKullanmayacak)
            {
                LogTut("Kurum SMS Kullanmıyor");
                return;
            }

            if (Kurum.SMSBilgileri.Firma == "global")
            {
                LogTut("Kurum Global SMS Kullanıyor. Bu Operatör servis dışı.");
                return;
            }

            if (Kisi != null)
            {
                GonderilecekKisiler.Add(Kisi);

                switch (MesajTuru)
                {
                    case MESAJTURU.GIRIS:
                    case MESAJTURU.IZINLIGIRIS:

                        // The person's own flag overrides the institution setting. Otherwise
                        // students are checked against HerGirisSMSGonder and staff against
                        // PersonelHerGirisSMSGonder. Example: a student with HerGiristeSMS false
                        // at an institution with HerGirisSMSGonder false gets nothing. A person
                        // who is neither student nor staff passes and gets the staff template.
                        if (!Kisi.HerGiristeSMS)
                        {
                            if (Kisi.Ogrenci && !Kurum.HerGirisSMSGonder ||
                                Kisi.Personel && !Kurum.PersonelHerGirisSMSGonder)
                            {
                                LogTut("Her girişte sms kapalı [Kurum: " + (Kisi.Ogrenci ? Kurum.HerGirisSMSGonder ? "Açık" : "Kapalı" : Kurum.PersonelHerGirisSMSGonder ? "Açık" : "Kapalı") + " Kişi: " + (Kisi.HerGiristeSMS ? "Açık" : "Kapalı") + "]");
                                return;
                            }

                        }

                        Mesaj = Kisi.Ogrenci ? Kurum.HerGirisSMSIcerigi : Kurum.PersonelHerGirisSMSIcerigi;
                        break;

                    case MESAJTURU.CIKIS:

                        if (!Kisi.HerCikistaSMS)
                        {
                            if (Kisi.Ogrenci && !Kurum.HerCikisSMSGonder ||
                                Kisi.Personel && !Kurum.PersonelHerCikisSMSGonder)
                            {
                                LogTut("Her girişte sms kapalı [Kurum: " + (Kisi.Ogrenci ? Kurum.HerCikisSMSGonder ? "Açık" : "Kapalı" : Kurum.PersonelHerCikisSMSGonder ? "Açık" : "Kapalı") + " Kişi: " + (Kisi.HerCikistaSMS ? "Açık" : "Kapalı") + "]");
                                return;
                            }

                        }

                        Mesaj = Kisi.Ogrenci ? Kurum.HerCikisSMSIcerigi : Kurum.PersonelHerCikisSMSIcerigi;
                        break;

                    // Leave exits check only the institution flag, not any per-person flag. Staff
                    // get the ordinary staff exit template.
                    case MESAJTURU.IZINLICIKIS:

                        if (!Kurum.IzinliCikisSMSGonder)
                        {
                            LogTut("İzinli çıkışta sms kapalı");
                            return;
                        }

                        Mesaj = Kisi.Ogrenci ? Kurum.IzinliCikisSMSIcerigi ?? "" : Kurum.PersonelHerCikisSMSIcerigi ?? "";
                        break;
                }
            }

            if (Yoklama != null)
            {
                // Roll-call recipients replace the single person added above.
                GonderilecekKisiler.Clear();
                // Read before MesajTuru is rewritten below, because it decides which query fills
                // IceridekiKisiler.
                bool YoklamaKomutu = MesajTuru == MESAJTURU.YOKLAMA;

                if (MesajTuru != MESAJTURU.GECIKENLER)
                {
                    MesajTuru = Yoklama.BaslangicSaatiVar ? MESAJTURU.GELMEYENLER_SAATLIYOKLAMA : MESAJTURU.GELMEYENLER;
                }

                switch (MesajTuru)
                {
                    case MESAJTURU.GECIKENLER:
                        // A roll-call whose send flag is off yields "", so the count is still
                        // logged later before the empty-template check stops the send.
                        Mesaj = Yoklama.GecikenSMSGonder ? Yoklama.MesajGeciken : "";
                        break;

                    case MESAJTURU.GELMEYENLER:
                    case MESAJTURU.GELMEYENLER_SAATLIYOKLAMA:
                        Mesaj = Yoklama.GelmeyenSMSGonder ? Yoklama.MesajGelmeyen : "";
                        break;
                }

                YoklamadakiKisiler = Veritabani.YoklamadakiKisilerID(Yoklama.YoklamaAdi);
                IzinliKisiler = Veritabani.IzinliKisiler();

                if (MesajTuru == MESAJTURU.GECIKENLER)
                {
                    // Late messages go only to the resolved person, and only if that person is on
                    // the roll-call and not on leave.
                    GonderilecekKisiler = Veritabani.KisiListesi(YoklamadakiKisiler.Where(x => x == Kisi.KayitNo).Except(IzinliKisiler).ToList());
                }
                else
                {
                    DateTime? BaslangicSaati = null;

                    if (Yoklama.BaslangicSaatiVar)
                    {
                        // Example: a start time of 08:30 gives today at 08:30; with no start time
                        // the lower bound stays null.
                        BaslangicSaati = DateTime.Today.Add(Yoklama.BaslangicSaati.Value);
                    }

                    if (YoklamaKomutu)
                    {
                        IceridekiKisiler = Veritabani.YoklamaIcinIcerideOlanKisiler(Yoklama);
                    }
                    else
                    {
                        // Passes today plus BitisSaati, the optional start time and the direction
                        // "Giriş" to find who counts as inside.
                        IceridekiKisiler = Veritabani.HareketiOlanKisiler(DateTime.Today.Add(Yoklama.BitisSaati), BaslangicSaati, null, null, null, "Giriş");
                    }

                    // Keeps only people who are on this roll-call, so the "inside" count in the
                    // log refers to roll-call members.
                    IceridekiKisiler = IceridekiKisiler.Intersect(YoklamadakiKisiler).ToList();
                    // Recipients are roll-call members minus those on leave minus those inside.
                    // Example: 30 members, 2 on leave and 25 inside, with no overlap, give 3
                    // recipients.
                    GonderilecekKisiler = Veritabani.KisiListesi((YoklamadakiKisiler.Except(IzinliKisiler)).Except(IceridekiKisiler).ToList());
                    

                    // With this flag, only absentees who had some movement today are kept, so
                    // people absent all day get no message.
                    if (Yoklama.OGunGelmeyeneSMSGitmesin)
                    {
                        GunIcindeHareketiOlanlar = Veritabani.GunIcindeHareketiOlanKisiler(DateTime.Today, null, true);
                        GonderilecekKisiler = GonderilecekKisiler.Where(k => GunIcindeHareketiOlanlar.Contains(k.KayitNo)).ToList();
                    }

                    // Only for roll-calls without a start time: boarding recipients that the
                    // two-year query returns for direction "Giriş" are dropped from the list.
                    if (!Yoklama.BaslangicSaatiVar)
                    {
                        List<string> YatiliKayitlar = GonderilecekKisiler.Where(k => k.Yatili).Select(k => k.KayitNo).ToList();

                        if (YatiliKayitlar.Count > 0)
                        {
                            SonHareketiGirisOlanYatililar = Veritabani.HareketiOlanKisiler(
                                                                            DateTime.Today.Add(Yoklama.BitisSaati),
                                                                            DateTime.Now.Subtract(TimeSpan.FromDays(365 * 2)), /* IKI YIL ICINDE HAREKET EVET */
                                                                            null,
                                                                            null,
                                                                            YatiliKayitlar,
                                                                            "Giriş"
                                                                         );

                            GonderilecekKisiler = GonderilecekKisiler.Where(k => SonHareketiGirisOlanYatililar.Contains(k.KayitNo) == false).ToList();
                        }
                    }

                    // Only the plain GELMEYENLER type stores the recipients under the roll-call
                    // name; the timed variant stores nothing.
                    if (MesajTuru == MESAJTURU.GELMEYENLER)
                    {
                        Veritabani.SonGelmedigiYoklamaYaz(Yoklama.YoklamaAdi, GonderilecekKisiler.Select(k => k.KayitNo).ToList());
                    }
                }
            }

            // The null-conditional keeps a null template null, and the emptiness check before
            // sending relies on this result.
            Mesaj = Mesaj?.NullIfWhiteSpace();

            String SMSLog = "";

            // The summary is built before the limit check, so a blocked send still logs these
            // counts.
            switch (MesajTuru)
            {
                case MESAJTURU.GECIKENLER:
                    SMSLog = String.Format("[Mesaj: {0} Yoklama: {1}] {2} kişiye sms gidecek",
                                                            MesajTuru.GetDescription(),
                                                            Yoklama?.YoklamaAdi, GonderilecekKisiler.Count);

                    break;

                case MESAJTURU.GELMEYENLER:
                case MESAJTURU.GELMEYENLER_SAATLIYOKLAMA:
                    SMSLog = "[Yoklama: "+Yoklama?.YoklamaAdi+" Mesaj: " + MesajTuru.GetDescription() + "] " +
                                string.Format(" Yoklamada {0} kişi var, ", YoklamadakiKisiler.Count) +
                                string.Format(" İçeride {0} kişi var, ", IceridekiKisiler.Count) +
                                ((Yoklama != null && !Yoklama.BaslangicSaatiVar)? string.Format(" Son hareketi giriş olan {0} yatılı öğrenci var, ", SonHareketiGirisOlanYatililar.Count) : " Yatılıların son hareketine bakılmadı, ") +
                                string.Format(" İzinli {0} kişi var, ", IzinliKisiler.Count) +
                                (((Yoklama != null && Yoklama.OGunGelmeyeneSMSGitmesin) ? string.Format(" Gün İçinde Hareketi Olmayan {0} kişi var, ", YoklamadakiKisiler.Except(GunIcindeHareketiOlanlar).ToList().Count) : " Gün içinde hareketi olan kontrolü yapılmadı, ")) +
                                string.Format(" {0} kişiye sms gidecek", GonderilecekKisiler.Count);

                    break;

                default:
                    SMSLog = string.Format("[Mesaj: {0}] {1} kişiye sms gidecek", MesajTuru.GetDescription(), GonderilecekKisiler.Count);
                    break;
            }


            if (MesajTuru == MESAJTURU.GELMEYENLER)
            {
                if (Yoklama?.SMSEngeli > 0)
                {
                    // The block applies only to GELMEYENLER. Example: 40 members and SMSEngeli 50
                    // give a threshold of 20, so 20 or more recipients stop the whole send and 19
                    // go through.
                    if (GonderilecekKisiler.Count >= YoklamadakiKisiler.Count * ((float?)Yoklama?.SMSEngeli / 100))
                    {
                        SMSLog += String.Format(", engellendi. SMS Engeli: {0}", Yoklama?.SMSEngeli);

                        LogTut(SMSLog);

                        return;
                    }
                }

            }

            LogTut(SMSLog);

            if (Mesaj == null)
            {
                LogTut("Mesaj metni boş [Mesaj: " + MesajTuru.GetDescription() + "]");
                return;
            }

            if (GonderilecekKisiler.Count == 0)
            {
                LogTut("SMS Gönderilecekler listesi boş");
                return;
            }

            List<SMSMesaj> SMSler = new List<SMSMesaj>();

            // For each recipient, one text is built per contact that opts in and has a non-empty
            // number. Placeholders are filled per contact, and a suffix marks the contact: (1)
            // father, (2) mother, (3) third party.
            foreach (Kisi K in GonderilecekKisiler)
            {
                Tuple<String, String> SeciliVeli = null;
                Dictionary<String, String> Veliler = new Dictionary<String, String>();

                if (K.AnneSMSAlir && K.AnneCeptelefonu.PhoneNumber() != "")
                {
                    string Temp = Mesaj.Replace("#Öğrenci Adı", K.Adi).Replace("#Öğrenci Soyadı", K.Soyadi).Replace("#Personel Adı", K.Adi).Replace("#Personel Soyadı", K.Soyadi).Replace("#Sınıfı", K.Sinifi).Replace("#Numarasi", K.Numarasi).Replace("#Veli Yakınlığı", "ANNE").Replace("#Saat", DateTime.Now.ToString("HH:mm"));
                    Temp = Temp.Replace("#Son Hareket Saati", K.SonHareketZamani != null ? K.SonHareketZamani.Value.ToString(@"hh\:mm") : "").Replace("#Son Hareket Yönü", K.SonHareketYonu.GetDescription() ?? "").Replace("#Yoklama Adı", Yoklama?.YoklamaAdi ?? "");

                    Temp = Temp.ReplaceForSMS();
                    Temp += " (2)";

                    // The contact matching the designated guardian goes into SeciliVeli. If it is
                    // set, only that guardian is messaged and Veliler is ignored.
                    if (K.Veli == "ANNE")
                    {
                        SeciliVeli = new Tuple<String, String>(K.AnneCeptelefonu.PhoneNumber(), Temp);
                    }
                    else
                    {
                        // Veliler is keyed by phone number, so when contacts share a number only
                        // the first one checked (mother, then father, then third party) keeps its
                        // text.
                        if (!Veliler.Keys.Contains(K.AnneCeptelefonu.PhoneNumber()))
                        {
                            Veliler.Add(K.AnneCeptelefonu.PhoneNumber(), Temp);
                        }
                    }
                }


                if (K.BabaSMSAlir && K.BabaCeptelefonu.PhoneNumber() != "")
                {
                    String Temp = Mesaj.Replace("#Öğrenci Adı", K.Adi).Replace("#Öğrenci Soyadı", K.Soyadi).Replace("#Personel Adı", K.Adi).Replace("#Personel Soyadı", K.Soyadi).Replace("#Sınıfı", K.Sinifi).Replace("#Numarasi", K.Numarasi).Replace("#Veli Yakınlığı", "BABA").Replace("#Saat", DateTime.Now.ToString("HH:mm"));
                    Temp = Temp.Replace("#Son Hareket Saati", K.SonHareketZamani != null ? K.SonHareketZamani.Value.ToString(@"hh\:mm") : "").Replace("#Son Hareket Yönü", K.SonHareketYonu.GetDescription() ?? "").Replace("#Yoklama Adı", Yoklama?.YoklamaAdi ?? "");
                    Temp = Temp.ReplaceForSMS();
                    Temp += " (1)";

                    if (K.Veli == "BABA")
                    {
                        SeciliVeli = new Tuple<String, String>(K.BabaCeptelefonu.PhoneNumber(), Temp);
                    }
                    else
                    {
                        if (!Veliler.Keys.Contains(K.BabaCeptelefonu.PhoneNumber()))
                        {
                            Veliler.Add(K.BabaCeptelefonu.PhoneNumber(), Temp);
                        }
                    }
                }

                if (K.UcuncuSahisSMSAlir && K.UcuncuSahisCeptelefonu.PhoneNumber() != "")
                {
                    String Temp = Mesaj.Replace("#Öğrenci Adı", K.Adi).Replace("#Öğrenci Soyadı", K.Soyadi).Replace("#Personel Adı", K.Adi).Replace("#Personel Soyadı", K.Soyadi).Replace("#Sınıfı", K.Sinifi).Replace("#Numarasi", K.Numarasi).Replace("#Veli Yakınlığı", K.UcuncuSahisYakinlik == null ? "" : K.UcuncuSahisYakinlik.ToUpperAll()).Replace("#Saat", DateTime.Now.ToString("HH:mm"));

                    Temp = Temp.Replace("#Son Hareket Saati", K.SonHareketZamani != null ? K.SonHareketZamani.Value.ToString(@"hh\:mm") : "").Replace("#Son Hareket Yönü", K.SonHareketYonu.GetDescription() ?? "").Replace("#Yoklama Adı", Yoklama?.YoklamaAdi ?? "");

                    Temp = Temp.ReplaceForSMS();
                    Temp += " (3)";

                    // The third party counts as the designated guardian when Veli and
                    // UcuncuSahisYakinlik match after upper-casing. A later match overwrites
                    // SeciliVeli from an earlier contact.
                    if (K.Veli.ToUpperAll() == K.UcuncuSahisYakinlik.ToUpperAll())
                    {
                        SeciliVeli = new Tuple<String, String>(K.UcuncuSahisCeptelefonu.PhoneNumber(), Temp);
                    }
                    else
                    {
                        if (!Veliler.Keys.Contains(K.UcuncuSahisCeptelefonu.PhoneNumber()))
                        {
                            Veliler.Add(K.UcuncuSahisCeptelefonu.PhoneNumber(), Temp);
                        }
                    }
                }

                // A recipient with no usable contact is logged and skipped, and the others are
                // still processed.
                if (SeciliVeli == null && Veliler.Count == 0)
                {
                    LogTut(K.Adi + " " + K.Soyadi + " (" + (K.Personel ? "Personel: " + K.Sinifi : "Öğrenci: " + K.Numarasi) + ") için SMS oluşturulamadı [Veli: " + K.Veli.ToUpperAll() + "]");
                    continue;
                }

                if (SeciliVeli != null)
                {
                    // KayitNo goes with the number so the batching loop can remove exactly the
                    // messages it sent.
                    SMSler.Add(new SMSMesaj { KayitNo = K.KayitNo, GSMNO = SeciliVeli.Item1, Icerik = SeciliVeli.Item2 });
                }
                else
                {
                    foreach (KeyValuePair<string, string> Veli in Veliler)
                    {
                        SMSler.Add(new SMSMesaj { KayitNo = K.KayitNo, GSMNO = Veli.Key, Icerik = Veli.Value });
                    }
                }
            }

            if (SMSler.Count == 0)
            {
                LogTut("Gönderilecek mesaj yok");
                return;
            }

            // Logs the first five and last three characters of the user name (fewer when it is
            // shorter).
            LogTut("SMB Bilgileri  Firma: " + Kurum.SMSBilgileri.Firma + ", Kullanıcı: " + Kurum.SMSBilgileri.KullaniciAdi.Substring(0, Math.Min(5, Kurum.SMSBilgileri.KullaniciAdi.Length)) + "***" + Kurum.SMSBilgileri.KullaniciAdi.Substring(Math.Max(0, Kurum.SMSBilgileri.KullaniciAdi.Length - 3)) + ", Şifre: ******, Orjinatör: " + Kurum.SMSBilgileri.Orjinator);

            List<SMSMesaj> MesajPaket = new List<SMSMesaj>();

            try
            {
                // The service is chosen by Firma. A creation failure is logged with the exception
                // and nothing is sent.
                SMSServisi = SMSServis.Olustur(Kurum.SMSBilgileri.Firma, Kurum.SMSBilgileri.KullaniciAdi, Kurum.SMSBilgileri.Sifre);
            }
            catch (Exception Hata)
            {
                LogTut("SMS Servisi oluşturulamadı: " + Kurum.SMSBilgileri.Firma, Hata);
                return;
            }

            if (Log != null)
            {
                SMSServisi.Log = Log;
            }

            if (Kripto != null)
            {
                SMSServisi.Kripto = Kripto;
            }

            // Win7Mi is set from FatihHatti for every service type except Kobikom.
            if (!(SMSServisi is Kobikom))
            {
                SMSServisi.Win7Mi = FatihHatti;
            }

            // Each pass puts at most one message per phone number into the batch, taking the first
            // in list order. It sends the batch and removes those messages. Example: two siblings
            // sharing the mother's number need two passes. The first message always enters the
            // empty batch, so every pass shrinks SMSler and the loop ends.
            do
            {
                foreach (SMSMesaj mesaj in SMSler)
                {
                    if (MesajPaket.Where(P => P.GSMNO == mesaj.GSMNO).Count() == 0)
                    {
                        MesajPaket.Add(mesaj);
                    }
                }

                if (MesajPaket.Count > 0)
                {
                    // The per-recipient call is used only when batch texts differ. When they all
                    // match, SMSler.First() is always in the batch, so its Icerik is the shared
                    // text.
                    if (MesajPaket.Select(s => s.Icerik).Distinct().ToList().Count() > 1)
                    {
                        SMSServisi.FarkliMesajiCokKisiyeGonder(Kurum.SMSBilgileri, MesajPaket);
                    }
                    else
                    {
                        SMSServisi.AyniMesajiCokKisiyeGonder(Kurum.SMSBilgileri, SMSler.First().Icerik, MesajPaket.Select(s => s.GSMNO).ToList());
                    }
                }

                // Messages are removed by number and record together, so a second message to the
                // same number for another person stays for the next pass.
                SMSler = SMSler.Where(m => MesajPaket.Any(p => p.GSMNO == m.GSMNO && p.KayitNo == m.KayitNo) == false).ToList();
                MesajPaket.Clear();
            }
            while (SMSler.Count > 0);
        }
    }

    /// <summary>
    /// Runs the server's async last-activity call and waits for it on the calling thread. A result
    /// of false and a thrown error both log the same failure text.
    /// </summary>
    class SonAktiflikGonder : Komut
    {
        readonly BilgisayarServisi Bilgisayar;
        readonly SunucuServisi Sunucu;
        List<string> KurumKodu;
        string TerminalTuru;

        public SonAktiflikGonder(SunucuServisi sunucu, BilgisayarServisi bilgisayar, List<string> kurumKodu, string terminalTuru)
        {
            Sunucu = sunucu;
            Bilgisayar = bilgisayar;
            KurumKodu = kurumKodu;
            TerminalTuru = terminalTuru;
        }

        public override void Calistir()
        {
            // The disk serial and MAC address are read inside the task, so an exception from them
            // also surfaces through Wait and is caught below.
            Task<bool> Islem = Task.Run(async () =>
            {
                return await Sunucu.SonAktiflikBilgisiGonder(KurumKodu, TerminalTuru, Bilgisayar.HDDSeriNo(), Bilgisayar.MACAdresi());
            });

            try
            {
                Islem.Wait();
            }
            catch (Exception)
            {
                LogTut("Son aktiflik gönderilemedi");
                return;
            }

            // Result is read only after Wait has succeeded, so it does not throw here.
            LogTut(Islem.Result ? "Son aktiflik gönderildi" : "Son aktiflik gönderilemedi");
        }
    }

    class SQLCalistir : Komut
    {
        readonly VeritabaniServisi Veritabani;
        readonly string SQL;

        public SQLCalistir(VeritabaniServisi veritabani, string sql)
        {
            Veritabani = veritabani;
            // The SQL is trimmed once here; a null sql stays null for Calistir's check.
            SQL = sql?.Trim();
        }

        public override void Calistir()
        {
            // IsNullOrWhiteSpace alone covers null, empty and blank; after the constructor's Trim
            // a blank statement is already empty.
            if (String.IsNullOrEmpty(SQL) || String.IsNullOrWhiteSpace(SQL))
            {
                LogTut("SQL belirtilmemiş at line");
                return;
            }

            // Up to three attempts, stopping at the first true. Three false results log three
            // lines and end quietly. An exception from the database call is not caught here.
            for (int Deneme = 0; Deneme < 3; Deneme++)
            {
                if (Veritabani.SQLCalistir(SQL))
                {
                    break;
                }

                LogTut("SQL çalıştırılamadı. at line [Deneme: " + (Deneme + 1) + "]");
            }
        }
    }
}
