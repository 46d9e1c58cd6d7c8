using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace FTSWTool
{
    /// <summary>
    /// A small borderless, top-most, non-modal message with an icon, centred on a given point.
    /// Only one is shown at a time.
    /// </summary>
    public class FloatingMsgForm : Form
    {
        #region Member Variables

        private static readonly string className = @"FloatingMsgForm";

        /// <summary>
        /// The one message on screen, or null. Only ShowFloatingMessage sets it and only
        /// CloseFloatingMessage clears it.
        /// </summary>
        private static FloatingMsgForm floatingMsgForm = null;

        private Timer closeTimer = null;

        #endregion

        #region Public Members

        // 表示してもアクティブにしない
        protected override bool ShowWithoutActivation
        {
            get
            {
                return true;
            }
        }

        #endregion

        #region Constructors, Destructor

        /// <summary>
        /// Private, so every instance goes through ShowFloatingMessage and is tracked by
        /// floatingMsgForm.
        /// </summary>
        private FloatingMsgForm(string message, MessageBoxIcon icon)
        {
            this.InitializeComponent();

            this.msgLabel.Text = message;

            // アイコン表示
            Bitmap bitmap = new Bitmap(this.iconPictureBox.Width, this.iconPictureBox.Height);
            // The bitmap matches the 32x32 picture box. Exclamation, Hand and Asterisk share
            // values with Warning, Error and Information, so they are drawn too. Question and None
            // leave the bitmap blank.
            Graphics g = Graphics.FromImage(bitmap);
            if(icon == MessageBoxIcon.Warning)
            {
                g.DrawIcon(SystemIcons.Warning, 0, 0);
            }
            else if(icon == MessageBoxIcon.Error)
            {
                g.DrawIcon(SystemIcons.Error, 0, 0);
            }
            else if(icon == MessageBoxIcon.Information)
            {
                g.DrawIcon(SystemIcons.Information, 0, 0);
            }
            g.Dispose();
            // The bitmap now belongs to the picture box and is not disposed here.
            this.iconPictureBox.Image = bitmap;

            // メッセージに合わせて幅を調整
            Size textSize = TextRenderer.MeasureText(message, this.msgLabel.Font);
            // The label is 10 wider than the text and at least as tall as the icon. Text measuring
            // 120x18 gives a 130x32 label at x 62, so the client area becomes 212x72.
            this.msgLabel.Size = new Size(textSize.Width + 10, Math.Max(textSize.Height, this.iconPictureBox.Height));
            this.ClientSize = new Size(this.msgLabel.Right + 20, this.msgLabel.Bottom + 20);
        }

        #endregion

        #region Event Handlers

        private void closeTimer_Tick(object sender, EventArgs e)
        {
            DebugLog.TraceDbg(string.Format(@"({0}:{1})", className, MethodBase.GetCurrentMethod().Name));

            // A tick closes the message only while this form is still the one shown, never a newer
            // one.
            if(floatingMsgForm == this)
            {
                CloseFloatingMessage();
            }
        }

        #endregion

        #region Public Method

        /// <summary>
        /// Replaces any message shown. An interval above 0 closes it after that many
        /// milliseconds; 0 keeps it until CloseFloatingMessage.
        /// </summary>
        public static void ShowFloatingMessage(string message, MessageBoxIcon icon, int interval, Point center)
        {
            DebugLog.TraceDbg(string.Format(@"({0}:{1}) {2}", className, MethodBase.GetCurrentMethod().Name, message));

            // Closing first keeps at most one message on screen.
            CloseFloatingMessage();

            FloatingMsgForm form = new FloatingMsgForm(message, icon);
            // The constructor has already sized the form, so this centres the final size.
            // StartPosition is Manual, so Show keeps this location.
            form.Location = new Point(center.X - form.Width / 2, center.Y - form.Height / 2);
            if(interval > 0)
            {
                form.closeTimer = new Timer();
                form.closeTimer.Interval = interval;
                form.closeTimer.Tick += new EventHandler(form.closeTimer_Tick);
                form.closeTimer.Start();
            }
            floatingMsgForm = form;
            form.Show();
        }

        public static void CloseFloatingMessage()
        {
            DebugLog.TraceDbg(string.Format(@"({0}:{1})", className, MethodBase.GetCurrentMethod().Name));

            if(floatingMsgForm == null)
            {
                return;
            }

            // The reference is cleared before closing, so a call made while closing finds nothing
            // and returns.
            FloatingMsgForm form = floatingMsgForm;
            floatingMsgForm = null;
            // The timer is stopped and dropped before the form closes, so no tick arrives for a
            // disposed form.
            if(form.closeTimer != null)
            {
                form.closeTimer.Stop();
                form.closeTimer.Dispose();
                form.closeTimer = null;
            }
            form.Close();
            form.Dispose();
        }

        #endregion

        #region Form Methods

        private void InitializeComponent()
        {
            this.iconPictureBox = new System.Windows.Forms.PictureBox();
            this.msgLabel = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.iconPictureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // iconPictureBox
            // 
            this.iconPictureBox.Location = new System.Drawing.Point(20, 20);
            this.iconPictureBox.Name = "iconPictureBox";
            this.iconPictureBox.Size = new System.Drawing.Size(32, 32);
            this.iconPictureBox.TabIndex = 0;
            this.iconPictureBox.TabStop = false;
            // 
            // msgLabel
            // 
            this.msgLabel.Location = new System.Drawing.Point(62, 20);
            this.msgLabel.Name = "msgLabel";
            this.msgLabel.Size = new System.Drawing.Size(300, 32);
            this.msgLabel.TabIndex = 1;
            this.msgLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // FloatingMsgForm
            // 
            this.BackColor = System.Drawing.SystemColors.Info;
            this.ClientSize = new System.Drawing.Size(382, 72);
            this.Controls.Add(this.msgLabel);
            this.Controls.Add(this.iconPictureBox);
            this.Font = new System.Drawing.Font("メイリオ", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "FloatingMsgForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.TopMost = true;
            ((System.ComponentModel.ISupportInitialize)(this.iconPictureBox)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion

        #region Form Members

        private System.Windows.Forms.PictureBox iconPictureBox;
        private System.Windows.Forms.Label msgLabel;

        #endregion
    }
}
