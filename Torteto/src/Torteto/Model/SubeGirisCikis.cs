/*
 * Holds a branch's entry and exit times for a day; either time may be absent, which GirisSaatiVar
 * and CikisSaatiVar report.
 */
using System;

namespace Torteto.Model
{
    public class SubeGirisCikis
    {
        public string SubeAdi { get; set; } = "";
        public string Gun { get; set; } = "";
        public TimeSpan? GirisSaati { get; set; } = null;
        public TimeSpan? CikisSaati { get; set; } = null;
        public bool GirisSaatiVar => GirisSaati != null;
        public bool CikisSaatiVar => CikisSaati != null;
    }
}
