/*
 * Takes one photo of a passage from an RTSP camera and saves it as a JPEG named after the time,
 * record number and direction. Calistir checks the camera settings for the direction. ResimCek
 * then grabs and resizes a frame, YuzleriBulaniklastir optionally blurs detected faces, and
 * BilgileriYaz stamps the time and direction. Each later step reads the file from disk and
 * overwrites it, so they run in this order on the path ResimCek returns. The file name is built
 * the same way as the one HareketResmiIstegiKontrolEt looks for when the server asks for a photo.
 */
using Newtonsoft.Json;
using OpenCvSharp;
using OpenCvSharp.Extensions;
using RALROVO.Torteto;
using Torteto;
using Torteto.Model;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;

namespace RALROVO.Komut
{
    internal class HareketResmiCek : Komut
    {
        public HareketResmiCek(string kayitNo, DateTime hareketZamani, GirisCikisTuru hareketTuru, string hareketResimKlasoru, TerminalAyarlari terminalAyarlari)
        {

            KayitNo = kayitNo;
            HareketZamani = hareketZamani;
            HareketResimKlasoru = hareketResimKlasoru;
            TerminalAyarlari = terminalAyarlari;
            HareketTuru = hareketTuru;
        }

        public string KayitNo { get; }
        public DateTime HareketZamani { get; }
        public GirisCikisTuru HareketTuru { get; }
        public string HareketResimKlasoru { get; }
        public TerminalAyarlari TerminalAyarlari { get; }
        public override void Calistir()
        {
            // The folder is created only when the camera feature is on; a failure to create it
            // ends the command before any capture.
            if (TerminalAyarlari.HareketKamerasi.Aktif && !Directory.Exists(HareketResimKlasoru))
            {
                try
                {
                    Directory.CreateDirectory(HareketResimKlasoru);
                }
                catch (Exception ex)
                {
                    LogTut("Hareket resim klasörü oluşturulamadı [" + HareketResimKlasoru + "]", ex);
                    return;
                }
            }

            // Each direction needs its own camera switch on: a Giris with the entry camera off, or
            // a Cikis with the exit camera off, stops here.
            if (HareketTuru == GirisCikisTuru.Giris)
            {
                if (!TerminalAyarlari.HareketKamerasi.GirisKamerasiAktif)
                {
                    LogTut("Giriş kamerası aktif değil");
                    return;
                }
            }
            if (HareketTuru == GirisCikisTuru.Cikis)
            {
                if (!TerminalAyarlari.HareketKamerasi.CikisKamerasiAktif)
                {
                    LogTut("Çıkış kamerası aktif değil");
                    return;
                }
            }

            string hareketResimYolu = null;
            try
            {
                // Name example: KayitNo "42" on entry gives yyyyMMdd_HHmmss_42_1.jpg in the
                // folder, and on exit ..._42_2.jpg. Any direction other than Giris uses the exit
                // camera and suffix 2.
                hareketResimYolu = ResimCek(HareketTuru == GirisCikisTuru.Giris ? TerminalAyarlari.HareketKamerasi.GirisKamerasi : TerminalAyarlari.HareketKamerasi.CikisKamerasi, Path.Combine(HareketResimKlasoru, $"{HareketZamani.ToString("yyyyMMdd_HHmmss")}_{KayitNo}_{(HareketTuru == GirisCikisTuru.Giris ? 1 : 2)}.jpg"));
            }
            catch (Exception ex)
            {
                LogTut("Hareket resmi çekilemedi", ex);
                return;
            }

            // ResimCek returns null when the stream does not open or no frame is read; nothing
            // further is done then.
            if (hareketResimYolu.NullIfWhiteSpace() == null)
            {
                return;
            }

            // Blurring runs before the text stamp, so the stamp itself is never blurred.
            if (TerminalAyarlari.HareketKamerasi.ResmiBulaniklastir)
            {
                YuzleriBulaniklastir(hareketResimYolu); 
            }

            BilgileriYaz(hareketResimYolu, HareketTuru);
        }

        /// <summary>
        /// Writes the current clock time, not HareketZamani, followed by CIKIS for Cikis and GIRIS
        /// for everything else. The text sits 50 pixels in from the left and up from the bottom,
        /// and the file is then saved over the same path with the default JPEG quality.
        /// </summary>
        private void BilgileriYaz(string hareketResimYolu, GirisCikisTuru HareketTuru)
        {
            using (Mat src = Cv2.ImRead(hareketResimYolu, ImreadModes.Color))
            {
                Cv2.PutText(src, $"{DateTime.Now:dd.MM.yyyy HH:mm:ss} {(HareketTuru == GirisCikisTuru.Cikis ? "CIKIS" : "GIRIS")}", new OpenCvSharp.Point(50, src.Height - 50), HersheyFonts.HersheySimplex, 1, new Scalar(0, 255, 68), 2);
                using (var bitmap = BitmapConverter.ToBitmap(src)) bitmap.Save(hareketResimYolu, System.Drawing.Imaging.ImageFormat.Jpeg);
            }
        }

        /// <summary>
        /// Faces are searched on a grayscale copy using the frontal face cascade from the cascade
        /// folder under the application directory, with scale step 1.3 and at least 5 neighbours.
        /// Each face gets a thin gray outline and a 25 by 25 Gaussian blur copied back into place.
        /// The file is saved after each face; with no faces it is left unchanged.
        /// </summary>
        private void YuzleriBulaniklastir(string hareketResimYolu)
        {
            using (Mat src = Cv2.ImRead(hareketResimYolu, ImreadModes.Color))
            {
                using (CascadeClassifier cascade = new CascadeClassifier())
                {

                    cascade.Load(Path.Combine(AppContext.BaseDirectory, "cascade", "frontalface_default.xml"));

                    using (var gray = new Mat())
                    {
                        Cv2.CvtColor(src, gray, ColorConversionCodes.BGR2GRAY);

                        var faces = cascade.DetectMultiScale(gray, 1.3, 5);

                        foreach (var rect in faces)
                        {
                            Cv2.Rectangle(src, rect, Scalar.Gray, 1, LineTypes.Link8);

                            using (Mat faceROI = new Mat(src, new Range(rect.Top, rect.Top + rect.Width), new Range(rect.Left, rect.Left + rect.Height)))
                            using (Mat blurredFace = new Mat())
                            {
                                Cv2.GaussianBlur(faceROI, blurredFace, new OpenCvSharp.Size(25, 25), 30);

                                src[rect] = blurredFace;
                                using (var bitmap = BitmapConverter.ToBitmap(src)) bitmap.Save(hareketResimYolu, System.Drawing.Imaging.ImageFormat.Jpeg);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Opens the camera's /h264 RTSP stream through FFMPEG, with the user name and password in
        /// the URL, and reads a single frame. It scales the frame to 1024 pixels wide, keeping the
        /// aspect ratio, and saves it as JPEG at quality 50. It returns the path on success and
        /// null when the stream does not open or the read fails.
        /// </summary>
        private string ResimCek(HareketKamerasi KameraAyarlari, string ResimYolu)
        {
            // Opening and reading are each limited to 5000 ms, so an unreachable camera fails
            // after about 5 seconds instead of blocking.
            int[] liste = new int[4] { 53 /* OpenTimeoutMsec */, 5000, 54 /* ReadTimeoutMsec */, 5000 };
            using (var videoCapture = new VideoCapture($"rtsp://{KameraAyarlari.KullaniciAdi}:{KameraAyarlari.Sifre}@{KameraAyarlari.IP}:{KameraAyarlari.Port}/h264", VideoCaptureAPIs.FFMPEG, liste))
            {
                if (!videoCapture.IsOpened())
                {
                    LogTut("Resim çekmek için hareket kamerası açılamadı");
                    videoCapture?.Dispose();
                    return null;
                }
                
                Mat frame = new Mat();
                if (videoCapture.Read(frame))
                {
                    // The height uses integer math: a 1920x1080 frame becomes 1024x576, and so
                    // does 1280x720. The using disposes the original frame once the resized copy
                    // replaces it.
                    using (Mat ham = frame) frame = ham.Resize(new OpenCvSharp.Size(1024, ham.Height * 1024 / ham.Width));
                    
                    Bitmap bitmap = BitmapConverter.ToBitmap(frame);
                    var jpegCodec = ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == ImageFormat.Jpeg.Guid);
                    var jpegEncodeParams = new EncoderParameters { Param = new[] { new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, 50L) } };
                    bitmap.Save(ResimYolu, jpegCodec, jpegEncodeParams);
                   
                    bitmap?.Dispose();
                    frame?.Dispose();
                    videoCapture?.Dispose();
                    jpegEncodeParams?.Dispose();
                    return ResimYolu;
                }
                else
                {
                    LogTut("Kamera okunamadı");
                    frame?.Dispose();
                    videoCapture?.Dispose();
                    return null;
                }
            }
        }
    }
}
