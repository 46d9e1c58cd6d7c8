using System;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Text;
using System.Windows.Forms;

namespace FTSWTool
{
    public class MessageForm : Form
    {
        #region Member Variables

        private static readonly string className = @"MessageForm";

        public String message = String.Empty;

        public String caption = String.Empty;

        /// <summary>
        /// new on these enums gives value zero: OK, None and Button1, which are the defaults when a
        /// caller leaves a field unset.
        /// </summary>
        public MessageBoxButtons buttons = new MessageBoxButtons();

        public MessageBoxIcon icon = new MessageBoxIcon();

        public MessageBoxDefaultButton defaultButton = new MessageBoxDefaultButton();

        #endregion

        #region Public Members

        /// <summary>
        /// Read when the window handle is created during ShowDialog, so buttons must already be set
        /// by then.
        /// </summary>
        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams param = base.CreateParams;

                if(this.buttons == MessageBoxButtons.YesNo)
                {
                    // YesNo has no Cancel result, so the title-bar close button is disabled and
                    // the dialog can only end with Yes or No.
                    param.ClassStyle |= 0x200; // CS_NOCLOSE
                }

                return param;
            }
        }

        #endregion // Public Members

        #region Constructors, Destructor

        public MessageForm()
        {
            this.InitializeComponent();

            // ダイアログをフォームの中央に表示
            this.StartPosition = FormStartPosition.CenterParent;
            // ダイアログの外観を固定
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            // 最大化、最小化ボタン非表示
            this.MinimizeBox = false;
            this.MaximizeBox = false;
        }

        #endregion

        #region Event Handlers

        private void MessageForm_Load(object sender, EventArgs e)
        {
            DebugLog.TraceDbg(string.Format(@"({0}:{1})", className, MethodBase.GetCurrentMethod().Name));

            Icon = Utility.GetApplicationIcon();

            Text = caption;

            // メッセージ表示領域幅調整
            this.msgLabel.Text = message;
            // The label only shrinks to the text width plus a 10px margin, and the form shrinks by
            // the same amount. Example: label 394, text 200, so diff is 184 and the label becomes
            // 210.
            int labelWidth = Utility.MeasureStringWidth(this.message, this.msgLabel.Font);
            int margin = 10;
            int diff = 0;
            if(this.msgLabel.Width > labelWidth + margin)
            {
                // 幅を狭くする
                diff = this.msgLabel.Width - (labelWidth + margin);
                this.msgLabel.Width -= diff;
                this.Width -= diff;
                // For a single line, the top moves down 5 and the height drops 5, so the label's
                // bottom edge stays where it was.
                if(message.IndexOf('\n') < 0)
                {
                    diff = 5;
                    msgLabel.Height -= diff;
                    msgLabel.Top += diff;
                }
            }

            // ボタンの表示数・ボタン表示内容をセットする
            // ボタン表示内容
            if(this.buttons == MessageBoxButtons.OK)
            {
                this.button1.Text = Localize.GetString(@"IDS_DialogButton_OK");
                this.button2.Visible = false;
                this.button3.Visible = false;
            }
            else if(this.buttons == MessageBoxButtons.OKCancel)
            {
                this.button1.Text = Localize.GetString(@"IDS_DialogButton_OK");
                this.button2.Text = Localize.GetString(@"IDS_DialogButton_Cancel");
                this.button3.Visible = false;
            }
            else if(this.buttons == MessageBoxButtons.YesNo)
            {
                this.button1.Text = Localize.GetString(@"IDS_Button_Yes");
                this.button2.Text = Localize.GetString(@"IDS_Button_No");
                this.button3.Visible = false;
            }
            else if(this.buttons == MessageBoxButtons.YesNoCancel)
            {
                this.button1.Text = Localize.GetString(@"IDS_Button_Yes");
                this.button2.Text = Localize.GetString(@"IDS_Button_No");
                this.button3.Text = Localize.GetString(@"IDS_DialogButton_Cancel");
            }

            // ボタン表示位置調整（横幅に合わせる）
            int left = 20;
            int interval = 10;
            // Hidden buttons are counted too, so with the designer sizes the row always needs
            // 20+90+10+90+10+90+20 = 330.
            int btnWidth = 0;
            btnWidth += left;
            btnWidth += this.button1.Width;
            btnWidth += interval;
            btnWidth += this.button2.Width;
            btnWidth += interval;
            btnWidth += this.button3.Width;
            btnWidth += left;
            // Undoes the shrink as far as needed so the button row fits; the label widens by the
            // same diff.
            if(btnWidth > this.Width)
            {
                diff = btnWidth - this.Width;
                this.msgLabel.Width += diff;
                this.Width += diff;
            }
            // Visible buttons are right-aligned from the outer Width with a 20px edge and 10px
            // gaps. Example: Width 400 with one button gives Left 400-20-90 = 290.
            if(this.button3.Visible)
            {
                button3.Left = Width - left - button3.Width;
                button2.Left = Width - left - button3.Width - interval - button2.Width;
                button1.Left = Width - left - button3.Width - interval - button2.Width - interval - button1.Width;
            }
            else if(this.button2.Visible)
            {
                button2.Left = Width - left - button2.Width;
                button1.Left = Width - left - button2.Width - interval - button1.Width;
            }
            else if(this.button1.Visible)
            {
                button1.Left = Width - left - button1.Width;
            }

            // アイコン表示
            Bitmap bitmap = new Bitmap(this.iconPictureBox.Width, this.iconPictureBox.Height);
            Graphics g = Graphics.FromImage(bitmap);
            if(this.icon == MessageBoxIcon.Exclamation)
            {
                g.DrawIcon(SystemIcons.Exclamation, 0, 0);
            }
            else if(this.icon == MessageBoxIcon.Asterisk)
            {
                g.DrawIcon(SystemIcons.Information, 0, 0);
            }
            else if(this.icon == MessageBoxIcon.Hand)
            {
                g.DrawIcon(SystemIcons.Error, 0, 0);
            }
            else if(this.icon == MessageBoxIcon.Question)
            {
                g.DrawIcon(SystemIcons.Question, 0, 0);
            }
            // Only the Graphics is released here; the picture box keeps the bitmap.
            g.Dispose();
            this.iconPictureBox.Image = bitmap;

            // Enterキー押下時のデフォルトボタンをセットする
            if(this.defaultButton == MessageBoxDefaultButton.Button1)
            {
                this.AcceptButton = this.button1;
            }
            else if(this.defaultButton == MessageBoxDefaultButton.Button2)
            {
                this.AcceptButton = this.button2;
            }
            else if(this.defaultButton == MessageBoxDefaultButton.Button3)
            {
                this.AcceptButton = this.button3;
            }
        }

        private void MessageForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            DebugLog.TraceDbg(string.Format(@"({0}:{1})", className, MethodBase.GetCurrentMethod().Name));
        }

        private void button1_Click(object sender, EventArgs e)
        {
            DebugLog.TraceDbg(string.Format(@"({0}:{1})", className, MethodBase.GetCurrentMethod().Name));

            // button1 means OK or Yes, depending on the button set.
            if(this.buttons == MessageBoxButtons.OK || this.buttons == MessageBoxButtons.OKCancel)
            {
                this.DialogResult = DialogResult.OK;
            }
            else if(this.buttons == MessageBoxButtons.YesNo || this.buttons == MessageBoxButtons.YesNoCancel)
            {
                this.DialogResult = DialogResult.Yes;
            }
            this.Close();
        }

        private void button2_Click(object sender, EventArgs e)
        {
            DebugLog.TraceDbg(string.Format(@"({0}:{1})", className, MethodBase.GetCurrentMethod().Name));

            // For OK only, button2 is hidden, so this handler runs only for sets that have a
            // second button.
            if(this.buttons == MessageBoxButtons.OKCancel)
            {
                this.DialogResult = DialogResult.Cancel;
            }
            else if(this.buttons == MessageBoxButtons.YesNo || this.buttons == MessageBoxButtons.YesNoCancel)
            {
                this.DialogResult = DialogResult.No;
            }
            this.Close();
        }

        private void button3_Click(object sender, EventArgs e)
        {
            DebugLog.TraceDbg(string.Format(@"({0}:{1})", className, MethodBase.GetCurrentMethod().Name));

            // Only YesNoCancel shows button3.
            if(this.buttons == MessageBoxButtons.YesNoCancel)
            {
                this.DialogResult = DialogResult.Cancel;
            }
            this.Close();
        }

        #endregion

        #region Public Method
        /// <summary>
        /// メッセージボックス
        /// </summary>
        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            DebugLog.TraceDbg(string.Format(@"({0}:{1})", className, MethodBase.GetCurrentMethod().Name));

            MessageForm msgForm = new MessageForm();
            msgForm.message = text;
            msgForm.caption = caption;
            msgForm.buttons = buttons;
            msgForm.icon = icon;
            DialogResult result = msgForm.ShowDialog();
            msgForm.Dispose();
            return result;
        }
        /// <summary>
        /// メッセージボックス
        /// </summary>
        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
        {
            DebugLog.TraceDbg(string.Format(@"({0}:{1})", className, MethodBase.GetCurrentMethod().Name));

            MessageForm msgForm = new MessageForm();
            msgForm.message = text;
            msgForm.caption = caption;
            msgForm.buttons = buttons;
            msgForm.icon = icon;
            msgForm.defaultButton = defaultButton;
            DialogResult result = msgForm.ShowDialog();
            msgForm.Dispose();
            return result;
        }
        #endregion

        #region Protected Method, etc.

        protected override void Dispose(bool disposing)
        {
            if(disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Form Methods

        /// <summary>
        /// The 90x30 button sizes set here are the widths the Load layout adds up.
        /// </summary>
        private void InitializeComponent()
        {
            this.iconPictureBox = new System.Windows.Forms.PictureBox();
            this.msgLabel = new System.Windows.Forms.Label();
            this.button1 = new System.Windows.Forms.Button();
            this.button2 = new System.Windows.Forms.Button();
            this.button3 = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.iconPictureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // iconPictureBox
            // 
            this.iconPictureBox.Location = new System.Drawing.Point(25, 30);
            this.iconPictureBox.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.iconPictureBox.Name = "iconPictureBox";
            this.iconPictureBox.Size = new System.Drawing.Size(32, 32);
            this.iconPictureBox.TabIndex = 0;
            this.iconPictureBox.TabStop = false;
            // 
            // msgLabel
            // 
            this.msgLabel.Font = new System.Drawing.Font("メイリオ", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.msgLabel.Location = new System.Drawing.Point(63, 30);
            this.msgLabel.Name = "msgLabel";
            this.msgLabel.Size = new System.Drawing.Size(394, 74);
            this.msgLabel.TabIndex = 1;
            this.msgLabel.Text = "label1";
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(175, 108);
            this.button1.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(90, 30);
            this.button1.TabIndex = 2;
            this.button1.Text = "button1";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // button2
            // 
            this.button2.Location = new System.Drawing.Point(271, 108);
            this.button2.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(90, 30);
            this.button2.TabIndex = 3;
            this.button2.Text = "button2";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new System.EventHandler(this.button2_Click);
            // 
            // button3
            // 
            this.button3.Location = new System.Drawing.Point(367, 108);
            this.button3.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.button3.Name = "button3";
            this.button3.Size = new System.Drawing.Size(90, 30);
            this.button3.TabIndex = 4;
            this.button3.Text = "button3";
            this.button3.UseVisualStyleBackColor = true;
            this.button3.Click += new System.EventHandler(this.button3_Click);
            // 
            // MessageForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 18F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(469, 151);
            this.Controls.Add(this.button3);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.msgLabel);
            this.Controls.Add(this.iconPictureBox);
            this.Font = new System.Drawing.Font("メイリオ", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Margin = new System.Windows.Forms.Padding(3, 5, 3, 5);
            this.Name = "MessageForm";
            this.Text = "MessageForm";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MessageForm_FormClosing);
            this.Load += new System.EventHandler(this.MessageForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.iconPictureBox)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        #region Form Members

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.PictureBox iconPictureBox;
        private System.Windows.Forms.Label msgLabel;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Button button2;
        private System.Windows.Forms.Button button3;

        #endregion

    }
}
