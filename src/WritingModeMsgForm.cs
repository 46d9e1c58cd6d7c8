using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace FTSWTool
{
    /// <summary>
    /// The notice shown at a Writing-mode start. Its check box turns the notice off by setting
    /// Settings.writingModeMsg to 0.
    /// </summary>
    public class WritingModeMsgForm : Form
    {
        #region Member Variables

        private static readonly string className = @"WritingModeMsgForm";

        #endregion

        #region Constructors, Destructor

        public WritingModeMsgForm()
        {
            this.InitializeComponent();

            this.StartPosition = FormStartPosition.CenterScreen;
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MinimizeBox = false;
            this.MaximizeBox = false;
            this.AcceptButton = this.okButton;
        }

        #endregion

        #region Event Handlers

        private void WritingModeMsgForm_Load(object sender, EventArgs e)
        {
            DebugLog.TraceDbg(string.Format(@"({0}:{1})", className, MethodBase.GetCurrentMethod().Name));

            Icon = Utility.GetApplicationIcon();

            Text = Localize.GetString(@"IDS_AppName_Title");
            this.msgLabel.Text = Localize.GetString(@"IDS_WritingModeMsg_Message");
            this.notShowCheckBox.Text = Localize.GetString(@"IDS_WritingModeMsg_DontShowAgain");
            this.okButton.Text = Localize.GetString(@"IDS_DialogButton_OK");

            // アイコン表示
            Bitmap bitmap = new Bitmap(this.iconPictureBox.Width, this.iconPictureBox.Height);
            Graphics g = Graphics.FromImage(bitmap);
            g.DrawIcon(SystemIcons.Information, 0, 0);
            g.Dispose();
            this.iconPictureBox.Image = bitmap;
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            DebugLog.TraceDbg(string.Format(@"({0}:{1})", className, MethodBase.GetCurrentMethod().Name));

            if(this.notShowCheckBox.Checked)
            {
                Settings.GetInstance().writingModeMsg = 0;
            }
            this.DialogResult = DialogResult.OK;
            this.Close();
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

        private void InitializeComponent()
        {
            this.iconPictureBox = new System.Windows.Forms.PictureBox();
            this.msgLabel = new System.Windows.Forms.Label();
            this.notShowCheckBox = new System.Windows.Forms.CheckBox();
            this.okButton = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.iconPictureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // iconPictureBox
            // 
            this.iconPictureBox.Location = new System.Drawing.Point(25, 30);
            this.iconPictureBox.Name = "iconPictureBox";
            this.iconPictureBox.Size = new System.Drawing.Size(32, 32);
            this.iconPictureBox.TabIndex = 0;
            this.iconPictureBox.TabStop = false;
            // 
            // msgLabel
            // 
            this.msgLabel.Location = new System.Drawing.Point(63, 30);
            this.msgLabel.Name = "msgLabel";
            this.msgLabel.Size = new System.Drawing.Size(394, 90);
            this.msgLabel.TabIndex = 1;
            // 
            // notShowCheckBox
            // 
            this.notShowCheckBox.Location = new System.Drawing.Point(25, 130);
            this.notShowCheckBox.Name = "notShowCheckBox";
            this.notShowCheckBox.Size = new System.Drawing.Size(330, 24);
            this.notShowCheckBox.TabIndex = 2;
            this.notShowCheckBox.UseVisualStyleBackColor = true;
            // 
            // okButton
            // 
            this.okButton.Location = new System.Drawing.Point(367, 126);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(90, 30);
            this.okButton.TabIndex = 3;
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // WritingModeMsgForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 18F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(469, 171);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.notShowCheckBox);
            this.Controls.Add(this.msgLabel);
            this.Controls.Add(this.iconPictureBox);
            this.Font = new System.Drawing.Font("メイリオ", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Name = "WritingModeMsgForm";
            this.Load += new System.EventHandler(this.WritingModeMsgForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.iconPictureBox)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion

        #region Form Members

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.PictureBox iconPictureBox;
        private System.Windows.Forms.Label msgLabel;
        private System.Windows.Forms.CheckBox notShowCheckBox;
        private System.Windows.Forms.Button okButton;

        #endregion
    }
}
