namespace KareKod
{
    partial class Form1
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.labelKamera1Hata = new System.Windows.Forms.Label();
            this.timerQROlustur = new System.Windows.Forms.Timer(this.components);
            this.pictureBoxQR = new System.Windows.Forms.PictureBox();
            this.picKamera2 = new System.Windows.Forms.PictureBox();
            this.picKamera1 = new System.Windows.Forms.PictureBox();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.timerQROku = new System.Windows.Forms.Timer(this.components);
            this.label4 = new System.Windows.Forms.Label();
            this.timerQRDinle = new System.Windows.Forms.Timer(this.components);
            this.timerKapiProgramKontrol = new System.Windows.Forms.Timer(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxQR)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picKamera2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picKamera1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // labelKamera1Hata
            // 
            this.labelKamera1Hata.BackColor = System.Drawing.Color.WhiteSmoke;
            this.labelKamera1Hata.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(162)));
            this.labelKamera1Hata.ForeColor = System.Drawing.Color.Red;
            this.labelKamera1Hata.Location = new System.Drawing.Point(61, 531);
            this.labelKamera1Hata.Name = "labelKamera1Hata";
            this.labelKamera1Hata.Size = new System.Drawing.Size(192, 33);
            this.labelKamera1Hata.TabIndex = 6;
            this.labelKamera1Hata.Text = "Kamera bulunamadı!";
            this.labelKamera1Hata.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.labelKamera1Hata.Visible = false;
            // 
            // timerQROlustur
            // 
            this.timerQROlustur.Interval = 20000;
            this.timerQROlustur.Tick += new System.EventHandler(this.timerQROlustur_Tick);
            // 
            // pictureBoxQR
            // 
            this.pictureBoxQR.Dock = System.Windows.Forms.DockStyle.Top;
            this.pictureBoxQR.Location = new System.Drawing.Point(0, 187);
            this.pictureBoxQR.Name = "pictureBoxQR";
            this.pictureBoxQR.Size = new System.Drawing.Size(323, 206);
            this.pictureBoxQR.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.pictureBoxQR.TabIndex = 13;
            this.pictureBoxQR.TabStop = false;
            // 
            // picKamera2
            // 
            this.picKamera2.Location = new System.Drawing.Point(301, 399);
            this.picKamera2.Name = "picKamera2";
            this.picKamera2.Size = new System.Drawing.Size(10, 10);
            this.picKamera2.TabIndex = 12;
            this.picKamera2.TabStop = false;
            // 
            // picKamera1
            // 
            this.picKamera1.Location = new System.Drawing.Point(275, 399);
            this.picKamera1.Name = "picKamera1";
            this.picKamera1.Size = new System.Drawing.Size(10, 10);
            this.picKamera1.TabIndex = 8;
            this.picKamera1.TabStop = false;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pictureBox1.Location = new System.Drawing.Point(0, 423);
            this.pictureBox1.Margin = new System.Windows.Forms.Padding(0);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(323, 271);
            this.pictureBox1.TabIndex = 7;
            this.pictureBox1.TabStop = false;
            this.pictureBox1.Paint += new System.Windows.Forms.PaintEventHandler(this.pictureBox1_Paint);
            // 
            // timerQROku
            // 
            this.timerQROku.Interval = 500;
            // 
            // label4
            // 
            this.label4.Dock = System.Windows.Forms.DockStyle.Top;
            this.label4.Font = new System.Drawing.Font("Microsoft Sans Serif", 15.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(162)));
            this.label4.ForeColor = System.Drawing.Color.Red;
            this.label4.Location = new System.Drawing.Point(0, 0);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(323, 187);
            this.label4.TabIndex = 17;
            this.label4.Text = "Geçiş için QR kodu telefonunuzun kamerasından okutun VEYA QR Kod Okuyucuya uygula" +
    "manızdaki QR kodu okutun.";
            this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // timerQRDinle
            // 
            this.timerQRDinle.Interval = 2000;
            this.timerQRDinle.Tick += new System.EventHandler(this.timerQRDinle_Tick);
            // 
            // timerKapiProgramKontrol
            // 
            this.timerKapiProgramKontrol.Interval = 5000;
            this.timerKapiProgramKontrol.Tick += new System.EventHandler(this.timerKapiProgramKontrol_Tick);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            this.ClientSize = new System.Drawing.Size(323, 694);
            this.Controls.Add(this.pictureBoxQR);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.labelKamera1Hata);
            this.Controls.Add(this.picKamera2);
            this.Controls.Add(this.picKamera1);
            this.Controls.Add(this.pictureBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "Form1";
            this.ShowInTaskbar = false;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form1_FormClosing);
            this.Load += new System.EventHandler(this.Form1_Load);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Form1_KeyDown);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxQR)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picKamera2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picKamera1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Label labelKamera1Hata;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.PictureBox picKamera1;
        private System.Windows.Forms.PictureBox picKamera2;
        private System.Windows.Forms.PictureBox pictureBoxQR;
        private System.Windows.Forms.Timer timerQROlustur;
        private System.Windows.Forms.Timer timerQROku;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Timer timerQRDinle;
        private System.Windows.Forms.Timer timerKapiProgramKontrol;
    }
}
