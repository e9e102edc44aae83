/* Stand-in for the Windows host's user32.dll/kernel32.dll (mapped by Mono's <dllmap>, see README).
   The desktop is a folder: $PENCERELER, else "Pencereler" in the program folder.
   A window is a folder named after its title; its text boxes are the files in it, in name order.
   WM_GETTEXTLENGTH/WM_SETTEXT read/write a box's file; mouse_event and other messages are appended
   to <desktop>/kayit.txt. GetVolumeInformation answers this machine's id (/etc/machine-id). */
#define _GNU_SOURCE
#include <dirent.h>
#include <dlfcn.h>
#include <libgen.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <time.h>
#include <unistd.h>

static char *Yollar[4096];
static int Adet;

/* The program folder: a Mono bundle's own file, else (run by mono) this library's folder beside the exe. */
static const char *Masaustu(void)
{
    static char Yol[4200];
    char Dosya[4096] = "";
    Dl_info Bilgi;
    if (getenv("PENCERELER")) return getenv("PENCERELER");
    if (!Yol[0]) {
        ssize_t n = readlink("/proc/self/exe", Dosya, sizeof Dosya - 1);
        Dosya[n > 0 ? n : 0] = 0;
        if (!strncmp(basename(strdupa(Dosya)), "mono", 4) && dladdr((void *)Masaustu, &Bilgi))
            snprintf(Dosya, sizeof Dosya, "%s", Bilgi.dli_fname);
        snprintf(Yol, sizeof Yol, "%s/Pencereler", dirname(Dosya));
    }
    return Yol;
}

static intptr_t Tutamac(const char *Yol)
{
    struct stat Durum;
    if (stat(Yol, &Durum) != 0) return 0;
    for (int i = 0; i < Adet; i++)
        if (!strcmp(Yollar[i], Yol)) return i + 1;
    if (Adet == 4096) return 0;
    Yollar[Adet] = strdup(Yol);
    return ++Adet;
}

static const char *YolBul(intptr_t h) { return h > 0 && h <= Adet ? Yollar[h - 1] : NULL; }

static void Kaydet(const char *Bicim, long a, long b, long c, long d)
{
    char Yol[4200], Zaman[32];
    time_t Simdi = time(NULL);
    mkdir(Masaustu(), 0777);
    snprintf(Yol, sizeof Yol, "%s/kayit.txt", Masaustu());
    FILE *f = fopen(Yol, "a");
    if (!f) return;
    strftime(Zaman, sizeof Zaman, "%Y-%m-%d %H:%M:%S", localtime(&Simdi));
    fprintf(f, "%s ", Zaman);
    fprintf(f, Bicim, a, b, c, d);
    fputc('\n', f);
    fclose(f);
}

static int Gizlisiz(const struct dirent *d) { return d->d_name[0] != '.'; }

/* GW_CHILD: the first entry of the folder; GW_HWNDNEXT: the entry after it in its folder. */
intptr_t GetWindow(intptr_t hWnd, int uCmd)
{
    const char *Yol = YolBul(hWnd);
    char Klasor[4096], Ad[4096], Sonuc[8300];
    struct dirent **Liste;
    intptr_t Bulunan = 0;
    int n, i = 0;
    if (!Yol || (uCmd != 5 && uCmd != 2)) return 0;
    snprintf(Klasor, sizeof Klasor, "%s", Yol);
    snprintf(Ad, sizeof Ad, "%s", Yol);
    if (uCmd == 2) snprintf(Klasor, sizeof Klasor, "%s", dirname(Ad));
    if ((n = scandir(Klasor, &Liste, Gizlisiz, versionsort)) < 0) return 0;
    if (uCmd == 2)
        for (snprintf(Ad, sizeof Ad, "%s", Yol); i < n && strcmp(Liste[i]->d_name, basename(Ad)); i++);
    i += uCmd == 2;
    if (i < n) {
        snprintf(Sonuc, sizeof Sonuc, "%s/%s", Klasor, Liste[i]->d_name);
        Bulunan = Tutamac(Sonuc);
    }
    while (n--) free(Liste[n]);
    free(Liste);
    return Bulunan;
}

intptr_t FindWindow(intptr_t Sinif, const char *Baslik)
{
    char Yol[8300];
    struct stat Durum;
    if (!Baslik || strchr(Baslik, '/')) return 0;
    snprintf(Yol, sizeof Yol, "%s/%s", Masaustu(), Baslik);
    return stat(Yol, &Durum) == 0 && S_ISDIR(Durum.st_mode) ? Tutamac(Yol) : 0;
}

/* The gate program is VB6: its forms and text boxes carry VB6's window classes. */
int64_t GetClassName(intptr_t hWnd, char *Sinif, int En)
{
    const char *Yol = YolBul(hWnd);
    struct stat Durum;
    if (!Yol || stat(Yol, &Durum) != 0 || En <= 0) return 0;
    snprintf(Sinif, En, "%s", S_ISDIR(Durum.st_mode) ? "ThunderRT6FormDC" : "ThunderRT6TextBox");
    return strlen(Sinif);
}

intptr_t GetConsoleWindow(void)
{
    mkdir(Masaustu(), 0777);
    return Tutamac(Masaustu());
}

intptr_t SendMessage(intptr_t hWnd, unsigned Msg, intptr_t wParam, intptr_t lParam)
{
    const char *Yol = YolBul(hWnd);
    struct stat Durum;
    if (!Yol || stat(Yol, &Durum) != 0) return 0;
    if (S_ISREG(Durum.st_mode) && Msg == 0x0E) {
        FILE *f = fopen(Yol, "r");
        intptr_t Uzunluk = 0;
        int c;
        if (!f) return 0;
        while ((c = fgetc(f)) != EOF) Uzunluk += (c & 0xC0) != 0x80;
        fclose(f);
        return Uzunluk;
    }
    if (S_ISREG(Durum.st_mode) && Msg == 0x0C) {
        const uint16_t *Metin = (const uint16_t *)lParam;
        FILE *f = fopen(Yol, "w");
        if (!f) return 0;
        for (; Metin && *Metin; Metin++) {
            unsigned k = *Metin;
            if (k >= 0xD800 && k < 0xDC00 && Metin[1] >= 0xDC00 && Metin[1] < 0xE000)
                k = 0x10000 + ((k - 0xD800) << 10) + (*++Metin - 0xDC00);
            if (k < 0x80) fputc(k, f);
            else if (k < 0x800) fprintf(f, "%c%c", 0xC0 | k >> 6, 0x80 | (k & 0x3F));
            else if (k < 0x10000) fprintf(f, "%c%c%c", 0xE0 | k >> 12, 0x80 | (k >> 6 & 0x3F), 0x80 | (k & 0x3F));
            else fprintf(f, "%c%c%c%c", 0xF0 | k >> 18, 0x80 | (k >> 12 & 0x3F), 0x80 | (k >> 6 & 0x3F), 0x80 | (k & 0x3F));
        }
        fclose(f);
        return 1;
    }
    Kaydet("SendMessage hWnd=%ld Msg=0x%lX wParam=0x%lX lParam=%ld", hWnd, Msg, (int)wParam, (int)lParam);
    return 0;
}

void mouse_event(int dwFlags, int dx, int dy, int dwData, uintptr_t dwExtraInfo)
{
    Kaydet("mouse_event dwFlags=%ld dx=%ld dy=%ld dwData=%ld", dwFlags, dx, dy, dwData);
}

int GetVolumeInformation(const uint16_t *Kok, uint16_t *Ad, int AdUzunlugu, uint32_t *SeriNo,
                         uint32_t *EnUzunAd, uint32_t *Bayraklar, uint16_t *DosyaSistemi, int DosyaSistemiUzunlugu)
{
    char Kimlik[9] = "";
    FILE *f = fopen("/etc/machine-id", "r");
    if (!f) return 0;
    int Okundu = fscanf(f, "%8[0-9a-fA-F]", Kimlik);
    fclose(f);
    if (Okundu != 1 || strlen(Kimlik) != 8) return 0;
    if (SeriNo) *SeriNo = (uint32_t)strtoul(Kimlik, NULL, 16);
    if (EnUzunAd) *EnUzunAd = (uint32_t)pathconf("/", _PC_NAME_MAX);
    if (Bayraklar) *Bayraklar = 0;
    if (Ad && AdUzunlugu > 0) *Ad = 0;
    if (DosyaSistemi && DosyaSistemiUzunlugu > 0) *DosyaSistemi = 0;
    return 1;
}
