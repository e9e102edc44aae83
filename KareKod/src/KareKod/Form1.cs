/*
 * Runs a borderless side panel for a QR-based passage terminal, in one of three modes picked by
 * the first command-line argument: show a rotating QR code, watch a camera for QR codes, or both.
 * Terminal settings come from terminal.ini beside the executable and pick the database and
 * terminal identity. A code read by the camera, or a result returned by the server poll, is passed
 * to ralrovo.exe as a new process. Camera frames arrive on a capture thread, which stores detected
 * corner points for the picture box's Paint handler to draw over the frame. A watchdog timer exits
 * the process once neither KapiKontrolTerminali.exe nor YemekhaneGecisTerminali.exe is running.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AForge.Video;
using System.Runtime.InteropServices;
using ZXing;
using ZXing.Common;
using System.Diagnostics;
using AForge.Video.DirectShow;
using System.Net.Http;
using Torteto;
using WebSocketSharp;

namespace KareKod
{
    public partial class Form1 : Form
    {
        ILog Log;
        FilterInfoCollection FilterInfoCollection;
        VideoCaptureDevice CaptureDevice;

        /// <summary>
        /// Camera key from the second argument, matched against the fourth '&amp;'-separated part
        /// of each device moniker.
        /// </summary>
        string kamera = "";
        /// <summary>
        /// Last code read by the camera; a frame only launches ralrovo.exe when its code differs
        /// from this, so a code held in view fires once.
        /// </summary>
        string qrCode = "";
        BarcodeReader Reader1;
        /// <summary>
        /// Set by the camera thread and read in pictureBox1_Paint; at most one of the two is used
        /// for drawing, with the detector box taking priority.
        /// </summary>
        ResultPoint[] resPoints1 = null;
        ResultPoint[] boundingBoxPoints1 = null;

        readonly string TerminalIniYolu;
        string[] TerminalBilgileri;

        VeritabaniServisi Veritabani;

        string KurumID = "";
        string VeritabaniYolu = "";
        string TerminalNumarasi = "0";
        string TerminalTuru { get; set; } = "KT";
        static string text = "KAREKOD BULUNDU";
        /// <summary>
        /// Measured once so Paint can size and center the label box without measuring on every
        /// repaint.
        /// </summary>
        System.Drawing.Size sizeOfText = TextRenderer.MeasureText(text, new Font("Arial", 9, FontStyle.Regular));
        SunucuServisi Sunucu;

        public Form1(string[] param)
        {
            InitializeComponent();
            
            TerminalIniYolu = Path.Combine(AppContext.BaseDirectory, "terminal.ini");
            // Returns an empty array when the file is missing, so every index below is
            // length-checked; the lines used are 0 for the database path, 1 for the terminal
            // number and 3 for the terminal type.
            TerminalBilgileri = TerminalIniDosyasiniOku();
            if (TerminalBilgileri.Length > 0)
                VeritabaniYolu = TerminalBilgileri.First();
            
            if(TerminalBilgileri.Length > 1)
                TerminalNumarasi = TerminalBilgileri[1].Replace("\"","");

            Log = new LogRALROVO(AppContext.BaseDirectory); 
            Log.LogTut("Uygulama başladı: karekod.exe " + String.Join(" ", param));

            // The type is forced to BP while YemekhaneGecisTerminali.exe runs; otherwise the ini
            // value wins, with KT as the fallback.
            if (ProgramCalisiyormu("YemekhaneGecisTerminali.exe"))
            {
                TerminalTuru = "BP";
            }
            else
            {
                TerminalTuru = TerminalBilgileri.Length > 3 ? TerminalBilgileri[3] : "KT";
            }

            string DBPath = VeritabaniYolu != "" ? Path.GetDirectoryName(VeritabaniYolu) : "";
            // For a UNC database path the host is cut out between the leading double backslash and
            // the next backslash, e.g. \\srv\db gives IndexOf = 5 and Substring(2, 3) = "srv"; a
            // local path uses localhost. The database name also depends on the terminal type.
            Veritabani = new VeritabaniServisi(DBPath.Contains("\\\\") ? DBPath.Substring(2, DBPath.IndexOf("\\", 2)-2) : "localhost", TerminalTuru == "BP" ? "vtkartligecis" : Ayarlar.VeritabaniAdi, Ayarlar.VeritabaniKullaniciAdi, Ayarlar.VeritabaniSifre, DBPath) { TerminalNo = TerminalNumarasi };
            
            KurumID = Veritabani.KurumID();
            // The constructor blocks here, retrying every 5 seconds, until the database returns a
            // non-empty value, so the form does not appear before that.
            while (KurumID == "")
            {
                System.Threading.Thread.Sleep(5000);
                KurumID = Veritabani.KurumID();
            }

            Sunucu = new SunucuServisi(Ayarlar.SQLPHPURL, new KriptoServisi(Ayarlar.SifrelemeAnahtari)) { Log = Log };
            Sunucu.SoketApiAktif = Sunucu.WebSoketAPIAktif();

            if (param == null || param.Length == 0)
            {
                labelKamera1Hata.Visible = true;
                labelKamera1Hata.Text = "Kamera bulunamadı!";
                Log.LogTut("Parametre yok!");
                Veritabani.HatalariGuncelle("Parametre yok");
                return;
            }
            else if (param.Length >= 1)
            {
                // Mode e starts both the QR display and the camera.
                if (param[0] == "e") // normal geçiş, karekod gösterip kamera dinleme
                {
                    if (param.Length >= 2)
                    {
                        kamera = param[1];
                    }
                    timerQROlustur.Enabled = true;
                    timerQRDinle.Enabled = true;
                    // Called directly so a QR code is shown at once instead of after the first
                    // 20-second tick.
                    timerQROlustur_Tick(null, null);
                    KameraAc();
                }
                else if (param[0] == "kq") // sadece kamera göster
                {
                    if (param.Length >= 2)
                    {
                        kamera = param[1];
                    }
                    pictureBoxQR.Visible = false;
                    KameraAc();
                }
                else if (param[0] == "dq")
                {
                    pictureBox1.Visible = false;
                    timerQROlustur.Enabled = true;
                    timerQRDinle.Enabled = true;
                    timerQROlustur_Tick(null, null);
                }
            }

            // Not reached when no argument is given, so in that case the watchdog never closes the
            // form.
            timerKapiProgramKontrol.Enabled = true;
        }

        /// <summary>
        /// Opens the first video input device whose moniker matches the camera key and feeds its
        /// frames to Kamera1_NewFrame.
        /// </summary>
        void KameraAc()
        {
            try
            {
                FilterInfoCollection = new FilterInfoCollection(FilterCategory.VideoInputDevice);
                for (int i = 0; i < FilterInfoCollection.Count; i++)
                {
                    var monikerParcalari = FilterInfoCollection[i].MonikerString.Split('&');
                    // The moniker part must have at least 3 characters and match the key exactly
                    // or after being uppercased, so the key should be given in upper case.
                    if (monikerParcalari.Length > 3 && monikerParcalari[3].Length >= 3 && (monikerParcalari[3].ToUpper() == kamera || monikerParcalari[3] == kamera))
                    {
                        CaptureDevice = new VideoCaptureDevice(FilterInfoCollection[i].MonikerString);
                        CaptureDevice.NewFrame += Kamera1_NewFrame;

                        if (CaptureDevice.VideoCapabilities.Length > 0)
                        {
                            for (int j = 0; j < CaptureDevice.VideoCapabilities.Length; j++)
                            {
                                // Uses 320x240 when the device offers it; otherwise the device's
                                // default resolution stays in effect.
                                if (CaptureDevice.VideoCapabilities[j].FrameSize.Width == 320 && CaptureDevice.VideoCapabilities[j].FrameSize.Height == 240)
                                {
                                    CaptureDevice.VideoResolution = CaptureDevice.VideoCapabilities[j];
                                    break;
                                }
                            }
                        }

                        // The reader is only created when a device matches, and the frame handler
                        // needs it.
                        Reader1 = new BarcodeReader();
                        CaptureDevice.Start();
                    }
                }

                if (CaptureDevice == null)
                {
                    Log.LogTut("Kamera bulunamadı: ");
                    labelKamera1Hata.Visible = true;
                    Veritabani.HatalariGuncelle("Kamera [" + kamera + "] bağlı değil");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("KameraAc hata: " + ex.Message);
                Log.LogTut("Kamera hatası: " + ex.Message);
            }
        }

        /// <summary>
        /// Runs on the capture thread for every frame. It decodes a QR code, records its corner
        /// points for drawing, starts ralrovo.exe for a new code and hands the frame to the UI.
        /// </summary>
        private void Kamera1_NewFrame(object sender, AForge.Video.NewFrameEventArgs eventArgs)
        {
            try
            {
                // The frame is cloned because it only stays valid while this handler runs; the
                // clone becomes the displayed image.
                System.Drawing.Bitmap bitmap = (System.Drawing.Bitmap)eventArgs.Frame.Clone();
                LuminanceSource source = new BitmapLuminanceSource(bitmap);
                ZXing.Common.HybridBinarizer binarizer = new ZXing.Common.HybridBinarizer(source);
                ZXing.Common.BitMatrix bitMatrix = binarizer.BlackMatrix;

                var detector = ZXing.Common.Detector.WhiteRectangleDetector.Create(bitMatrix);

                ResultPoint[] corners = detector.detect();
                var result = Reader1.Decode(bitmap);

                // A frame without a code clears both point sets, so the overlay disappears on the
                // next paint.
                if (result == null)
                {
                    boundingBoxPoints1 = null;
                    resPoints1 = null;
                }
                else
                {
                    if (corners != null)
                        boundingBoxPoints1 = corners;
                    else
                        resPoints1 = result.ResultPoints;

                    string okunanKod = result.ToString().Trim();

                    // qrCode is not reset when a frame has no code, so the same code scanned again
                    // later is ignored until a different one is read.
                    if (okunanKod != qrCode)
                    {
                        qrCode = okunanKod;

                        Console.WriteLine("kamera1 " + okunanKod);
                        Log.LogTut("kamera1 karekod okundu: " + qrCode);
                        using (Process process = new Process())
                        {
                            process.StartInfo.UseShellExecute = false;
                            process.StartInfo.CreateNoWindow = true;

                            process.StartInfo.FileName = Path.Combine(AppContext.BaseDirectory, "ralrovo.exe");
                            // Both values are quoted for the Windows command line so spaces or
                            // quotes in the code stay inside a single argument.
                            process.StartInfo.Arguments = "karekod " + KomutSatiriArgumani(okunanKod) + " " + KomutSatiriArgumani(kamera.ToUpper());
                            process.Start();
                        }
                    }
                }

                // Swaps the image on the UI thread and disposes the previous frame only after the
                // new one is in place, so the picture box never holds a disposed bitmap.
                Invoke(new Action(() =>
                {
                    var eski = pictureBox1.Image;
                    pictureBox1.Image = bitmap;
                    eski?.Dispose();
                    pictureBox1.Invalidate();
                }));

            }
            catch (Exception ex)
            {
                Log.LogTut("karekod.exe Kamera1_NewFrame hata oluştu: " + ex.ToString());
            }

        }

        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            Log.LogTut("karekod.exe kapanıyor...");
            try
            {
                // SignalToStop only asks the capture thread to finish and does not wait for it.
                if (CaptureDevice != null)
                {
                    if (CaptureDevice.IsRunning)
                    {
                        CaptureDevice.SignalToStop();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.LogTut("karekod.exe kapanırken hata oluştu: " + ex.ToString());
            }

        }

        private void Form1_KeyDown(object sender, KeyEventArgs e)
        {
            // Q closes the process directly, since the borderless form has no close button.
            if (e.KeyValue == (int)Keys.Q)
            {
                Log.LogTut("karekod.exe kullanıcı tarafından kapatılıyor...");
                Environment.Exit(0);
            }
        }

        /// <summary>
        /// Draws a box and a "KAREKOD BULUNDU" label over the camera frame using the last corner
        /// points from the capture thread.
        /// </summary>
        private void pictureBox1_Paint(object sender, PaintEventArgs e)
        {
            try
            {
                Rectangle rect = new Rectangle();
                if (boundingBoxPoints1 != null)
                {
                    // The rectangle is only used to place the label; the blue outline is the
                    // polygon drawn from the four detector points.
                    rect = new Rectangle((int)boundingBoxPoints1[0].X, (int)boundingBoxPoints1[0].Y, (int)(boundingBoxPoints1[2].X - boundingBoxPoints1[1].X), (int)(boundingBoxPoints1[1].Y - boundingBoxPoints1[0].Y));
                    PointF[] boundingPoints = new PointF[boundingBoxPoints1.Length];
                    boundingPoints[0].X = boundingBoxPoints1[0].X;
                    boundingPoints[0].Y = boundingBoxPoints1[0].Y;
                    boundingPoints[1].X = boundingBoxPoints1[1].X;
                    boundingPoints[1].Y = boundingBoxPoints1[1].Y;
                    boundingPoints[2].X = boundingBoxPoints1[3].X;
                    boundingPoints[2].Y = boundingBoxPoints1[3].Y;
                    boundingPoints[3].X = boundingBoxPoints1[2].X;
                    boundingPoints[3].Y = boundingBoxPoints1[2].Y;

                    using (var kalem = new Pen(Brushes.Blue, 3)) e.Graphics.DrawPolygon(kalem, boundingPoints);
                }
                else if (resPoints1 != null)
                {
                    // With decoder points alone the rectangle is built from points 0, 1 and 2, and
                    // fewer than three points leave it empty, so nothing is drawn.
                    if (resPoints1.Length >= 3)
                        rect = new Rectangle((int)(resPoints1[1].X), (int)(resPoints1[1].Y), (int)Math.Abs((resPoints1[2].X) - (int)(resPoints1[1].X)), (int)Math.Abs((resPoints1[2].Y) - (int)(resPoints1[0].Y)));
                }

                // A zero width means no code was found, so no label is drawn.
                if (rect.Width != 0)
                {
                    PointF qrPoint = new PointF(rect.X, rect.Y);
                    // Puts the label just above the box and centers it over the box. For example,
                    // text 110 wide over a box 80 wide moves it 15 pixels left.
                    qrPoint.Y -= sizeOfText.Height + 1;
                    qrPoint.X -= (sizeOfText.Width - rect.Width) / 2;
                    Rectangle textRect = new Rectangle(new Point((int)qrPoint.X, (int)qrPoint.Y), sizeOfText);

                    e.Graphics.FillRectangle(Brushes.Aqua, textRect);
                    using (var yazi = new Font("Arial", 9, FontStyle.Regular)) e.Graphics.DrawString(text, yazi, Brushes.Blue, new Point(textRect.X + 2, textRect.Y));

                }
            }
            catch (Exception ex)
            {
                Log.LogTut("pictureBox1_Paint hata: " + ex.Message);
            }
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            // Formun yüksekliğini ekrana göre ayarla
            this.Height = Screen.PrimaryScreen.Bounds.Size.Height;
            // Formu sağ üst ekrana yönlendir
            Location = new Point(Screen.PrimaryScreen.Bounds.Width - this.Width, 0);

            // pictureBox1 is docked to the bottom, so this puts the error label 50 pixels below
            // the top of the camera area after the height change.
            labelKamera1Hata.Location = new Point(labelKamera1Hata.Left, this.Height - pictureBox1.Height + 50);
        }

        /// <summary>
        /// Builds a new QR image every 20 seconds. A fresh GUID and the current time make each
        /// payload different, and the payload is encrypted before encoding.
        /// </summary>
        private void timerQROlustur_Tick(object sender, EventArgs e)
        {
            try
            {
                var guid = Guid.NewGuid();

                var writer = new ZXing.BarcodeWriter { Format = ZXing.BarcodeFormat.QR_CODE };
                // Space-separated fields: the 32-hex-digit GUID without dashes, the institution id
                // or "0", terminal number, terminal type, and time as dd.MM.yyyy HH:mm:ss.
                var stringToEncode = guid.ToString().Replace("-", "") + " " + (KurumID == "" ? "0" : KurumID) + " " + TerminalNumarasi + " " + TerminalTuru + " " + DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss");

                ZXing.Common.BitMatrix bitMatrix = writer.Encode(Sifreleme.QRSifrele(stringToEncode));

                // Each module becomes a 3x3 pixel block, so a 25x25 matrix gives a 75x75 bitmap.
                var multiple = 3;
                System.Drawing.Bitmap bitmap = new Bitmap(bitMatrix.Width * multiple, bitMatrix.Height * multiple);
                for (int x = 0; x < bitMatrix.Height; x++)
                {
                    for (int y = 0; y < bitMatrix.Width; y++)
                    {
                        var color = bitMatrix[x, y] ? Color.Black : Color.White;
                        for (int i = 0; i < multiple; i++)
                            for (int j = 0; j < multiple; j++)
                                bitmap.SetPixel(x * multiple + i, y * multiple + j, color);
                    }
                }

                // The old image is disposed only after the new one is assigned, so the picture box
                // never paints a disposed bitmap.
                var eski = pictureBoxQR.Image;
                pictureBoxQR.Image = bitmap;
                eski?.Dispose();
            }
            catch (Exception ex)
            {
                Console.WriteLine("QR oluştur hata: " + ex.Message);
                Log.LogTut("QR oluştur hata: " + ex.Message);     
            }

        }

        /// <summary>
        /// Reads terminal.ini with sharing allowed, so it can be read while another process has it
        /// open for writing.
        /// </summary>
        string[] TerminalIniDosyasiniOku()
        {
            List<string> satirlar = new List<string>();
            if (File.Exists(TerminalIniYolu))
            {
                try
                {
                    using (FileStream fileStream = new FileStream(TerminalIniYolu, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        using (StreamReader sr = new StreamReader(fileStream))
                        {
                            while (!sr.EndOfStream)
                            {
                                string satir = sr.ReadLine();
                                // Empty lines are skipped, so a blank line moves later values to
                                // lower indexes.
                                if (satir != null && satir.Length > 0)
                                {
                                    // Only one leading and one trailing double quote are removed;
                                    // inner quotes stay.
                                    if (satir.StartsWith("\""))
                                        satir = satir.Substring(1);

                                    if (satir.EndsWith("\""))
                                        satir = satir.Substring(0, satir.Length - 1);

                                    satirlar.Add(satir);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Lines read before an error are kept and returned.
                    Log.LogTut("Terminal.ini dosyasından bir satır okunamadı " + ex.ToString());
                }
            }

            return satirlar.ToArray();
        }

        /// <summary>
        /// Polls the server every 2 seconds; a non-empty answer is passed to ralrovo.exe as it
        /// stands, without quoting.
        /// </summary>
        private void timerQRDinle_Tick(object sender, EventArgs e)
        {
            string sonuc = "";
            try
            {
                sonuc = Sunucu.KarekodGecisKontrol(KurumID, TerminalNumarasi, TerminalTuru);
            }
            catch (Exception ex)
            {
                Log.LogTut("timerQRDinle hata oluştu " + ex.ToString());
            }

            if (sonuc != "")
            {
                using (Process process = new Process())
                {
                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.CreateNoWindow = true;

                    process.StartInfo.FileName = Path.Combine(AppContext.BaseDirectory, "ralrovo.exe");
                    process.StartInfo.Arguments = "karekod " + sonuc;
                    process.Start();
                }
            }
        }

        /// <summary>
        /// The extension is stripped because GetProcessesByName matches process names without
        /// ".exe".
        /// </summary>
        bool ProgramCalisiyormu(string ProgramIsmi)  => Process.GetProcessesByName(Path.GetFileNameWithoutExtension(ProgramIsmi)).Length > 0;

        /// <summary>
        /// Quotes a value for Windows argument parsing. Backslashes are counted and written out
        /// only when the next character is known. Before a quote they are doubled plus one more to
        /// escape it, and at the end they are doubled so the closing quote stays a quote. For
        /// example, a\"b becomes "a\\\"b", and c:\d\ becomes "c:\d\\". A null value gives "".
        /// </summary>
        private static string KomutSatiriArgumani(string deger)
        {
            var sb = new System.Text.StringBuilder("\"");
            int tersBolu = 0;
            foreach (char c in deger ?? "")
            {
                if (c == '\\')
                {
                    tersBolu++;
                    continue;
                }
                if (c == '"')
                    sb.Append('\\', tersBolu * 2 + 1);
                else
                    sb.Append('\\', tersBolu);
                sb.Append(c);
                tersBolu = 0;
            }
            sb.Append('\\', tersBolu * 2);
            sb.Append('"');
            return sb.ToString();
        }

        /// <summary>
        /// Runs every 5 seconds and exits when neither terminal program is running.
        /// </summary>
        private void timerKapiProgramKontrol_Tick(object sender, EventArgs e)
        {
            if (!ProgramCalisiyormu("KapiKontrolTerminali.exe") && !ProgramCalisiyormu("YemekhaneGecisTerminali.exe"))
            {
                Log.LogTut("KapiKontrolTerminali.exe veya YemekhaneGecisTerminali.exe çalışmıyor. karekod.exe kapatılıyor...");
                Environment.Exit(0);
            }
        }
    }
}
