/*
 * Pulls an institution's pending change list from the server and brings the local database in line
 * with it, either as a full sync that reloads every table and replaces the directory, or
 * incrementally, touching only the tables and people the change entries name. Calistir drives the
 * run: it fills Degisiklikler and KurumID, settles the mode, runs the table refresh methods in a
 * fixed order, then handles the per-person "re(", "rg(", "rs(" and "parmakizi(" entries. Handled
 * entries go to KurumDegisikligiSil, which buffers them and asks the server to drop them ten at a
 * time. FotografIndir buffers record numbers and launches the photo downloader fifty at a time.
 * The remainders of both buffers are sent at the end of Calistir, so those closing steps must stay
 * after all the others.
 */
using Torteto;
using Torteto.Model;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace RALROVO.Komut
{
    /// <summary>
    /// Calistir changes the mode flags and both buffers in place, and the instance keeps that state
    /// after a run.
    /// </summary>
    class WebdenAl : Komut
    {
        readonly VeritabaniServisi Veritabani;
        readonly SunucuServisi Sunucu;
        readonly BilgisayarServisi Bilgisayar;
        readonly Uygulama Uygulama;
        readonly string KurumKodu;
        /// <summary>
        /// Decides which people the local directory keeps and which roll-call types are fetched;
        /// "KT" is the only value that refreshes branch entry/exit data.
        /// </summary>
        readonly string TerminalTuru;
        /// <summary>
        /// Institution IDs taken from the keys of the change map; most server queries and the
        /// deletion calls are scoped to this list.
        /// </summary>
        List<string> KurumID;
        /// <summary>
        /// Maps each institution ID to its pending entries. Table keys such as "gruplar" are
        /// matched as whole list items, while per-person entries such as "rg(" are matched as
        /// substrings.
        /// </summary>
        Dictionary<string, List<string>> Degisiklikler;
        /// <summary>
        /// Starts with the caller's value, but Calistir can switch it on from a server entry. While
        /// it is true, KurumDegisikligiSil ignores every call, and the server's change list is
        /// cleared wholesale at the end instead.
        /// </summary>
        bool TumunuSenkronizeEt;
        /// <summary>
        /// In a full sync, decides whether the photo downloader runs at the end even when no record
        /// numbers are buffered.
        /// </summary>
        bool Resimli;
        /// <summary>
        /// Record numbers waiting for the photo downloader. FotografIndir empties it at each
        /// multiple of fifty, and Calistir passes on whatever is left at the end.
        /// </summary>
        List<string> ResmiIndirilecekKayitlar = new List<string>();
        /// <summary>
        /// Change entries already applied locally and waiting to be removed on the server. They are
        /// sent in batches of ten by KurumDegisikligiSil, and the rest is sent once more at the end
        /// of Calistir.
        /// </summary>
        List<string> SilinecekDegisiklikler = new List<string>();

        /// <summary>
        /// Only stores its arguments; no server or database call happens until Calistir.
        /// </summary>
        public WebdenAl(string kurumKodu, string terminalTuru, bool tumunuSenkronizeEt, bool resimli, VeritabaniServisi veritabani, SunucuServisi sunucu, BilgisayarServisi bilgisayar, Uygulama uygulama)
        {
            KurumKodu = kurumKodu;
            TerminalTuru = terminalTuru;
            TumunuSenkronizeEt = tumunuSenkronizeEt;
            Resimli = resimli;

            Veritabani = veritabani;
            Sunucu = sunucu;
            Bilgisayar = bilgisayar;
            Uygulama = uygulama;
        }

        public override void Calistir()
        {
            // The server returns the pending entries for this institution code and terminal type,
            // keyed by institution ID.
            Degisiklikler = Sunucu.KurumDegisiklikleri(KurumKodu, TerminalTuru);
            // Each institution is logged with its entries; null or whitespace-only entries are
            // written as empty strings.
            LogTut("[Kurum Değişiklikleri - " + TerminalTuru + "] " + string.Join(" ", Degisiklikler.Select(Degisiklik => Degisiklik.Key + ": " + string.Join(", ", Degisiklik.Value.Select(t => !string.IsNullOrEmpty(t) && !string.IsNullOrWhiteSpace(t) ? t : "")))));

            KurumID = Degisiklikler.Keys.ToList();
            // Without an institution ID the later server calls have nothing to scope to, so the
            // run stops before the database is touched.
            if (KurumID.Count == 0)
            {
                LogTut("(at line) Kurum id alınamadı, kapanıyor.");
                return;
            }

            // A caller that already asked for a full sync keeps its own Resimli. Otherwise
            // List.Contains matches whole entries, so "tumunusenkronizeet" and
            // "tumunusenkronizeetresimsiz" are told apart. If any institution carries the first,
            // photos are on, even when another carries the second.
            if (!TumunuSenkronizeEt)
            {
                if (Degisiklikler.Values.Any(t => t.Contains("tumunusenkronizeet")))
                {
                    TumunuSenkronizeEt = true;
                    Resimli = true;
                }
                else if (Degisiklikler.Values.Any(t => t.Contains("tumunusenkronizeetresimsiz")))
                {
                    TumunuSenkronizeEt = true;
                    Resimli = false;
                }
            }

            if (TumunuSenkronizeEt)
            {
                // Internet check before a full sync: a probe file is downloaded to a path in the
                // base directory named by the current yyyyMMddHHmmss timestamp.
                IsletimSistemi.RALROVODurumuYaz("İnternet Kontrol Ediliyor..");

                string FotoIndirmeKontrolDosyaYolu = Path.Combine(System.AppContext.BaseDirectory, System.DateTime.Now.ToString("yyyyMMddHHmmss") + ".i2l");
                Uygulama.DosyaIndir(Ayarlar.OgrenciResmiURL + "0000/0000.i2l", FotoIndirmeKontrolDosyaYolu, true);

                // Only whether the file exists afterwards is tested. If it is missing, the status
                // text is cleared and nothing at all is synced.
                if (!File.Exists(FotoIndirmeKontrolDosyaYolu))
                {
                    IsletimSistemi.RALROVODurumuYaz("");
                    LogTut("internet2local öncesi internet kontrolü başarısız oldu. İşlem iptal ediliyor..");
                    return;
                }
            }

            // These run in both modes; each method checks on its own whether its change key is
            // present or a full sync is on. The order is fixed, and EskiKartlariYenile comes last.
            KurumBilgileriniYenile();
            GrupBilgileriniYenile();
            GrupAyrintiBilgileriniYenile();
            GrupEslesmeBilgileriniYenile();
            YoklamaEslesmeBilgileriniYenile();
            IzinBilgileriniYenile();
            SinifBilgileriniYenile();
            SubeGirisCikislariniYenile();
            YoklamaBilgileriniYenile();
            EskiKartlariYenile();

            // Full sync only: the directory is replaced from the server, all fingerprints are
            // reloaded and a last-movement marker is written.
            if (TumunuSenkronizeEt)
            {
                RehberiYenile();
                ParmakIzleriniGuncelle();
                SonGirisCikisBilgisiniEkle();
            }

            // Per-person entries are handled only in incremental mode, in the order add,
            // fingerprints, update, delete. Here string.Contains is applied to each flattened
            // entry, so any entry that holds "re(" qualifies. The argument keeps one lazy filtered
            // sequence per institution.
            if (Degisiklikler.Values.SelectMany(t => t).Any(t => t.Contains("re(")) && !TumunuSenkronizeEt)
            {
                LogTut((TumunuSenkronizeEt ? "T-" : "") + "Rehber Ekle");
                RehberKaydiEkle(Degisiklikler.Values.Select(x => x.Where(y => y.Contains("re("))).ToList());
            }
            if (Degisiklikler.Values.SelectMany(t => t).Any(t => t.Contains("parmakizi(")) && !TumunuSenkronizeEt)
            {
                LogTut((TumunuSenkronizeEt ? "T-" : "") + "Parmakizi Güncelle");
                KayitParmakizleriniGuncelle(Degisiklikler.Values.Select(x => x.Where(y => y.Contains("parmakizi("))).ToList());
            }
            if (Degisiklikler.Values.SelectMany(t => t).Any(t => t.Contains("rg(")) && !TumunuSenkronizeEt)
            {
                LogTut((TumunuSenkronizeEt ? "T-" : "") + "Rehber Güncelle");
                RehberKaydiGuncelle(Degisiklikler.Values.Select(x => x.Where(y => y.Contains("rg("))).ToList());
            }
            if (Degisiklikler.Values.SelectMany(t => t).Any(t => t.Contains("rs(")) && !TumunuSenkronizeEt)
            {
                LogTut((TumunuSenkronizeEt ? "T-" : "") + "Rehber Sil");
                RehberKaydiSil(Degisiklikler.Values.Select(x => x.Where(y => y.Contains("rs("))).ToList());
            }

            // Runs after the directory steps, so the bulk rebuild of entry/exit permissions sees
            // the people just added, updated or removed.
            GirisCikisIzinleriniYenile();

            Veritabani.KapiLocalGuncelle();

            // A full sync clears the server's whole change list for these institutions instead of
            // deleting entry by entry, and then repairs the local database.
            if (TumunuSenkronizeEt)
            {
                Sunucu.KurumDegisiklikleriniTemizle(KurumID, TerminalTuru);
                Veritabani.VeritabaniniDuzenleOnar();
                IsletimSistemi.RALROVODurumuYaz("Sonlandırılıyor..");
            }

            // && binds tighter than ||, so this runs when record numbers are still buffered, or in
            // a full sync with photos. In the second case the argument can be an empty string.
            if (ResmiIndirilecekKayitlar.Count > 0 || TumunuSenkronizeEt && Resimli)
            {
                Bilgisayar.ProgramCalistir(Path.Combine(System.AppContext.BaseDirectory, "fotograf-indir.exe"), string.Join(",", ResmiIndirilecekKayitlar));
            }
            // Sends the last partial batch, fewer than ten entries, that KurumDegisikligiSil left
            // behind.
            if (!TumunuSenkronizeEt && SilinecekDegisiklikler.Count > 0)
            {
                Sunucu.KurumDegisiklikleriSil(KurumID, TerminalTuru, SilinecekDegisiklikler);
            }
        }

        /// <summary>
        /// Deletes each person named in an "rs(" entry from the local database. The entry is queued
        /// for server deletion only when KisiSil reports success, so a failed delete stays pending
        /// for a later run.
        /// </summary>
        private void RehberKaydiSil(List<IEnumerable<string>> Kayitlar)
        {
            foreach (var Kayit in Kayitlar)
            {
                // Kayit is a deferred Where, so Count() and ElementAt(i) walk it again on every
                // pass. The progress numbering restarts for each institution: with 3 matching
                // entries the status reads 1/3, 2/3, 3/3.
                for (int i = 0; i < Kayit.Count(); i++)
                {
                    IsletimSistemi.RALROVODurumuYaz($"{i + 1}/{Kayit.Count()} Kayıt Siliniyor..");

                    // The prefix and ")" are passed to Replace with an empty replacement, and the
                    // trimmed rest is used as the record number.
                    if (Veritabani.KisiSil(Kayit.ElementAt(i).Replace(new string[] { "rs(", ")" }, "").Trim()))
                    {
                        KurumDegisikligiSil(Kayit.ElementAt(i));
                    }
                }
            }
        }

        /// <summary>
        /// For each "parmakizi(" entry, looks up the person and, if they are in the local
        /// directory, loads their fingerprints from the server. The entry is queued for server
        /// deletion on every path: an unknown person, a person missing locally, and after the
        /// update even when no fingerprints came back.
        /// </summary>
        private void KayitParmakizleriniGuncelle(List<IEnumerable<string>> Kayitlar)
        {
            foreach (var Kayit in Kayitlar)
            {
                for (int i = 0; i < Kayit.Count(); i++)
                {
                    IsletimSistemi.RALROVODurumuYaz($"{i + 1}/{Kayit.Count()} Parmakizi Güncelleniyor..");

                    Kisi kisi = Sunucu.KisiGetir(KurumID, Kayit.ElementAt(i).Replace(new string[] { "parmakizi(", ")" }, "").Trim());
                    if (kisi == null)
                    {
                        KurumDegisikligiSil(Kayit.ElementAt(i));
                        continue;
                    }
                    if (!Veritabani.RehberKaydiVar(kisi.KayitNo))
                    {
                        KurumDegisikligiSil(Kayit.ElementAt(i));
                        continue;
                    }

                    List<ParmakIzi> ParmakIzleri = Sunucu.ParmakIzleriniGetir(kisi.KayitNo);
                    // An empty list from the server leaves the stored fingerprints untouched.
                    if (ParmakIzleri.Count > 0)
                    {
                        Veritabani.ParmakIzleriniGuncelle(ParmakIzleri);
                    }

                    KurumDegisikligiSil(Kayit.ElementAt(i));
                }
            }
        }

        /// <summary>
        /// Applies an "rg(" entry. A person marked as having left is deleted locally; otherwise the
        /// terminal-type rules decide whether the person is updated, added or removed.
        /// </summary>
        private void RehberKaydiGuncelle(List<IEnumerable<string>> Kayitlar)
        {
            foreach (var Kayit in Kayitlar)
            {
                for (int i = 0; i < Kayit.Count(); i++)
                {
                    IsletimSistemi.RALROVODurumuYaz($"{i + 1}/{Kayit.Count()} Kayıt Güncelleniyor..");

                    Kisi kisi = Sunucu.KisiGetir(KurumID, Kayit.ElementAt(i).Replace(new string[] { "rg(", ")" }, "").Trim());
                    if (kisi == null)
                    {
                        if (!TumunuSenkronizeEt)
                        {
                            KurumDegisikligiSil(Kayit.ElementAt(i));
                        }
                        continue;
                    }
                    // The leaver is removed and the entry is queued without checking what KisiSil
                    // returned.
                    if (kisi.OkuldanAyrilan)
                    {
                        Veritabani.KisiSil(kisi.KayitNo);
                        KurumDegisikligiSil(Kayit.ElementAt(i));
                        continue;
                    }

                    // Read once, before any removal below. It picks update or add, and afterwards
                    // it decides whether the entry is dropped.
                    bool RehberdeVar = Veritabani.RehberKaydiVar(kisi.KayitNo);
                    bool basarili = false;

                    // "E"/"PTE" keep boarding males and staff, "K"/"PTK" keep boarding females and
                    // staff, and "EK"/"PTEK" keep every boarding person and staff; any other value
                    // keeps everyone. A kept person with a special permission card, or whose name
                    // contains "KARTI", is removed from the directory instead. Only an update or
                    // an add can set basarili.
                    switch (TerminalTuru)
                    {
                        case "PTE":
                        case "E":
                            if ((kisi.Yatili && kisi.Cinsiyeti == Cinsiyet.Erkek) || kisi.Turu == KisiTuru.Personel)
                            {
                                if (!kisi.OzelIzinKarti && !kisi.Adi.Contains("KARTI"))
                                {
                                    basarili = RehberdeVar ? Veritabani.KisiGuncelle(kisi) : Veritabani.KisiEkle(kisi);
                                }
                                else
                                {
                                    if (Veritabani.RehberKaydiVar(kisi.KayitNo))
                                    {
                                        Veritabani.KisiSil(kisi.KayitNo);
                                    }
                                }
                            }
                            else
                            {
                                if (Veritabani.RehberKaydiVar(kisi.KayitNo))
                                {
                                    Veritabani.KisiSil(kisi.KayitNo);
                                }
                            }
                            break;
                        case "PTK":
                        case "K":
                            if ((kisi.Yatili && kisi.Cinsiyeti == Cinsiyet.Kiz) || kisi.Turu == KisiTuru.Personel)
                            {
                                if (!kisi.OzelIzinKarti && !kisi.Adi.Contains("KARTI"))
                                {
                                    basarili = RehberdeVar ? Veritabani.KisiGuncelle(kisi) : Veritabani.KisiEkle(kisi);
                                }
                                else
                                {
                                    if (Veritabani.RehberKaydiVar(kisi.KayitNo))
                                    {
                                        Veritabani.KisiSil(kisi.KayitNo);
                                    }
                                }
                            }
                            else
                            {
                                if (Veritabani.RehberKaydiVar(kisi.KayitNo))
                                {
                                    Veritabani.KisiSil(kisi.KayitNo);
                                }
                            }
                            break;
                        case "PTEK":
                        case "EK":
                            if (kisi.Yatili || kisi.Turu == KisiTuru.Personel)
                            {
                                if (!kisi.OzelIzinKarti && !kisi.Adi.Contains("KARTI"))
                                {
                                    basarili = RehberdeVar ? Veritabani.KisiGuncelle(kisi) : Veritabani.KisiEkle(kisi);
                                }
                                else
                                {
                                    if (Veritabani.RehberKaydiVar(kisi.KayitNo))
                                    {
                                        Veritabani.KisiSil(kisi.KayitNo);
                                    }
                                }
                            }
                            else
                            {
                                if (Veritabani.RehberKaydiVar(kisi.KayitNo))
                                {
                                    Veritabani.KisiSil(kisi.KayitNo);
                                }
                            }
                            break;
                        default:
                            basarili = RehberdeVar ? Veritabani.KisiGuncelle(kisi) : Veritabani.KisiEkle(kisi);
                            break;
                    }

                    // On success the person's photo is queued and their own entry/exit permissions
                    // are rebuilt.
                    if (basarili)
                    {
                        FotografIndir(kisi.KayitNo);
                        this.Veritabani.SubeGirisCikisIzinleriniYenile(kisi.KayitNo);
                    }
                    // The entry is dropped on success, or when the person was not in the directory
                    // beforehand. So an excluded person who was already listed is removed locally,
                    // yet their entry stays pending, as does a failed update of an existing
                    // person.
                    if (!TumunuSenkronizeEt)
                    {
                        if (basarili || !RehberdeVar)
                        {
                            KurumDegisikligiSil(Kayit.ElementAt(i));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same terminal rules as RehberKaydiGuncelle, but it checks the directory again
        /// inside each branch and starts basarili as true.
        /// </summary>
        private void RehberKaydiEkle(List<IEnumerable<string>> Kayitlar)
        {
            foreach (var Kayit in Kayitlar)
            {
                for (int i = 0; i < Kayit.Count(); i++)
                {
                    IsletimSistemi.RALROVODurumuYaz($"{i + 1}/{Kayit.Count()} Kayıt Ekleniyor..");

                    Kisi kisi = Sunucu.KisiGetir(KurumID, Kayit.ElementAt(i).Replace(new string[] { "re(", ")" }, "").Trim());
                    if (kisi == null)
                    {
                        if (!TumunuSenkronizeEt)
                        {
                            KurumDegisikligiSil(Kayit.ElementAt(i));
                        }
                        continue;
                    }

                    // Because basarili starts true, a person the rules exclude counts as handled:
                    // their photo is queued, their permissions are rebuilt and the entry is
                    // dropped. Only a failed add or update keeps the entry pending.
                    bool basarili = true;
                    switch (TerminalTuru)
                    {
                        case "PTE":
                        case "E":
                            if ((kisi.Yatili && kisi.Cinsiyeti == Cinsiyet.Erkek) || kisi.Turu == KisiTuru.Personel)
                            {
                                if (!kisi.OzelIzinKarti && !kisi.Adi.Contains("KARTI"))
                                {
                                    basarili = Veritabani.RehberKaydiVar(kisi.KayitNo) ? Veritabani.KisiGuncelle(kisi) : Veritabani.KisiEkle(kisi);
                                }
                                else
                                {
                                    if (Veritabani.RehberKaydiVar(kisi.KayitNo))
                                    {
                                        Veritabani.KisiSil(kisi.KayitNo);
                                    }
                                }
                            }
                            else
                            {
                                if (Veritabani.RehberKaydiVar(kisi.KayitNo))
                                {
                                    Veritabani.KisiSil(kisi.KayitNo);
                                }
                            }
                            break;
                        case "PTK":
                        case "K":
                            if ((kisi.Yatili && kisi.Cinsiyeti == Cinsiyet.Kiz) || kisi.Turu == KisiTuru.Personel)
                            {
                                if (!kisi.OzelIzinKarti && !kisi.Adi.Contains("KARTI"))
                                {
                                    basarili = Veritabani.RehberKaydiVar(kisi.KayitNo) ? Veritabani.KisiGuncelle(kisi) : Veritabani.KisiEkle(kisi);
                                }
                                else
                                {
                                    if (Veritabani.RehberKaydiVar(kisi.KayitNo))
                                    {
                                        Veritabani.KisiSil(kisi.KayitNo);
                                    }
                                }
                            }
                            else
                            {
                                if (Veritabani.RehberKaydiVar(kisi.KayitNo))
                                {
                                    Veritabani.KisiSil(kisi.KayitNo);
                                }
                            }
                            break;
                        case "PTEK":
                        case "EK":
                            if (kisi.Yatili || kisi.Turu == KisiTuru.Personel)
                            {
                                if (!kisi.OzelIzinKarti && !kisi.Adi.Contains("KARTI"))
                                {
                                    basarili = Veritabani.RehberKaydiVar(kisi.KayitNo) ? Veritabani.KisiGuncelle(kisi) : Veritabani.KisiEkle(kisi);
                                }
                                else
                                {
                                    if (Veritabani.RehberKaydiVar(kisi.KayitNo))
                                    {
                                        Veritabani.KisiSil(kisi.KayitNo);
                                    }
                                }
                            }
                            else
                            {
                                if (Veritabani.RehberKaydiVar(kisi.KayitNo))
                                {
                                    Veritabani.KisiSil(kisi.KayitNo);
                                }
                            }
                            break;
                        default:
                            basarili = Veritabani.RehberKaydiVar(kisi.KayitNo) ? Veritabani.KisiGuncelle(kisi) : Veritabani.KisiEkle(kisi);
                            break;
                    }

                    if (basarili)
                    {
                        FotografIndir(kisi.KayitNo);
                        this.Veritabani.SubeGirisCikisIzinleriniYenile(kisi.KayitNo);

                        if (!TumunuSenkronizeEt)
                        {
                            KurumDegisikligiSil(Kayit.ElementAt(i));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Full-sync replacement of the local directory with the server's list, filtered by the
        /// same terminal rules as the per-person methods.
        /// </summary>
        private void RehberiYenile()
        {
            LogTut((TumunuSenkronizeEt ? "T-" : "") + "Rehber Yenile");
            IsletimSistemi.RALROVODurumuYaz("Rehber Yenileniyor." + System.Environment.NewLine + "İşlem Yapmayınız..");

            List<Kisi> rehber = Sunucu.Rehber(KurumID);

            // An empty reply from the server leaves the local people as they are.
            if (rehber.Count == 0)
            {
                LogTut("Rehber sunucudan boş döndü");
                return;
            }

            // Clearing comes before filtering, so if the filter rejects everyone the directory is
            // left empty.
            Veritabani.RehberiTemizle();

            // Unlike the per-person methods, a rejected person is simply left out, since the
            // directory has just been cleared.
            rehber = rehber.Where(Kisi =>
            {
                switch (TerminalTuru)
                {
                    case "PTE":
                    case "E":
                        if ((Kisi.Yatili && Kisi.Cinsiyeti == Cinsiyet.Erkek) || Kisi.Turu == KisiTuru.Personel)
                        {
                            return !Kisi.OzelIzinKarti && !Kisi.Adi.Contains("KARTI");
                        }

                        return false;
                    case "PTK":
                    case "K":
                        if ((Kisi.Yatili && Kisi.Cinsiyeti == Cinsiyet.Kiz) || Kisi.Turu == KisiTuru.Personel)
                        {
                            return !Kisi.OzelIzinKarti && !Kisi.Adi.Contains("KARTI");
                        }

                        return false;
                    case "PTEK":
                    case "EK":
                        if (Kisi.Yatili || Kisi.Turu == KisiTuru.Personel)
                        {
                            return !Kisi.OzelIzinKarti && !Kisi.Adi.Contains("KARTI");
                        }

                        return false;
                    default:
                        return true;
                }
            }).ToList();

            // The bulk insert is skipped when nothing passed the filter.
            if (rehber.Count > 0)
            {
                Veritabani.KisiEkle(rehber);
            }
        }

        /// <summary>
        /// The refresh methods below share one pattern. Each runs when its key is an item in any
        /// institution's list or a full sync is on, pushes the server data into the database, and
        /// queues the key for server deletion only when the database reports success.
        /// </summary>
        private void EskiKartlariYenile()
        {
            if (Degisiklikler.Values.Any(t => t.Contains("kk_eskikartlar")) || TumunuSenkronizeEt)
            {
                LogTut((TumunuSenkronizeEt ? "T-" : "") + "Eski Kartları yenile");
                IsletimSistemi.RALROVODurumuYaz("Yenilenen Kartlar..");

                bool basarili = Veritabani.EskiKartlariYenile(Sunucu.EskiKartListesi(KurumID));
                if (basarili && !TumunuSenkronizeEt)
                {
                    KurumDegisikligiSil("kk_eskikartlar");
                }
            }
        }

        private void YoklamaBilgileriniYenile()
        {
            if (Degisiklikler.Values.Any(t => t.Contains("kk_yoklamalar")) || TumunuSenkronizeEt)
            {
                LogTut((TumunuSenkronizeEt ? "T-" : "") + "Yoklama yenile");
                IsletimSistemi.RALROVODurumuYaz("Yoklamalar Bilgileri..");

                List<YoklamaTuru> yoklamalar = new List<YoklamaTuru>();
                // "E", "K" and "EK" fetch one boarding roll-call type each. "PTE", "PTK" and
                // "PTEK" fetch a gate type plus a staff type. Any other value, "KT" included,
                // fetches the general gate and staff types.
                switch (TerminalTuru)
                {
                    case "E":
                        yoklamalar.Add(YoklamaTuru.YurtErkekYoklama);
                        break;
                    case "K":
                        yoklamalar.Add(YoklamaTuru.YurtKizYoklama);
                        break;
                    case "EK":
                        yoklamalar.Add(YoklamaTuru.YurtOrtakYoklama);
                        break;
                    case "PTE":
                        yoklamalar.Add(YoklamaTuru.KapiErkekYoklama);
                        yoklamalar.Add(YoklamaTuru.PersonelErkekYoklama);
                        break;
                    case "PTK":
                        yoklamalar.Add(YoklamaTuru.KapiKizYoklama);
                        yoklamalar.Add(YoklamaTuru.PersonelKizYoklama);
                        break;
                    case "PTEK":
                        yoklamalar.Add(YoklamaTuru.KapiOrtakYoklama);
                        yoklamalar.Add(YoklamaTuru.PersonelOrtakYoklama);
                        break;
                    default:
                        yoklamalar.Add(YoklamaTuru.KapiYoklama);
                        yoklamalar.Add(YoklamaTuru.PersonelYoklama);
                        break;
                }

                bool basarili = Veritabani.YoklamaBilgileriYenile(Sunucu.YoklamaBilgileri(KurumID, yoklamalar));
                if (basarili && !TumunuSenkronizeEt)
                {
                    KurumDegisikligiSil("kk_yoklamalar");
                }
            }
        }

        private void SubeGirisCikislariniYenile()
        {
            // Only "KT" terminals refresh branch entry/exit data; on any other terminal both keys
            // are queued for deletion straight away. Degisiklikler itself is not changed, so
            // GirisCikisIzinleriniYenile still sees "kk_giriscikisizin" later.
            if (TerminalTuru != "KT")
            {
                this.KurumDegisikligiSil("kk_subegiriscikis");
                this.KurumDegisikligiSil("kk_giriscikisizin");
                return;
            }

            if (Degisiklikler.Values.Any(t => t.Contains("kk_subegiriscikis")
                                           || t.Contains("kk_giriscikisizin"))
                || TumunuSenkronizeEt)
            {
                LogTut((TumunuSenkronizeEt ? "T-" : "") + "Şube giriş-çıkış yenile");
                IsletimSistemi.RALROVODurumuYaz("Şube Saatleri..");

                // One success clears both keys, because either key triggers the same refresh.
                bool basarili = this.Veritabani.SubeGirisCikisBilgileriYenile(Sunucu.SubeGirisCikisBilgileri(KurumID));
                if (basarili && !TumunuSenkronizeEt)
                {
                    KurumDegisikligiSil("kk_subegiriscikis");
                    KurumDegisikligiSil("kk_giriscikisizin");
                }
            }
        }

        private void SinifBilgileriniYenile()
        {
            // The key "siniflar" must be a whole list item; an entry that merely contains it does
            // not count.
            if (Degisiklikler.Values.Any(t => t.Contains("siniflar")) || TumunuSenkronizeEt)
            {
                LogTut((TumunuSenkronizeEt ? "T-" : "") + "Sınıflar yenile");
                IsletimSistemi.RALROVODurumuYaz("Sınıflar..");

                bool basarili = Veritabani.SinifBilgileriniYenile(Sunucu.SinifBilgileri(KurumID));
                if (basarili && !TumunuSenkronizeEt)
                {
                    KurumDegisikligiSil("siniflar");
                }
            }
        }

        private void IzinBilgileriniYenile()
        {
            if (Degisiklikler.Values.Any(t => t.Contains("kk_izin")) || TumunuSenkronizeEt)
            {
                LogTut((TumunuSenkronizeEt ? "T-" : "") + "İzin Rapor yenile");
                IsletimSistemi.RALROVODurumuYaz("İzin ve Raporlar..");

                // A failed refresh keeps "kk_izin" pending, so it is tried again on the next
                // incremental run.
                bool basarili = Veritabani.IzinBilgileriniYenile(Sunucu.IzinBilgileri(KurumID));
                if (basarili && !TumunuSenkronizeEt)
                {
                    KurumDegisikligiSil("kk_izin");
                }
            }
        }

        private void GrupBilgileriniYenile()
        {
            // Whole-item matching keeps "gruplar" apart from "grupeslesme" and "kk_grupayrinti";
            // each key triggers only its own refresh.
            if (Degisiklikler.Values.Any(t => t.Contains("gruplar")) || TumunuSenkronizeEt)
            {
                LogTut((TumunuSenkronizeEt ? "T-" : "") + "Grup yenile");
                IsletimSistemi.RALROVODurumuYaz("Grup Bilgileri..");

                bool basarili = Veritabani.GruplariYenile(Sunucu.GrupBilgileri(KurumID));
                if (basarili && !TumunuSenkronizeEt)
                {
                    KurumDegisikligiSil("gruplar");
                }
            }
        }

        private void GrupAyrintiBilgileriniYenile()
        {
            if (Degisiklikler.Values.Any(t => t.Contains("kk_grupayrinti")) || TumunuSenkronizeEt)
            {
                LogTut((TumunuSenkronizeEt ? "T-" : "") + "Grup ayrıntı yenile");
                IsletimSistemi.RALROVODurumuYaz("Grup Ayrıntıları..");

                bool basarili = Veritabani.GrupAyrintilariYenile(Sunucu.GrupAyrintiBilgileri(KurumID));
                if (basarili && !TumunuSenkronizeEt)
                {
                    KurumDegisikligiSil("kk_grupayrinti");
                }
            }
        }

        private void GrupEslesmeBilgileriniYenile()
        {
            // Group matches are loaded after groups and group details in Calistir's order.
            if (Degisiklikler.Values.Any(t => t.Contains("grupeslesme")) || TumunuSenkronizeEt)
            {
                LogTut((TumunuSenkronizeEt ? "T-" : "") + "Grup eşleşme yenile");
                IsletimSistemi.RALROVODurumuYaz("Grup Eşleşmeleri..");

                bool basarili = Veritabani.GrupEslesmeleriniYenile(Sunucu.GrupEslesmeBilgileri(KurumID));
                if (basarili && !TumunuSenkronizeEt)
                {
                    KurumDegisikligiSil("grupeslesme");
                }
            }
        }

        private void YoklamaEslesmeBilgileriniYenile()
        {
            // "kk_eslesme" is a separate key from "grupeslesme" and triggers only the roll-call
            // match refresh.
            if (Degisiklikler.Values.Any(t => t.Contains("kk_eslesme")) || TumunuSenkronizeEt)
            {
                LogTut((TumunuSenkronizeEt ? "T-" : "") + "Yoklama eşleşme yenile");
                IsletimSistemi.RALROVODurumuYaz("Yoklama Eşleşme..");

                bool basarili = Veritabani.YoklamaEslesmeleriniYenile(Sunucu.YoklamaEslesmeBilgileri(KurumID));
                if (basarili && !TumunuSenkronizeEt)
                {
                    KurumDegisikligiSil("kk_eslesme");
                }
            }
        }

        /// <summary>
        /// Rebuilds entry/exit permissions from local data, with no server call. On non-"KT"
        /// terminals the same key was already queued by SubeGirisCikislariniYenile, so it may be
        /// queued twice.
        /// </summary>
        private void GirisCikisIzinleriniYenile()
        {
            if (Degisiklikler.Values.Any(t => t.Contains("kk_giriscikisizin")) || TumunuSenkronizeEt)
            {
                LogTut((TumunuSenkronizeEt ? "T-" : "") + "Giriş Çıkış İzni yenile");
                IsletimSistemi.RALROVODurumuYaz("İzinler Oluşturuluyor..");

                bool basarili = this.Veritabani.SubeGirisCikisIzinleriniYenile();
                if (basarili && !TumunuSenkronizeEt)
                {
                    KurumDegisikligiSil("kk_giriscikisizin");
                }
            }
        }

        /// <summary>
        /// Unlike the other refresh methods, this one queues "kurum" on success without checking
        /// the mode; KurumDegisikligiSil ignores the call during a full sync. The SMS switch states
        /// are applied whenever this block runs, whatever the institution refresh returned.
        /// </summary>
        private void KurumBilgileriniYenile()
        {
            if (Degisiklikler.Values.Any(t => t.Contains("kurum")) || TumunuSenkronizeEt)
            {
                LogTut((TumunuSenkronizeEt ? "T-" : "") + "Kurum yenile");
                IsletimSistemi.RALROVODurumuYaz("Kurum Ayarları..");

                bool basarili = Veritabani.KurumBilgileriniYenile(Sunucu.KurumBilgileri(KurumID));
                if (basarili)
                {
                    KurumDegisikligiSil("kurum");
                }

                KeyValuePair<string, bool>[] SMSSalteriDegisiklikleri = Sunucu.SMSSalteri(KurumID, TerminalTuru);

                // Each pair maps a key to a state: true opens that SMS switch locally and false
                // closes it.
                foreach (KeyValuePair<string, bool> SMSSalteriDegisikligi in SMSSalteriDegisiklikleri)
                {
                    if (SMSSalteriDegisikligi.Value)
                    {
                        Veritabani.SMSSalteriniAc(SMSSalteriDegisikligi.Key);
                    }
                    else
                    {
                        Veritabani.SMSSalteriniKapat(SMSSalteriDegisikligi.Key);
                    }
                }
            }
        }

        /// <summary>
        /// Full sync only. The server's fingerprint list goes to the database as it was returned,
        /// whether empty or not.
        /// </summary>
        private void ParmakIzleriniGuncelle()
        {
            LogTut((TumunuSenkronizeEt ? "T-" : "") + "Parmak izlerini yükle");
            IsletimSistemi.RALROVODurumuYaz("Parmak İzleri..");

            List<ParmakIzi> ParmakIzleri = Sunucu.ParmakIzleriListesi(KurumID);
            Veritabani.ParmakIzleriniGuncelle(ParmakIzleri);
        }

        /// <summary>
        /// Writes one marker movement that carries the server's highest movement ID, with a fixed
        /// record number, terminal "1", an entry type and the current time. An empty ID from the
        /// server becomes "1".
        /// </summary>
        private void SonGirisCikisBilgisiniEkle()
        {
            LogTut((TumunuSenkronizeEt ? "T-" : "") + "Max Giriş Çıkış turnikeye geri yükle");
            IsletimSistemi.RALROVODurumuYaz("Son Giriş-Çıkış..");

            string MaxID = Sunucu.SonGirisCikisIDGetir(KurumID);
            Veritabani.GirisCikisEkle(new GirisCikis()
            {
                ID = MaxID == "" ? "1" : MaxID,
                HareketZamani = System.DateTime.Now,
                HareketTuru = GirisCikisTuru.Giris,
                KayitNo = "000000",
                TerminalNo = "1"
            });
        }

        /// <summary>
        /// Does nothing during a full sync. An empty or whitespace entry is not queued, but it
        /// still reaches the batch check below.
        /// </summary>
        private void KurumDegisikligiSil(string Degisiklik)
        {
            if (TumunuSenkronizeEt)
            {
                return;
            }

            if (Degisiklik.Trim().Length > 0)
            {
                SilinecekDegisiklikler.Add(Degisiklik.Trim());
            }

            // The batch is sent whenever the count is a multiple of ten, zero included. The tenth
            // queued entry sends all ten and clears the list. An empty entry with nothing queued
            // leaves the count at 0, which makes a call with an empty list.
            if (SilinecekDegisiklikler.Count % 10 == 0)
            {
                Sunucu.KurumDegisiklikleriSil(KurumID, TerminalTuru, SilinecekDegisiklikler);
                SilinecekDegisiklikler.Clear();
            }
        }

        /// <summary>
        /// Queues one record number for the photo downloader. It works the same way as
        /// KurumDegisikligiSil but in batches of fifty, and it runs in both modes.
        /// </summary>
        private void FotografIndir(string KayitNo)
        {
            if (KayitNo.Trim().Length > 0)
            {
                ResmiIndirilecekKayitlar.Add(KayitNo.Trim());
            }

            // The fiftieth record number launches the downloader with a comma-joined list and
            // clears the buffer. An empty KayitNo with an empty buffer leaves the count at 0,
            // which launches it with an empty argument.
            if (ResmiIndirilecekKayitlar.Count % 50 == 0)
            {
                Bilgisayar.ProgramCalistir(Path.Combine(System.AppContext.BaseDirectory, "fotograf-indir.exe"), string.Join(",", ResmiIndirilecekKayitlar));
                ResmiIndirilecekKayitlar.Clear();
            }
        }
    }
}
