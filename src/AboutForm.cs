using System;
using System.Reflection;
using System.Windows.Forms;

namespace FTSWTool
{
    /// <summary>
    /// About box: the application icon, its name and the assembly's version.
    /// </summary>
    public class AboutForm : Form
    {
        #region Member Variables

        private static readonly string className = @"AboutForm";

        #endregion

        #region Constructors, Destructor

        public AboutForm()
        {
            this.InitializeComponent();

            // Centred on the owner, with a fixed border and no minimise or maximise box, because
            // the layout below has fixed sizes.
            this.StartPosition = FormStartPosition.CenterParent;
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MinimizeBox = false;
            this.MaximizeBox = false;
            // Enter presses OK, which sets DialogResult.OK and closes the box.
            this.AcceptButton = this.okButton;
        }

        #endregion

        #region Event Handlers

        private void AboutForm_Load(object sender, EventArgs e)
        {
            DebugLog.TraceDbg(string.Format(@"({0}:{1})", className, MethodBase.GetCurrentMethod().Name));

            // Icon is set first because the picture box image is drawn from it just below.
            Icon = Utility.GetApplicationIcon();

            Text = Localize.GetString(@"IDS_Menu_About");
            this.iconPictureBox.Image = Icon.ToBitmap();
            this.appNameLabel.Text = Localize.GetString(@"IDS_AppName_Title");
            this.versionLabel.Text = string.Format(Localize.GetString(@"IDS_About_Version"), Assembly.GetExecutingAssembly().GetName().Version.ToString());
            this.okButton.Text = Localize.GetString(@"IDS_DialogButton_OK");
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            DebugLog.TraceDbg(string.Format(@"({0}:{1})", className, MethodBase.GetCurrentMethod().Name));

            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        #endregion

        #region Protected Method, etc.

        protected override void Dispose(bool disposing)
        {
            // components is disposed only on an explicit Dispose, not from the finalizer. The
            // child controls go with the base form's disposal.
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
            this.appNameLabel = new System.Windows.Forms.Label();
            this.versionLabel = new System.Windows.Forms.Label();
            this.okButton = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.iconPictureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // iconPictureBox
            // 
            this.iconPictureBox.Location = new System.Drawing.Point(25, 25);
            this.iconPictureBox.Name = "iconPictureBox";
            this.iconPictureBox.Size = new System.Drawing.Size(32, 32);
            this.iconPictureBox.TabIndex = 0;
            this.iconPictureBox.TabStop = false;
            // 
            // appNameLabel
            // 
            this.appNameLabel.Location = new System.Drawing.Point(70, 25);
            this.appNameLabel.Name = "appNameLabel";
            this.appNameLabel.Size = new System.Drawing.Size(300, 22);
            this.appNameLabel.TabIndex = 1;
            // 
            // versionLabel
            // 
            this.versionLabel.Location = new System.Drawing.Point(70, 50);
            this.versionLabel.Name = "versionLabel";
            this.versionLabel.Size = new System.Drawing.Size(300, 22);
            this.versionLabel.TabIndex = 2;
            // 
            // okButton
            // 
            this.okButton.Location = new System.Drawing.Point(280, 85);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(90, 30);
            this.okButton.TabIndex = 3;
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // AboutForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 18F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(390, 130);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.versionLabel);
            this.Controls.Add(this.appNameLabel);
            this.Controls.Add(this.iconPictureBox);
            this.Font = new System.Drawing.Font("メイリオ", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Name = "AboutForm";
            this.Load += new System.EventHandler(this.AboutForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.iconPictureBox)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion

        #region Form Members

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.PictureBox iconPictureBox;
        private System.Windows.Forms.Label appNameLabel;
        private System.Windows.Forms.Label versionLabel;
        private System.Windows.Forms.Button okButton;

        #endregion
    }
}
