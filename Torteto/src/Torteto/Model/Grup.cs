/*
 * Describes a group's access rule: a priority, a name, a status text, a day and an optional start
 * and end time of day.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;

namespace Torteto.Model
{
    public class Grup
    {
        [JsonProperty(PropertyName = "oncelik")]
        public int Oncelik { get; set; }
        public bool TekKullanimlik { get; set; }
        public TimeSpan? Baslangic { get; set; }
        public TimeSpan? Bitis { get; set; }
        public bool BaslangicSaatiVar => Baslangic != null;
        /// <summary>
        /// Throws when Baslangic is null, so check BaslangicSaatiVar first; BitisSaati works the
        /// same way with Bitis.
        /// </summary>
        public TimeSpan BaslangicSaati => Baslangic.Value;
        public bool BitisSaatiVar => Bitis != null;
        public TimeSpan BitisSaati => Bitis.Value;
        public bool GirisIzniVar => Durum == "Giriş İzni Var";
        /// <summary>
        /// True for any Durum other than the exact entry-permit text, including the exit-permit
        /// text and an empty value.
        /// </summary>
        public bool GirisIzniYok => !GirisIzniVar;
        public bool CikisIzniVar => Durum == "Çıkış İzni Var";
        public bool CikisIzniYok => !CikisIzniVar;

        [JsonProperty(PropertyName = "grup_adi")]
        public string GrupAdi { get; set; } = "";
        public string Durum { get; set; } = "";
        public string Gun { get; set; } = "";
    }
}
