// Stand-in for AForge.Video and AForge.Video.DirectShow (only the members karekod's Form1 calls).
// A camera is a sub-folder of AFORGE_KAMERALAR (default: "kameralar" beside the exe); the folder's name is the
// camera id (4th '&' part of MonikerString) and its pictures (sorted by name) are the frames, delivered in turn.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;

namespace AForge.Video
{
    public class NewFrameEventArgs : EventArgs
    {
        public NewFrameEventArgs(Bitmap frame) { Frame = frame; }
        public Bitmap Frame { get; }
    }

    public delegate void NewFrameEventHandler(object sender, NewFrameEventArgs eventArgs);
}

namespace AForge.Video.DirectShow
{
    public static class FilterCategory
    {
        public static readonly Guid VideoInputDevice = new Guid("860BB310-5D01-11D0-BD3B-00A0C911CE86");
    }

    public class FilterInfo
    {
        public FilterInfo(string name, string monikerString) { Name = name; MonikerString = monikerString; }
        public string Name { get; }
        public string MonikerString { get; }
    }

    public class FilterInfoCollection : ReadOnlyCollection<FilterInfo>
    {
        internal static string KameraKlasoru => Environment.GetEnvironmentVariable("AFORGE_KAMERALAR") is string k && k != "" ? k : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "kameralar");

        public FilterInfoCollection(Guid category) : base(category == FilterCategory.VideoInputDevice && Directory.Exists(KameraKlasoru)
            ? Directory.GetDirectories(KameraKlasoru).OrderBy(d => d).Select(d => Path.GetFileName(d))
                .Select(id => new FilterInfo(id, @"@device:pnp:\\?\usb#vid_0000&pid_0000&mi_00#6&" + id + @"&0&0000#{65e8773d-8f56-11d0-a3b9-00a0c91eb352}\global")).ToList()
            : new List<FilterInfo>()) { }
    }

    public class VideoCapabilities
    {
        internal VideoCapabilities(Size frameSize) { FrameSize = frameSize; }
        public Size FrameSize { get; }
    }

    public class VideoCaptureDevice
    {
        readonly string[] Resimler;
        Thread Akis;
        volatile bool Durdur;

        public event NewFrameEventHandler NewFrame;
        public VideoCapabilities[] VideoCapabilities { get; }
        public VideoCapabilities VideoResolution { get; set; }
        public bool IsRunning => Akis != null && Akis.IsAlive;

        public VideoCaptureDevice(string deviceMoniker)
        {
            string Klasor = Path.Combine(FilterInfoCollection.KameraKlasoru, deviceMoniker.Split('&')[3]);
            Resimler = Directory.Exists(Klasor) ? Directory.GetFiles(Klasor).Where(r => new[] { ".png", ".jpg", ".jpeg", ".bmp", ".gif" }.Contains(Path.GetExtension(r).ToLowerInvariant())).OrderBy(r => r).ToArray() : new string[0];
            VideoCapabilities = Resimler.Select(r => { using (var b = Image.FromFile(r)) return b.Size; }).Distinct().Select(s => new VideoCapabilities(s)).ToArray();
        }

        public void Start()
        {
            if (IsRunning || Resimler.Length == 0)
                return;
            Durdur = false;
            Akis = new Thread(() =>
            {
                Thread.Sleep(1000); // a camera takes a moment to open before its first frame
                // The pictures repeat from the first after the last, with a fixed 200 ms pause
                // between them, whereas a DirectShow device delivers frames at its own rate.
                for (int i = 0; !Durdur; i = (i + 1) % Resimler.Length)
                {
                    // A set VideoResolution is met here by scaling each picture, whereas AForge
                    // asks the device for that format.
                    using (var Resim = Image.FromFile(Resimler[i]))
                    using (var Kare = VideoResolution == null ? new Bitmap(Resim) : new Bitmap(Resim, VideoResolution.FrameSize))
                        NewFrame?.Invoke(this, new AForge.Video.NewFrameEventArgs(Kare));
                    Thread.Sleep(200);
                }
            }) { IsBackground = true };
            Akis.Start();
        }

        public void SignalToStop() { Durdur = true; }
    }
}
