/*
 * Shows a borderless splash form on its own STA thread with its own message loop, while the
 * calling thread goes on starting the application. ShowSplashScreen stores the licence text, load
 * text and start time in static fields, starts that thread and blocks until ShowForm has built the
 * form. Other threads then push text through StatusText and finally call CloseForm or set
 * WorkDone. A 50 ms timer waits until the minimum display time has passed and work is done, then
 * fades the form out and closes it, and a click anywhere closes it once work is done.
 */
namespace TranslationEditor3
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Threading;
    using System.Windows.Forms;

    using Telvinia.Globalization;

    /// <summary>
    /// frmSplash zeigt das SplashScreen mit Logo und Version an
    /// </summary>
    public class frmSplash : Form
    {
        /// <summary>
        /// TIMER_INTERVAL ist die Zeitabstand in Milisekunden des Periodizität des ProgressBar
        /// </summary>
        private const int TIMER_INTERVAL = 50;

        private IContainer components;
        private PictureBox picLogoBig;
        private PictureBox picLogoSmall;
        private Panel pnlMain;
        private Label lblProductLicense;
        private Label lblLicense;
        private Label lblRuler;
        private Label lblTELVINIA;
        private Label lblLoad;
        private ProgressBar progressBar;

        /// <summary>
        /// These statics are written by the calling thread in ShowSplashScreen and read on the
        /// splash thread; m_duration is the minimum display time in seconds.
        /// </summary>
        private static string m_license;
        private static int m_duration;
        private static string m_loadstring;
        private static DateTime m_start;

        private System.Windows.Forms.Timer timer1 = new System.Windows.Forms.Timer();
        /// <summary>
        /// Subtracted from Opacity on each 50 ms tick, so a full fade from 1.0 takes ten ticks,
        /// about half a second.
        /// </summary>
        private double m_dblOpacityDecrement = 0.1;

        /// <summary>
        /// Der statische Variable m_workdone gibt an, ob die SplashScreen von der anderen Applikationsteil geschlossen kann.
        /// </summary>
        private static bool m_workdone = false;
        /// <summary>
        /// ShowForm sets this once the form is constructed, which releases ShowSplashScreen with
        /// ms_frmSplash already assigned; this happens before Application.Run starts the message
        /// loop.
        /// </summary>
        private static AutoResetEvent m_formshown = new AutoResetEvent(false);      // Controls thread's flow
        private static frmSplash ms_frmSplash = null;       // Keep a static member variable for the form
        private static Thread ms_oThread = null;            // explizite Thread für die Show() Funktion des frmSplashScreen-Klasse

        /// <summary>
        /// frmSplash zeigt das SplashScreen mit Logo und Version an
        /// </summary>
        public frmSplash(string license)
        {
            InitializeComponent();

            LanguageTexts.DefaultTexts.LocalizeControls(this, this.Name);

            // The load text and the marquee bar are shown or hidden together, and an empty load
            // string hides both.
            if (m_loadstring != "")
            {
                lblLoad.Text = m_loadstring;
                this.progressBar.Visible = this.lblLoad.Visible = true;
            }
            else
                this.lblLoad.Visible = this.progressBar.Visible = false;

            // Hooks the click handler onto the form and every control inside it, so the whole
            // window acts as one click target.
            ConnectClick(this);

            TopMost = true;
            // An empty licence leaves the label with its designer text, which is empty.
            if (license != "")
                this.lblLicense.Text = license;
            this.Opacity = 1.00;
            timer1.Tick += new EventHandler(timer1_Tick);
            timer1.Interval = TIMER_INTERVAL;
            timer1.Start();

        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.picLogoBig = new PictureBox();
            this.picLogoSmall = new PictureBox();
            this.pnlMain = new Panel();
            this.progressBar = new ProgressBar();
            this.lblLoad = new Label();
            this.lblTELVINIA = new Label();
            this.lblLicense = new Label();
            this.lblRuler = new Label();
            this.lblProductLicense = new Label();
            ((ISupportInitialize)this.picLogoBig).BeginInit();
            ((ISupportInitialize)this.picLogoSmall).BeginInit();
            this.pnlMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // picLogoBig
            // 
            this.picLogoBig.BorderStyle = BorderStyle.FixedSingle;
            this.picLogoBig.Image = Resources.Properties.Resources.ImageTELogo;
            this.picLogoBig.Location = new Point(-1, -1);
            this.picLogoBig.Name = "picLogoBig";
            this.picLogoBig.Size = new Size(384, 64);
            this.picLogoBig.TabIndex = 0;
            this.picLogoBig.TabStop = false;
            // 
            // picLogoSmall
            // 
            this.picLogoSmall.Image = Resources.Properties.Resources.ImageTELogo32x32;
            this.picLogoSmall.Location = new Point(56, 112);
            this.picLogoSmall.Name = "picLogoSmall";
            this.picLogoSmall.Size = new Size(32, 32);
            this.picLogoSmall.TabIndex = 1;
            this.picLogoSmall.TabStop = false;
            // 
            // pnlMain
            // 
            this.pnlMain.BorderStyle = BorderStyle.FixedSingle;
            this.pnlMain.Controls.Add(this.progressBar);
            this.pnlMain.Controls.Add(this.lblLoad);
            this.pnlMain.Controls.Add(this.lblTELVINIA);
            this.pnlMain.Controls.Add(this.lblLicense);
            this.pnlMain.Controls.Add(this.lblRuler);
            this.pnlMain.Controls.Add(this.lblProductLicense);
            this.pnlMain.Controls.Add(this.picLogoBig);
            this.pnlMain.Dock = DockStyle.Fill;
            this.pnlMain.Location = new Point(0, 0);
            this.pnlMain.Name = "pnlMain";
            this.pnlMain.Size = new Size(384, 298);
            this.pnlMain.TabIndex = 2;
            // 
            // progressBar
            // 
            this.progressBar.Location = new Point(145, 247);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new Size(189, 23);
            this.progressBar.Style = ProgressBarStyle.Marquee;
            this.progressBar.TabIndex = 6;
            this.progressBar.Value = 50;
            // 
            // lblLoad
            // 
            this.lblLoad.AutoSize = true;
            this.lblLoad.Location = new Point(52, 253);
            this.lblLoad.Name = "lblLoad";
            this.lblLoad.Size = new Size(54, 13);
            this.lblLoad.TabIndex = 5;
            this.lblLoad.Text = "Loading...";
            // 
            // lblTELVINIA
            // 
            this.lblTELVINIA.AutoSize = true;
            this.lblTELVINIA.Location = new Point(52, 279);
            this.lblTELVINIA.Name = "lblTELVINIA";
            this.lblTELVINIA.Size = new Size(178, 13);
            this.lblTELVINIA.TabIndex = 4;
            this.lblTELVINIA.Text = "Copyright (c) TELVINIA global GmbH 2002-2014";
            // 
            // lblLicense
            // 
            this.lblLicense.Location = new Point(52, 175);
            this.lblLicense.Name = "lblLicense";
            this.lblLicense.Size = new Size(304, 64);
            this.lblLicense.TabIndex = 3;
            // 
            // lblRuler
            // 
            this.lblRuler.BorderStyle = BorderStyle.FixedSingle;
            this.lblRuler.Location = new Point(56, 159);
            this.lblRuler.Name = "lblRuler";
            this.lblRuler.Size = new Size(327, 1);
            this.lblRuler.TabIndex = 2;
            // 
            // lblProductLicense
            // 
            this.lblProductLicense.AutoSize = true;
            this.lblProductLicense.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.lblProductLicense.Location = new Point(52, 146);
            this.lblProductLicense.Name = "lblProductLicense";
            this.lblProductLicense.Size = new Size(165, 13);
            this.lblProductLicense.TabIndex = 1;
            this.lblProductLicense.Text = "This product is licensed for:";
            // 
            // frmSplash
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.FromArgb(236, 255, 228);
            this.ClientSize = new Size(384, 298);
            this.ControlBox = false;
            this.Controls.Add(this.picLogoSmall);
            this.Controls.Add(this.pnlMain);
            this.FormBorderStyle = FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmSplash";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Translation Editor";
            ((ISupportInitialize)this.picLogoBig).EndInit();
            ((ISupportInitialize)this.picLogoSmall).EndInit();
            this.pnlMain.ResumeLayout(false);
            this.pnlMain.PerformLayout();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// connects the Click-Event of the window with the Controls so that they also
        /// provoke a Click of the window.
        /// </summary>
        /// <param name="ctrl">the Control whose click behavior should be replaced</param>
        private void ConnectClick(Control ctrl)
        {
            ctrl.Click += new EventHandler(SplashScreen_Click);
            // The recursion reaches nested controls such as the labels and logo inside pnlMain,
            // not only the form's direct children.
            foreach (Control child in ctrl.Controls)
            {
                ConnectClick(child);
            }
        }

        /// <summary>
        /// Setzt die Variable m_workdone
        /// </summary>
        public static bool WorkDone
        {
            set { m_workdone = value; }
        }

        /// <summary>
        /// Liest, ob die SplashScreen aktiv angezeigt wird
        /// </summary>
        public static bool IsOpen
        {
            get
            {
                // Returns false when no form was created or after CloseForm has cleared the
                // reference.
                if (ms_frmSplash == null)
                    return false;
                return ms_frmSplash.Visible;
            }
        }
        /// <summary>
        /// StatusText wird in der SplashScreen angezeigt
        /// </summary>
        public static string StatusText
        {
            set
            {
                if (ms_frmSplash != null)
                {
                    // The label belongs to the splash thread, so calls from other threads are
                    // marshalled there; the status text replaces the licence text in the same
                    // label.
                    if (ms_frmSplash.lblLicense.InvokeRequired)
                        ms_frmSplash.lblLicense.Invoke(new MethodInvoker(() => { ms_frmSplash.lblLicense.Text = value; ms_frmSplash.Refresh(); }));
                    else
                    {
                        ms_frmSplash.lblLicense.Text = value;
                        // Refresh repaints at once, so the new text shows even while the calling
                        // thread is busy.
                        ms_frmSplash.Refresh();
                    }
                }
            }
        }

        /// <summary>
        /// Schließt die SplashScreen
        /// </summary>
        private void SplashScreen_Click(object sender, EventArgs e)
        {
            if (m_workdone)
                this.Close();
        }

        /// <summary>
        /// ShowSplashScreen erstellt eine Thread und startet ein neue SplashScreen
        /// </summary>
        /// <param name="license">Die Client-Lizenz im SplashScreen angezeigt</param>
        /// <param name="loadstring">Der Text ohne ProgressBar angezeigt</param>
        public static void ShowSplashScreen(string license, string loadstring)
        {
            // The start time and duration are reset on every call, even when a form already
            // exists, so a second call restarts the five-second minimum.
            m_start = DateTime.Now;
            m_license = license;
            m_duration = 5;
            m_loadstring = loadstring;
            if (ms_frmSplash != null)	// ein anderer Thread hat es bereits erstellt
                return;
            m_workdone = false;
            ms_oThread = new Thread(new ThreadStart(ShowForm));
            // A background thread does not keep the process alive, and Windows Forms needs the STA
            // apartment for its controls.
            ms_oThread.IsBackground = true;
            ms_oThread.SetApartmentState(ApartmentState.STA);
            ms_oThread.Start();
            m_formshown.WaitOne();						// Wait until signalled by form itself
        }

        /// <summary>
        /// ShowForm steigt den Form auf
        /// </summary>
        private static void ShowForm()
        {
            ms_frmSplash = new frmSplash(m_license);
            LanguageTexts.DefaultTexts.LocalizeControls(ms_frmSplash, ms_frmSplash.Name);
            IntPtr handle = ms_frmSplash.Handle;    // Create the window handle on this thread before signalling
            m_formshown.Set();                      // Signal that form was shown
            Application.Run(ms_frmSplash);
        }

        /// <summary>
        /// Ist nach 5 Sekunden erstellen, schliesen sich SplashScreen, wenn die Applikationsöffnen erledigt wurde
        /// </summary>
        void timer1_Tick(object sender, EventArgs e)
        {
            // Example: started at time t, ticks before t plus 5 s do nothing; after that, once
            // work is done, Opacity drops 1.0, 0.9 and so on by 0.1 per tick until it is no longer
            // above zero, and then the form closes.
            if (DateTime.Now >= m_start.AddSeconds(m_duration))
            {
                if (m_workdone)
                {
                    if (this.Opacity > 0.00f)
                    {
                        this.Opacity -= m_dblOpacityDecrement;
                    }
                    else
                        this.Close();
                }
            }
        }

        /// <summary>
        /// CloseForm schließt den SplashScreen von Thread-Sicht
        /// </summary>
        public static void CloseForm()
        {
            if (ms_frmSplash != null && !ms_frmSplash.IsDisposed && ms_frmSplash.IsHandleCreated)
            {
                // Invoke blocks until the splash thread has stopped the timer and closed the form,
                // and any exception raised there is swallowed.
                ms_frmSplash.lblLicense.Invoke(new MethodInvoker(
                    () =>
                        {
                            try
                            {
                                if (ms_frmSplash != null)
                                {
                                    ms_frmSplash.timer1.Stop();
                                    ms_frmSplash.Close();
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }));
            }
            // With the statics cleared, IsOpen returns false, StatusText does nothing, and a later
            // ShowSplashScreen creates a new form and thread.
            m_workdone = true;
            m_duration = 0;
            ms_oThread = null;
            ms_frmSplash = null;
        }
    }
}
