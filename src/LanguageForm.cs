/*
 * Shows a modal language picker. On load it labels itself through Localize, fills the drop-down
 * with each language's native name and selects the one saved in settings. OK maps the chosen name
 * back to a language id and closes with OK only if that id differs from the saved one. In every
 * other case, and on Cancel, it closes with Cancel and leaves languageId empty.
 */
using System;
using System.Windows.Forms;

namespace FTSWTool
{
    public partial class LanguageForm : Form
    {
        /// <summary>
        /// Result to read after the dialog closes: a language id when DialogResult is OK, otherwise
        /// empty.
        /// </summary>
        public string languageId = string.Empty;

        public LanguageForm()
        {
            InitializeComponent();

            StartPosition = FormStartPosition.CenterParent;

            // The fixed border and the missing control box leave the two buttons as the visible
            // way to close the dialog, and each sets DialogResult before closing.
            FormBorderStyle = FormBorderStyle.FixedSingle;
            ControlBox = false;
            MinimizeBox = false;
            MaximizeBox = false;

            // Pressing Enter in the drop-down triggers OK.
            AcceptButton = okButton;
        }

        private void LanguageForm_Load(object sender, EventArgs e)
        {
            DebugLog.TraceDbg(string.Format("({0}:{1})", className, System.Reflection.MethodBase.GetCurrentMethod().Name));

            Icon = Utility.GetApplicationIcon();

            Text = Localize.GetString("IDS_Message_DisplayLanguage");

            msgLabel.Text = Localize.GetString("IDS_Message_SelectDisplayLanguage");
            okButton.Text = Localize.GetString("IDS_DialogButton_OK");
            cancelButton.Text = Localize.GetString("IDS_DialogButton_Cancel");

            // Items appear in Localize's table order.
            foreach (string s in Localize.GetInstance().GetNativeLanguageNameList())
            {
                langComboBox.Items.Add(s);
            }

            // Preselects the saved language; a saved id that matches no table entry leaves nothing
            // selected.
            LanguageInfo li = Localize.GetInstance().GetLanguageInfoWithLanguageId(Settings.GetInstance().language);
            if (li != null)
            {
                langComboBox.SelectedItem = li.nativeName;
            }
        }

        private void LanguageForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            DebugLog.TraceDbg(string.Format("({0}:{1})", className, System.Reflection.MethodBase.GetCurrentMethod().Name));
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            DebugLog.TraceDbg(string.Format("({0}:{1})", className, System.Reflection.MethodBase.GetCurrentMethod().Name));

            // With nothing selected the cast gives null, the lookup returns null, and languageId
            // keeps its current value.
            LanguageInfo li = Localize.GetInstance().GetLanguageInfoWithNativeName((string)langComboBox.SelectedItem);
            if (li != null)
            {
                languageId = li.languageId;
            }

            // Picking the language already in use counts as cancelling, so the caller sees no
            // change to apply.
            if (languageId == Settings.GetInstance().language)
            {
                languageId = string.Empty;
                DialogResult = DialogResult.Cancel;
                Close();
                return;
            }

            DialogResult = DialogResult.OK;
            Close();
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            DebugLog.TraceDbg(string.Format("({0}:{1})", className, System.Reflection.MethodBase.GetCurrentMethod().Name));

            languageId = string.Empty;
            DialogResult = DialogResult.Cancel;
            Close();
        }

        #region private parts
        private static readonly string className = "LanguageForm";
        #endregion
    }
}
