/*
 * Host-machine operations: monitor power, restart, card-reader port status and status text.
 * PenceredeTextboxBul finds a text box by window title and position and returns a handle. That
 * handle is then passed to TextBoxKarakterSayisiniOku and TextBoxIcineDegerYaz.
 */
using System;

namespace Torteto
{
    public interface IIsletimSistemi
    {
        void MonitorAc();
        void MonitorKapat();
        void BilgisayariYenidenBaslat();
        IntPtr PenceredeTextboxBul(string PencereBasligi, int TextBoxSirasi, bool ShortCut = false);
        int TextBoxKarakterSayisiniOku(IntPtr TextBoxIsaretcisi);
        void TextBoxIcineDegerYaz(IntPtr textBoxIsaretcisi, string Deger);
        void KartOkuyucuCalismaZamaniniGuncelle(string PortNo,DateTime Zaman);
        void KartOkuyucuPortDurumunuGuncelle(string portNo, string Durum);
        void RALROVODurumuYaz(string Mesaj);
    }
}
