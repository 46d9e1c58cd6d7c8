/*
 * Hosts the main window of a tool that binds each button of a USB foot pedal to a keyboard or
 * consumer-key shortcut, an action type and an operation mode, and keeps these settings as named
 * templates or writes them to a connected pedal. Device arrival and removal messages are debounced
 * through a timer into DeviceChanged, which reopens the pedal and refills the device combo. That
 * combo's handler rebuilds the target combo, whose handler loads a working copy into template and
 * redraws the list view. Keys come in through a keyboard hook posted to WndProc and collect in
 * editShortCut: on the first tab they edit the selected row, on the second they are matched
 * against the pedal's buttons and logged. Edits stay in the working copy until saved or
 * transferred, and a trailing " *" on the target entry marks unsaved changes.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace FTSWTool
{
	/// <summary>
	/// Holds all UI state for the tool in its own fields. Setting SelectedIndex or SelectedItem
	/// from code raises the same SelectedIndexChanged handlers that a user click does. The boolean
	/// flags below mark those programmatic changes, so the handlers do not prompt to save or
	/// rebuild the working copy in the middle of another operation.
	/// </summary>
	public class MainForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Prefix for trace output; each trace in this class formats it with the calling method
		/// name as "(MainForm:Method)".
		/// </summary>
		private static readonly string className = "MainForm";

		/// <summary>
		/// Fixed pixel widths for the list view columns: the clear-button column, the pedal-name
		/// column, and each of the three action-type columns. The shortcut column gets whatever
		/// width remains, computed in InitializeControls.
		/// </summary>
		private const int LISTVIEWBUTTONWIDTH = 30;
		private const int LISTVIEWPEDALWIDTH = 80;
		private const int LISTVIEWRADIOBUTTONWIDTH = 55;
		/// <summary>
		/// Tab indices in the order the pages are added in InitializeComponent: the first page
		/// edits bindings, the second logs captured key presses.
		/// </summary>
		private const int MAINTABINDEX_CONFIG = 0;
		private const int MAINTABINDEX_TEST = 1;
		/// <summary>
		/// Item positions in the operation-mode combo, matching the order in which
		/// InitializeControls adds the items. Index 0 maps to vendor-only USB mode, index 1 to
		/// vendor plus keyboard.
		/// </summary>
		private const int OPMODECOMBOINDEX_VENDOR = 0;
		private const int OPMODECOMBOINDEX_KEYBOARD = 1;
		/// <summary>
		/// Suffix shown on the selected target entry while its working copy differs from its
		/// source. GetSelectedTargetComboBoxItem strips it, so the stored titles and settings hold
		/// titles without it.
		/// </summary>
		private const string EDITEDMARK = " *";

		/// <summary>
		/// Setting or Writing, decided once in CheckApplicationMode during Load. Writing mode
		/// blocks edits, and in DeviceChanged it writes the working copy to a newly attached
		/// matching pedal.
		/// </summary>
		private AppMode appMode;
		/// <summary>
		/// Working copy of the selected target, filled by ResetTemplate through CopyTemplate into a
		/// new Template. All edits land here, and the source changes only through a save or a
		/// transfer. IsEditedTemplate compares the two for the edited mark. Null when the target
		/// combo is empty or the title has no stored template.
		/// </summary>
		private Template template;
		/// <summary>
		/// The single open pedal. It is null when none is attached or more than one is attached. It
		/// is also null after a failed mode switch, interface probe or settings read in
		/// DeviceChanged. Many menu items and the transfer button depend on it being non-null.
		/// </summary>
		private FootSwitch footSwitch;
		/// <summary>
		/// Clear button shown over the row being edited. StartShortCutKeyEdit creates it only if
		/// null and StopShortCutKeyEdit drops it, so at most one exists.
		/// </summary>
		private ListViewButton listViewClearButton;
		/// <summary>
		/// Debounce timer for device notifications; SetDeviceChangedTimer replaces it on each
		/// notification, and the tick clears it before running DeviceChanged.
		/// </summary>
		private System.Windows.Forms.Timer deviceChangedTimer;
		/// <summary>
		/// True while ResetDeviceComboBox fills the device combo, so
		/// deviceComboBox_SelectedIndexChanged skips its not-changed shortcut and its save prompt.
		/// </summary>
		private bool selectDeviceComboBox;
		/// <summary>
		/// True while ResetTargetComboBox sets the selection, so the target handler reloads the
		/// working copy without the not-changed shortcut or the save prompt.
		/// </summary>
		private bool selectTargetComboBox;
		/// <summary>
		/// True while ReadFromDeviceMenuItem_Click rebuilds the target list, so the target handler
		/// reloads even when the same title stays selected.
		/// </summary>
		private bool resetControls;
		/// <summary>
		/// Set by ClosingFormProc once unsaved changes are settled, so FormClosing does not prompt
		/// again after the close button has already done so.
		/// </summary>
		private bool acceptedCloseForm;
		/// <summary>
		/// True for the span of SaveTemplateAs, so the selection change made by AddNewTemplate does
		/// not prompt to save the template being left.
		/// </summary>
		private bool saveTemplateAs;
		/// <summary>
		/// While true, targetComboBox_SelectedIndexChanged returns at once; it is set around the
		/// in-place rewriting of entries for the edited mark.
		/// </summary>
		private bool ignoreTargetComboBoxSelectedIndexChanged;
		/// <summary>
		/// Re-entrancy guard for DeviceChanged. Modal message boxes shown inside it pump window
		/// messages, so a timer tick can call it again before it returns; such a second call logs
		/// and returns at once.
		/// </summary>
		private bool deviceChanged;
		/// <summary>
		/// Tooltip for shortcut cells too narrow for their text; shortCutKeyListView_MouseMove
		/// rebuilds it only when the text under the cursor changes.
		/// </summary>
		private ToolTip shortCutKeyToolTip;
		/// <summary>
		/// Tooltip for the info icon; it exists only while the mouse is over the icon.
		/// </summary>
		private ToolTip infoToolTip;

		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.MenuStrip mainMenuStrip;
		private System.Windows.Forms.Label deviceLabel;
		private System.Windows.Forms.ComboBox deviceComboBox;
		private System.Windows.Forms.TabControl mainTabControl;
		private System.Windows.Forms.TabPage tabPage1;
		private System.Windows.Forms.TabPage tabPage2;
		private System.Windows.Forms.ComboBox targetComboBox;
		private System.Windows.Forms.Label targetLabel;
		private System.Windows.Forms.ListView shortCutKeyListView;
		private System.Windows.Forms.ComboBox opModeComboBox;
		private System.Windows.Forms.Label opModeLabel;
		private System.Windows.Forms.PictureBox footSwitchPictureBox;
		private System.Windows.Forms.Button closeButton;
		private System.Windows.Forms.Button transferButton;
		private System.Windows.Forms.Button clearButton;
		private System.Windows.Forms.TextBox logTextBox;
		private System.Windows.Forms.Label messageLabel;
		private System.Windows.Forms.ToolStrip mainToolStrip;
		private System.Windows.Forms.Label serialNumLabel;
		private System.Windows.Forms.TextBox serialNumTextBox;
		private System.Windows.Forms.PictureBox infoPictureBox;

		private ToolStripMenuItem newTemplateMenuItem;
		private ToolStripMenuItem loadTemplateMenuItem;
		private ToolStripMenuItem saveMenuItem;
		private ToolStripMenuItem saveTemplateAsMenuItem;
		private ToolStripMenuItem deleteTemplateMenuItem;
		private ToolStripMenuItem selectDisplayLanguageMenuItem;
		private ToolStripMenuItem readFromDeviceMenuItem;
		private ToolStripMenuItem transferToDeviceMenuItem;
		private ToolStripMenuItem resetDeviceMenuItem;
		private ToolStripMenuItem exitMenuItem;
		private ToolStripMenuItem contentsMenuItem;
		private ToolStripMenuItem legalInformationMenuItem;
		private ToolStripMenuItem aboutMenuItem;

		private ToolStripButton readFromDeviceButton;
		private ToolStripButton newTemplateButton;
		private ToolStripButton saveTemplateButton;
		private ToolStripButton saveAsTemplateButton;
		private ToolStripButton loadTemplateButton;
		private ToolStripButton deleteTemplateButton;


		/// <summary>
		/// Win32 key state query. The high bit of the returned short is set while the key is down,
		/// so a negative value means pressed. CheckApplicationMode uses it to read Escape at
		/// startup.
		/// </summary>
		[DllImport("user32.dll")]
		private static extern short GetAsyncKeyState(Keys vKey);


		//--------------------------------------------------------------------//
		// MainForm
		//--------------------------------------------------------------------//
		public MainForm()
		{
			// Builds the designer controls; menus, toolbar, localized texts and dynamic items are
			// added later in MainForm_Load.
			InitializeComponent();

			// A centred, fixed-size window with no minimize or maximize box, so the hand-placed
			// layout from InitializeComponent and InitializeControls is never resized.
			StartPosition = FormStartPosition.CenterScreen;
			FormBorderStyle = FormBorderStyle.FixedSingle;
			MinimizeBox = false;
			MaximizeBox = false;
		}

		//--------------------------------------------------------------------//
		// WndProc
		//--------------------------------------------------------------------//
		protected override void WndProc(ref Message m)
		{
			// Default processing runs first; the checks below only add behavior and never swallow
			// a message.
			base.WndProc(ref m);

			// Only device arrival is watched here. Removal of the pedal is reported by FootSwitch
			// through its own WM_FOOTSWITCH_REMOVED message, and both paths end in the debounce
			// timer.
			if (m.Msg == Common.WM_DEVICECHANGE)
			{
				switch ((int)m.WParam)
				{
					case Common.DBT_DEVICEARRIVAL:
						DeviceAdded();
						break;
				}
			}

			// Messages posted by KeyboardHook. Per the casts below, LParam carries the virtual key
			// and WParam the scan code. The hook message is translated into the standard
			// WM_KEYDOWN or WM_KEYUP value that SetKeyboardKeyEventToEditInfo expects.
			if (m.Msg == KeyboardHook.WM_HOOK_KEYDOWN || m.Msg == KeyboardHook.WM_HOOK_KEYUP)
			{
				int keyState = Common.WM_KEYDOWN;
				if (m.Msg == KeyboardHook.WM_HOOK_KEYDOWN){
					keyState = Common.WM_KEYDOWN;
				}
				else if (m.Msg == KeyboardHook.WM_HOOK_KEYUP){
					keyState = Common.WM_KEYUP;
				}

				// A true result means the key is known and editShortCut may have changed. On the
				// layout tab the selected row's shortcut cell and the edited mark are refreshed
				// live. On the test tab only key down is logged, so a press is logged once and not
				// again at release.
				if (SetKeyboardKeyEventToEditInfo((Keys)(int)m.LParam, (uint)(int)m.WParam, keyState))
				{
					if (mainTabControl.SelectedIndex == MAINTABINDEX_CONFIG){
						ResetShortCutKeyInSelectedRowForEdit();
						ResetSelectedTargetComboBoxItem();
					}
					else if (mainTabControl.SelectedIndex == MAINTABINDEX_TEST && keyState == Common.WM_KEYDOWN){
						OutputLogMessageFromEditInfo();
					}
				}

				// Every key release on the test tab empties the captured combination but keeps its
				// action type, so the next key down is matched on its own. Example: pressing and
				// releasing A, then B, logs a match for A and then one for B, never one for the
				// pair.
				if (mainTabControl.SelectedIndex == MAINTABINDEX_TEST && keyState == Common.WM_KEYUP)
				{
					// Reset short cut
					byte type = editShortCut.type;
					editShortCut.ClearTemplateShortCut();
					editShortCut.type = type;
				}
			}

			// Pedal removal goes through the same debounced path as arrival.
			if (m.Msg == FootSwitch.WM_FOOTSWITCH_REMOVED)
			{
				DebugLog.TraceDbg("WM_DEVICE_NOT_CONNECTED");
				DeviceRemoved();
			}
		}

		//--------------------------------------------------------------------//
		// MainForm_Load
		//--------------------------------------------------------------------//
		private void MainForm_Load(object sender, EventArgs e)
		{
			DebugLog.TraceDbg(string.Format("({0}:{1})", MainForm.className, MethodBase.GetCurrentMethod().Name));

			Icon = Utility.GetApplicationIcon();

			// Menus and toolbar buttons are created before any code that enables or disables them,
			// because ResetEnabledToolBarItems and FileMenu_DropDownOpening dereference these
			// fields.
			CreateMenuItems();
			CreateToolBarItems();
			InitializeControls();

			// If the help files or the template list cannot be prepared, settings cannot be
			// stored, so a warning is shown and the form closes before any device is touched.
			if (!Localize.GetInstance().InitializeHelpFilesForFirstAppLaunch())
			{
				MessageForm.Show(Localize.GetString("IDS_Message_SaveSetting"), Localize.GetString("IDS_AppName_Title"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
				Close();
				return;
			}

			if (!templateList.Initialize())
			{
				MessageForm.Show(Localize.GetString("IDS_Message_SaveSetting"), Localize.GetString("IDS_AppName_Title"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
				Close();
				return;
			}

			// The mode must be known before DeviceChanged. It decides whether the combos show only
			// the attached pedal and whether a transfer happens when a pedal is attached.
			CheckApplicationMode();

			if (appMode == AppMode.Writing)
			{
				// A nonzero writingModeMsg setting shows the writing-mode notice before devices
				// are scanned.
				if (Settings.GetInstance().writingModeMsg != 0)
				{
					WritingModeMsgForm dlg = new WritingModeMsgForm();
					dlg.ShowDialog();
					dlg.Dispose();
				}
			}

			// whenLoad true makes DeviceChanged fill the combos even when no pedal is present,
			// because its not-changed shortcut applies only to later calls.
			DeviceChanged(true);

			// Device notifications are registered only after the first scan. The handle is kept
			// for UnregisterUsbDeviceNotification in FormClosing, which skips it while it is still
			// IntPtr.Zero.
			hNotification = UsbNotification.RegisterUsbDeviceNotification(this.Handle);


			ResetEnabledToolBarItems();


			// Writing mode grays the list, locks the operation mode and hides the transfer button.
			// Without a pedal it also shows the red connect message.
			if (appMode == AppMode.Writing)
			{
				shortCutKeyListView.ForeColor = Color.Gray;
				opModeComboBox.Enabled = false;

				ResetTransferButton();
				ResetMessageLabel();

				// Switching TopMost on and then off lifts the window above others without leaving
				// it pinned there; Activate then gives it focus.
				TopMost = true;
				TopMost = false;
				Activate();
			}
		}

		//--------------------------------------------------------------------//
		// MainForm_FormClosing
		//--------------------------------------------------------------------//
		private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			DebugLog.TraceDbg(string.Format("({0}:{1})", MainForm.className, MethodBase.GetCurrentMethod().Name));

			// Closing through the close button or Exit has already run ClosingFormProc, which sets
			// acceptedCloseForm. Other closes, such as the title-bar button, run it here, and a
			// false result cancels the close.
			if (!acceptedCloseForm)
			{
				if (!ClosingFormProc())
				{
					e.Cancel = true;
					return;
				}
			}

			// Releases resources once the close is certain: the floating message, the single
			// pedal, any pedals opened when duplicates were detected, and the device notification.
			FloatingMsgForm.CloseFloatingMessage();

			if (footSwitch != null)
			{
				footSwitch.CloseFootSwitch();
				footSwitch = null;
			}

			footSwitchList.CloseAllFootSwitch();

			if (hNotification != IntPtr.Zero)
			{
				UsbNotification.UnregisterUsbDeviceNotification(hNotification);
			}
		}

		//--------------------------------------------------------------------//
		// MainForm_Activated
		//--------------------------------------------------------------------//
		private void MainForm_Activated(object sender, EventArgs e)
		{
			DebugLog.TraceDbg(string.Format("({0}:{1})", MainForm.className, MethodBase.GetCurrentMethod().Name));

			// Returning to the window on the test tab reinstalls the hook that Deactivate removed,
			// starting from an empty captured combination.
			if (mainTabControl.SelectedIndex == MAINTABINDEX_TEST && footSwitch != null)
			{
				editShortCut.ClearTemplateShortCut();
				keyboardHook.RegisterKeyboardHook(this.Handle, true);
			}
		}

		//--------------------------------------------------------------------//
		// MainForm_Deactivate
		//--------------------------------------------------------------------//
		private void MainForm_Deactivate(object sender, EventArgs e)
		{
			DebugLog.TraceDbg(string.Format("({0}:{1})", MainForm.className, MethodBase.GetCurrentMethod().Name));

			// Moving focus off the list view fires its Leave handler, which writes any row edit
			// back. The hook is then removed so keys typed in other windows are not captured.
			LeaveShortCutKeyListViewFocus();
			keyboardHook.UnregisterKeyboardHook();
		}

		//--------------------------------------------------------------------//
		// deviceComboBox_SelectedIndexChanged
		//--------------------------------------------------------------------//
		private void deviceComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			string methodName = string.Format("({0}:{1})", MainForm.className, MethodBase.GetCurrentMethod().Name);
			DebugLog.TraceDbg(string.Format("{0} {1}", methodName, deviceComboBox.Text));

			// Unless the combo is being filled by code, reselecting the same device does nothing.
			// The Length check keeps the first selection, made when nothing was remembered yet,
			// from counting as unchanged.
			if (!selectDeviceComboBox && selectedDeviceComboBox.Length > 0 &&
				selectedDeviceComboBox == deviceComboBox.Text)
			{
				DebugLog.TraceDbg(string.Format("{0} Not changed", methodName));
				return;
			}

			// save template
			bool checkTemplate = true;
			// No save prompt appears when there is no working copy or when ResetDeviceComboBox
			// drives the change.
			if (template == null || selectDeviceComboBox)
			{
				checkTemplate = false;
			}

			if (checkTemplate)
			{
				// Compares the working copy with the stored template of the same title. A title
				// with no stored template, where GetTemplate returns null, skips the prompt.
				Template storedTemplate = templateList.GetTemplate(GetSelectedTargetComboBoxItem());
				if (storedTemplate != null && !template.EqualTemplate(storedTemplate))
				{
					// Yes saves and goes on even if saving fails, No drops the edits, and Cancel
					// puts the old device back.
					DialogResult ret = MessageForm.Show(Localize.GetString("IDS_Message_SaveTemplate"), Localize.GetString("IDS_AppName_Title"), MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
					if (ret == DialogResult.Yes)
					{
						if (!SaveTemplate(false))
						{
							DebugLog.TraceErr(string.Format("{0} Failed to save template", methodName));
						}
					}
					else if (ret == DialogResult.Cancel)
					{
						// Setting the old item re-enters this handler, which stops at the
						// not-changed check because selectedDeviceComboBox still holds the old
						// text.
						deviceComboBox.SelectedItem = selectedDeviceComboBox;
						return;
					}
				}
			}

			// The target list is rebuilt for the new device. With a pedal attached in setting mode
			// the current-device entry is preselected; otherwise the last used template title is,
			// falling back to the first entry.
			if (footSwitch != null && appMode == AppMode.Setting)
			{
				ResetTargetComboBox(Localize.GetString("IDS_Curret_Device"));
			}
			else
			{
				ResetTargetComboBox(Settings.GetInstance().lastSelectedTemplate);
			}

			// The setting and the remembered text are updated last, after any cancel has already
			// returned.
			Settings.GetInstance().lastSelectedDevice = ConvertDeviceComboBoxItemToDeviceName(deviceComboBox.Text);

			selectedDeviceComboBox = deviceComboBox.Text;
		}

		//--------------------------------------------------------------------//
		// mainTabControl_SelectedIndexChanged
		//--------------------------------------------------------------------//
		private void mainTabControl_SelectedIndexChanged(object sender, EventArgs e)
		{
			string methodName = string.Format("({0}:{1})", MainForm.className, MethodBase.GetCurrentMethod().Name);
			DebugLog.TraceDbg(string.Format("{0} {1}", methodName, mainTabControl.SelectedIndex));

			// On the layout tab the hook is wanted only while the list view has focus, so
			// switching to that tab drops it. The test tab hooks at once when a pedal is open.
			if (mainTabControl.SelectedIndex == MAINTABINDEX_CONFIG)
			{
				keyboardHook.UnregisterKeyboardHook();
			}

			if (mainTabControl.SelectedIndex == MAINTABINDEX_TEST && footSwitch != null)
			{
				editShortCut.ClearTemplateShortCut();
				keyboardHook.RegisterKeyboardHook(this.Handle, true);
			}

			// The transfer button is shown only on the layout tab.
			ResetTransferButton();
		}

		//--------------------------------------------------------------------//
		// targetComboBox_SelectedIndexChanged
		//    Selected Template Type
		//--------------------------------------------------------------------//
		private void targetComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			string methodName = string.Format("({0}:{1})", MainForm.className, MethodBase.GetCurrentMethod().Name);
			DebugLog.TraceDbg(string.Format("{0} {1}", methodName, targetComboBox.Text));

			// Entries rewritten in place by ResetSelectedTargetComboBoxItem or
			// RemoveEditedMarkTargetComboBoxItems must not reload the working copy.
			if (ignoreTargetComboBoxSelectedIndexChanged)
			{
				DebugLog.TraceDbg(string.Format("{0} Ignore", methodName));
				return;
			}


			// Selecting the entry that is already loaded does nothing, unless a reset or a
			// programmatic fill asks for a fresh load. selectedTargetComboBox holds the title
			// without the edited mark.
			if (!resetControls && !selectTargetComboBox && selectedTargetComboBox.Length > 0 &&
				selectedTargetComboBox == GetSelectedTargetComboBoxItem())
			{
				DebugLog.TraceDbg(string.Format("{0} Not changed", methodName));
				return;
			}

			// save template
			bool checkTemplate = true;
			// The prompt is skipped when there is nothing to lose or when the change comes from
			// code: a reread, a list rebuild, or the reselection done by save-as.
			if (template == null || resetControls || selectTargetComboBox || saveTemplateAs)
			{
				checkTemplate = false;
			}

			if (checkTemplate)
			{
				// Leaving the current-device entry compares the working copy with the pedal's
				// template and offers a transfer. Leaving a named template offers a save instead.
				if (footSwitch != null && selectedTargetComboBox == Localize.GetString("IDS_Curret_Device"))
				{
					if (!footSwitch.template.EqualTemplate(template))
					{
						DialogResult ret = MessageForm.Show(Localize.GetString("IDS_Message_TransferToFootSwitch"), Localize.GetString("IDS_AppName_Title"), MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
						if (ret == DialogResult.Yes)
						{
							// Yes transfers and moves on whether or not the transfer succeeds;
							// only success shows the completion message.
							if (!TransferSettingsToFootSwitch()) {
								DebugLog.TraceErr(string.Format("{0} Failed to transfer settings", methodName));
							}
							else
							{
								ShowFloatingMessage(Localize.GetString("IDS_Message_Setting_complete"), 1000);
							}
						}
						else if (ret == DialogResult.Cancel)
						{
							// Cancel reselects the entry being left. That entry may still carry
							// the edited mark, so the marked text is used when the plain title is
							// not in the list. Example: leaving an edited "Work" finds only "Work
							// *". Re-entry stops at the not-changed check, and
							// ResetSelectedTargetComboBoxItem refreshes the mark.
							string restoreTargetComboBoxSelectedItem = selectedTargetComboBox;
							if (!targetComboBox.Items.Contains(restoreTargetComboBoxSelectedItem))
							{
								restoreTargetComboBoxSelectedItem += EDITEDMARK;
							}
							targetComboBox.SelectedItem = restoreTargetComboBoxSelectedItem;
							ResetSelectedTargetComboBoxItem();
							return;
						}
					}
				}
				else
				{
					// Same prompt as in the device handler, checked against the stored template of
					// the title being left.
					Template storedTemplate = templateList.GetTemplate(selectedTargetComboBox);
					if (storedTemplate != null && !template.EqualTemplate(storedTemplate))
					{
						DialogResult ret = MessageForm.Show(Localize.GetString("IDS_Message_SaveTemplate"), Localize.GetString("IDS_AppName_Title"), MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
						if (ret == DialogResult.Yes)
						{
							if (!SaveTemplate(false))
							{
								DebugLog.TraceErr(string.Format("{0} Failed to save template", methodName));
							}
						}
						else if (ret == DialogResult.Cancel)
						{
							// Same restoration of the previous entry as in the transfer branch
							// above.
							string restoreTargetComboBoxSelectedItem = selectedTargetComboBox;
							if (!targetComboBox.Items.Contains(restoreTargetComboBoxSelectedItem))
							{
								restoreTargetComboBoxSelectedItem += EDITEDMARK;
							}
							targetComboBox.SelectedItem = restoreTargetComboBoxSelectedItem;
							ResetSelectedTargetComboBoxItem();
							return;
						}
					}
				}
			}


			// The serial number box shows the pedal's serial only while the current-device entry
			// is selected, and is cleared otherwise.
			string serialId = string.Empty;
			if (SelectedCurrentFootSwitch())
			{
				serialId = footSwitch.serialId;
			}
			serialNumTextBox.Text = serialId;


			// Order matters: ResetTemplate loads the new working copy first, because the list
			// view, the operation mode and the toolbar state are all read from it.
			ResetTemplate();
			ResetFootSwitchPictureBox();
			ResetShortCutKeyListView();

			// Forgetting the remembered mode makes the operation-mode handler act on the selection
			// that ResetOperationModeComboBox sets, instead of treating it as unchanged.
			selectedOpModeComboBox = string.Empty;
			ResetOperationModeComboBox();

			ResetEnabledToolBarItems();

			// Titles are stored without the edited mark.
			Settings.GetInstance().lastSelectedTemplate = GetSelectedTargetComboBoxItem();
			selectedTargetComboBox = GetSelectedTargetComboBoxItem();

			// A freshly loaded working copy has no edits, so marks left on any entry, such as the
			// one just left, are cleared.
			RemoveEditedMarkTargetComboBoxItems();
		}

		//--------------------------------------------------------------------//
		// infoPictureBox_MouseEnter
		//--------------------------------------------------------------------//
		private void infoPictureBox_MouseEnter(object sender, EventArgs e)
		{
			DebugLog.TraceDbg(string.Format("({0}:{1})", MainForm.className, MethodBase.GetCurrentMethod().Name));

			// A new tooltip is created on each entry and the previous one is disposed, so at most
			// one exists.
			if (infoToolTip != null)
			{
				infoToolTip.Dispose();
			}

			infoToolTip = new ToolTip();
			infoToolTip.Active = true;
			infoToolTip.SetToolTip(infoPictureBox, Localize.GetString("IDS_Tooltip_Info"));
		}

		//--------------------------------------------------------------------//
		// infoPictureBox_MouseLeave
		//--------------------------------------------------------------------//
		private void infoPictureBox_MouseLeave(object sender, EventArgs e)
		{
			DebugLog.TraceDbg(string.Format("({0}:{1})", MainForm.className, MethodBase.GetCurrentMethod().Name));

			// Disposing on leave keeps the tooltip from lingering after the mouse moves away.
			if (infoToolTip != null)
			{
				infoToolTip.Dispose();
			}
			infoToolTip = null;
		}

		//--------------------------------------------------------------------//
		// shortCutKeyListView_ColumnWidthChanging
		//--------------------------------------------------------------------//
		private void shortCutKeyListView_ColumnWidthChanging(object sender, ColumnWidthChangingEventArgs e)
		{
			// Column resizing is refused, which keeps the fixed widths set in InitializeControls.
			e.NewWidth = shortCutKeyListView.Columns[e.ColumnIndex].Width;
			e.Cancel = true;
		}

		//--------------------------------------------------------------------//
		// shortCutKeyListView_ItemSelectionChanged
		//--------------------------------------------------------------------//
		private void shortCutKeyListView_ItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
		{
			// In writing mode any row the user selects is deselected at once, so no edit can
			// start.
			if (appMode == AppMode.Writing)
			{
				if (e.IsSelected)
				{
					e.Item.Selected = false;
				}
			}
		}

		//--------------------------------------------------------------------//
		// shortCutKeyListView_SelectedIndexChanged
		//--------------------------------------------------------------------//
		private void shortCutKeyListView_SelectedIndexChanged(object sender, EventArgs e)
		{
			string methodName = string.Format("({0}:{1})", MainForm.className, MethodBase.GetCurrentMethod().Name);
			DebugLog.TraceDbg(string.Format("{0} {1}", methodName, shortCutKeyListView.SelectedItems.Count));

			// Writing mode never edits rows.
			if (appMode == AppMode.Writing)
			{
				return;
			}

			// When no row is selected, the row under edit is written back to the working copy.
			// When a row is selected, its shortcut is loaded into editShortCut.
			if (shortCutKeyListView.SelectedItems.Count == 0)
			{
				StopShortCutKeyEdit();
			}
			else
			{
				StartShortCutKeyEdit();
			}

			ResetRadioButtonBackColorInShortCutKeyListView();
		}

		//--------------------------------------------------------------------//
		// ShortCutKeyListView_Enter
		//--------------------------------------------------------------------//
		private void shortCutKeyListView_Enter(object sender, EventArgs e)
		{
			string methodName = string.Format("({0}:{1})", MainForm.className, MethodBase.GetCurrentMethod().Name);
			DebugLog.TraceDbg(string.Format("{0} {1}", methodName, shortCutKeyListView.SelectedItems.Count));

			// Key capture for the layout tab is active only while the list view has focus. False
			// is passed here; the test tab passes true.
			keyboardHook.RegisterKeyboardHook(this.Handle, false);

			// Focus may arrive with a row already selected, in which case editing resumes on that
			// row. Mono also raises Enter on every click inside the list, with no Leave before it;
			// a row already in edit is then not reloaded, so its edit is kept.
			if (shortCutKeyListView.SelectedItems.Count > 0 && editListViewRow == -1)
			{
				StartShortCutKeyEdit();
			}

			ResetRadioButtonBackColorInShortCutKeyListView();
		}

		//--------------------------------------------------------------------//
		// ShortCutKeyListView_Leave
		//--------------------------------------------------------------------//
		private void shortCutKeyListView_Leave(object sender, EventArgs e)
		{
			DebugLog.TraceDbg(string.Format("({0}:{1})", MainForm.className, MethodBase.GetCurrentMethod().Name));

			// Losing focus ends key capture and commits the row under edit.
			keyboardHook.UnregisterKeyboardHook();

			StopShortCutKeyEdit();

			ResetRadioButtonBackColorInShortCutKeyListView();
		}

		//--------------------------------------------------------------------//
		// shortCutKeyListView_MouseMove
		//--------------------------------------------------------------------//
		private void shortCutKeyListView_MouseMove(object sender, MouseEventArgs e)
		{
			// Finds the cell under the cursor in client coordinates.
			ListViewItem.ListViewSubItem testSubItem = shortCutKeyListView.HitTest(shortCutKeyListView.PointToClient(Control.MousePosition)).SubItem;
			bool hasShortCutSubItem = false; // Shortcut 
			string toolTip = string.Empty;
			// A tooltip appears only on cells tagged as shortcut cells, whose tag
			// ResetShortCutKeyListView sets to the localized column title. It also requires the
			// text to be at least as wide as the shortcut column, which is column 2, so the text
			// may be cut off.
			if (testSubItem != null &&
				testSubItem.Tag != null && testSubItem.Tag.ToString() == Localize.GetString("IDS_Shortcut") &&
				shortCutKeyListView.Columns[2].Width <= Utility.MeasureStringWidth(testSubItem.Text, shortCutKeyListView.Font))
			{
				toolTip = testSubItem.Text;
				hasShortCutSubItem = true;
			}

			if (hasShortCutSubItem)
			{
				// The tooltip is recreated only when its text would change, so moving within the
				// same cell does not restart it.
				if (shortCutKeyToolTip == null || shortCutKeyToolTip.GetToolTip(shortCutKeyListView) != toolTip)
				{
					if (shortCutKeyToolTip != null)
					{
						shortCutKeyToolTip.Dispose();
					}

					shortCutKeyToolTip = new ToolTip();
					shortCutKeyToolTip.Active = hasShortCutSubItem;
					shortCutKeyToolTip.SetToolTip(shortCutKeyListView, toolTip);
				}
			}
			else
			{
				// Outside a qualifying cell the tooltip is disposed.
				if (shortCutKeyToolTip != null)
				{
					shortCutKeyToolTip.Dispose();
				}

				shortCutKeyToolTip = null;
			}
		}

		//--------------------------------------------------------------------//
		// listViewClearButton_Click
		//--------------------------------------------------------------------//
		private void listViewClearButton_Click(object sender, EventArgs e)
		{
			string methodName = string.Format("({0}:{1})", MainForm.className, MethodBase.GetCurrentMethod().Name);
			DebugLog.TraceDbg(methodName);

			// The clear button exists only while a row is in edit.
			if (listViewClearButton == null)
			{
				DebugLog.TraceErr(string.Format("{0} No listViewButton", methodName));
				return;
			}

			// Clearing empties the keys and modifiers but keeps the row's action type, which
			// belongs to the radio panel rather than to key capture. The cell shows the empty
			// shortcut at once; the working copy is updated when the edit ends.
			byte type = editShortCut.type;

			editShortCut.ClearTemplateShortCut();
			editShortCut.type = type;
			ResetShortCutKeyInSelectedRowForEdit();

			// Focus goes back to the list view so that key capture, registered on Enter and
			// dropped on Leave, continues for the row.
			if (shortCutKeyListView.SelectedItems.Count > 0)
			{
				shortCutKeyListView.Focus();
			}

			// The edited mark is recomputed through IsEditedTemplate with the cleared keys
			// applied.
			ResetSelectedTargetComboBoxItem();
		}

		//--------------------------------------------------------------------//
		// listViewRadioButtonPanel_CheckedChanged
		//--------------------------------------------------------------------//
		private void listViewRadioButtonPanel_CheckedChanged(object sender, ListViewRadioButtonPanel.RadioButtonPanelEventArgs e)
		{
			string methodName = string.Format("({0}:{1})", MainForm.className, MethodBase.GetCurrentMethod().Name);
			DebugLog.TraceDbg(string.Format("{0} {1} {2}", methodName, e.row, e.checkedIndex));

			// Radio panels write the action type straight into the working copy's button for their
			// row, independently of key capture.
			TemplateDevice templateDevice = GetTemplateDeviceFromTemplate();
			if (templateDevice == null)
			{
				DebugLog.TraceErr(string.Format("{0} Failed to get template device", methodName));
				return;
			}

			if (templateDevice.buttonList.Count <= e.row)
			{
				DebugLog.TraceErr(string.Format("{0} Invalid row {1}", methodName, e.row));
				return;
			}

			TemplateButton templateButton = templateDevice.buttonList[e.row];
			byte type = 0;
			// Maps the radio position to a type: 0 is FS_ST_TYPE1, 1 is FS_ST_TYPE2 and 2 is
			// FS_ST_TYPE0, the inverse of the mapping in ResetShortCutKeyListView. Any other index
			// gives 0.
			if (e.checkedIndex == 0) {
				type = FootSwitch.FS_ST_TYPE1;
			}
			if (e.checkedIndex == 1) {
				type = FootSwitch.FS_ST_TYPE2;
			}
			if (e.checkedIndex == 2) {
				type = FootSwitch.FS_ST_TYPE0;
			}

			// An open row edit keeps this value, because SetEditInfoToTemplate restores the
			// button's type after copying the captured keys over it.
			templateButton.shortCut.type = type;

			// Clearing selection and focus ends any row edit through the SelectedIndexChanged
			// handler, which writes the captured keys back.
			foreach (ListViewItem item in shortCutKeyListView.Items)
			{
				if (item.Selected) {
					item.Selected = false;
				}
				if (item.Focused) {
					item.Focused = false;
				}
			}

			ResetSelectedTargetComboBoxItem();
		}

		//--------------------------------------------------------------------//
		// opModeComboBox_SelectedIndexChanged
		//--------------------------------------------------------------------//
		private void opModeComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			string methodName = string.Format("({0}:{1})", MainForm.className, MethodBase.GetCurrentMethod().Name);
			DebugLog.TraceDbg(string.Format("{0} {1}", methodName, opModeComboBox.Text));

			// An empty remembered text never matches, so the first selection after a reset is
			// always applied.
			if (selectedOpModeComboBox.Length > 0 && selectedOpModeComboBox == opModeComboBox.Text)
			{
				DebugLog.TraceDbg(string.Format("{0} Not changed", methodName));
				return;
			}

			TemplateDevice templateDevice = GetTemplateDeviceFromTemplate();
			if (templateDevice == null)
			{
				DebugLog.TraceErr(string.Format("{0} Failed to get template device", methodName));
				return;
			}

			// Vendor writes USBMODE_HID_VENDOR alone. Keyboard writes the vendor and keyboard
			// flags together, and ResetOperationModeComboBox reads that back by testing the
			// keyboard bit.
			if (opModeComboBox.SelectedIndex == OPMODECOMBOINDEX_VENDOR)
			{
				templateDevice.defaultUsbMode = FootSwitch.USBMODE_HID_VENDOR;
			}
			else
			{
				templateDevice.defaultUsbMode = FootSwitch.USBMODE_HID_VENDOR | FootSwitch.USBMODE_HID_KEYBOARD;
			}

			selectedOpModeComboBox = opModeComboBox.Text;

			// The mode change counts as an edit for the mark.
			ResetSelectedTargetComboBoxItem();
		}

		//--------------------------------------------------------------------//
		// logTextBox_KeyDown
		//--------------------------------------------------------------------//
		private void logTextBox_KeyDown(object sender, KeyEventArgs e)
		{
			// Ctrl+A selects the whole log text.
			if (e.Control && e.KeyCode == Keys.A)
			{
				logTextBox.SelectAll();
			}
		}

		//--------------------------------------------------------------------//
		// clearButton_Click
		//--------------------------------------------------------------------//
		private void clearButton_Click(object sender, EventArgs e)
		{
			DebugLog.TraceDbg(string.Format("({0}:{1})", MainForm.className, MethodBase.GetCurrentMethod().Name));

			ClearLogMessage();
		}

		//--------------------------------------------------------------------//
		// transferButton_Click
		//--------------------------------------------------------------------//
		private void transferButton_Click(object sender, EventArgs e)
		{
			string methodName = string.Format("({0}:{1})", MainForm.className, MethodBase.GetCurrentMethod().Name);
			DebugLog.TraceDbg(methodName);

			// A failed transfer is only traced; success shows a floating completion message.
			if (!TransferSettingsToFootSwitch())
			{
				DebugLog.TraceErr(string.Format("{0} Failed to transfer settings", methodName));
				return;
			}

			ShowFloatingMessage(Localize.GetString("IDS_Message_Setting_complete"), 1000);
		}

		//--------------------------------------------------------------------//
		// closeButton_Click
		//--------------------------------------------------------------------//
		private void closeButton_Click(object sender, EventArgs e)
		{
			DebugLog.TraceDbg(string.Format("({0}:{1})", MainForm.className, MethodBase.GetCurrentMethod().Name));

			// Unsaved changes are settled first; a cancel, or a failed save or transfer, keeps the
			// form open.
			if (!ClosingFormProc())
			{
				return;
			}

			Close();
		}

		/// <summary>
		/// Disposes the designer components when disposing explicitly, then the form itself.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Designer layout: creates the controls with placeholder texts and sizes and wires their
		/// events. InitializeControls later replaces the texts and widens controls for the
		/// localized strings.
		/// </summary>
		private void InitializeComponent()
		{
			this.mainMenuStrip = new System.Windows.Forms.MenuStrip();
			this.deviceLabel = new System.Windows.Forms.Label();
			this.deviceComboBox = new System.Windows.Forms.ComboBox();
			this.mainTabControl = new System.Windows.Forms.TabControl();
			this.tabPage1 = new System.Windows.Forms.TabPage();
			this.infoPictureBox = new System.Windows.Forms.PictureBox();
			this.footSwitchPictureBox = new System.Windows.Forms.PictureBox();
			this.opModeComboBox = new System.Windows.Forms.ComboBox();
			this.opModeLabel = new System.Windows.Forms.Label();
			this.shortCutKeyListView = new System.Windows.Forms.ListView();
			this.targetComboBox = new System.Windows.Forms.ComboBox();
			this.targetLabel = new System.Windows.Forms.Label();
			this.tabPage2 = new System.Windows.Forms.TabPage();
			this.clearButton = new System.Windows.Forms.Button();
			this.logTextBox = new System.Windows.Forms.TextBox();
			this.closeButton = new System.Windows.Forms.Button();
			this.transferButton = new System.Windows.Forms.Button();
			this.messageLabel = new System.Windows.Forms.Label();
			this.mainToolStrip = new System.Windows.Forms.ToolStrip();
			this.serialNumLabel = new System.Windows.Forms.Label();
			this.serialNumTextBox = new System.Windows.Forms.TextBox();
			this.mainTabControl.SuspendLayout();
			this.tabPage1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.infoPictureBox)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.footSwitchPictureBox)).BeginInit();
			this.tabPage2.SuspendLayout();
			this.SuspendLayout();
			// 
			// mainMenuStrip
			// 
			this.mainMenuStrip.Location = new System.Drawing.Point(0, 0);
			this.mainMenuStrip.Name = "mainMenuStrip";
			this.mainMenuStrip.Padding = new System.Windows.Forms.Padding(7, 2, 0, 2);
			this.mainMenuStrip.Size = new System.Drawing.Size(907, 24);
			this.mainMenuStrip.TabIndex = 0;
			this.mainMenuStrip.Text = "menuStrip1";
			// 
			// deviceLabel
			// 
			this.deviceLabel.AutoSize = true;
			this.deviceLabel.Location = new System.Drawing.Point(17, 80);
			this.deviceLabel.Name = "deviceLabel";
			this.deviceLabel.Size = new System.Drawing.Size(41, 15);
			this.deviceLabel.TabIndex = 1;
			this.deviceLabel.Text = "label1";
			// 
			// deviceComboBox
			// 
			this.deviceComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.deviceComboBox.FormattingEnabled = true;
			this.deviceComboBox.Location = new System.Drawing.Point(64, 77);
			this.deviceComboBox.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
			this.deviceComboBox.Name = "deviceComboBox";
			this.deviceComboBox.Size = new System.Drawing.Size(176, 23);
			this.deviceComboBox.TabIndex = 2;
			this.deviceComboBox.SelectedIndexChanged += new System.EventHandler(this.deviceComboBox_SelectedIndexChanged);
			// 
			// mainTabControl
			// 
			this.mainTabControl.Controls.Add(this.tabPage1);
			this.mainTabControl.Controls.Add(this.tabPage2);
			this.mainTabControl.Location = new System.Drawing.Point(21, 111);
			this.mainTabControl.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
			this.mainTabControl.Name = "mainTabControl";
			this.mainTabControl.SelectedIndex = 0;
			this.mainTabControl.Size = new System.Drawing.Size(866, 321);
			this.mainTabControl.TabIndex = 3;
			this.mainTabControl.SelectedIndexChanged += new System.EventHandler(this.mainTabControl_SelectedIndexChanged);
			// 
			// tabPage1
			// 
			this.tabPage1.Controls.Add(this.infoPictureBox);
			this.tabPage1.Controls.Add(this.footSwitchPictureBox);
			this.tabPage1.Controls.Add(this.opModeComboBox);
			this.tabPage1.Controls.Add(this.opModeLabel);
			this.tabPage1.Controls.Add(this.shortCutKeyListView);
			this.tabPage1.Controls.Add(this.targetComboBox);
			this.tabPage1.Controls.Add(this.targetLabel);
			this.tabPage1.Location = new System.Drawing.Point(4, 24);
			this.tabPage1.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
			this.tabPage1.Name = "tabPage1";
			this.tabPage1.Padding = new System.Windows.Forms.Padding(3, 4, 3, 4);
			this.tabPage1.Size = new System.Drawing.Size(858, 293);
			this.tabPage1.TabIndex = 0;
			this.tabPage1.Text = "tabPage1";
			this.tabPage1.UseVisualStyleBackColor = true;
			// 
			// infoPictureBox
			// 
			this.infoPictureBox.Location = new System.Drawing.Point(810, 37);
			this.infoPictureBox.Name = "infoPictureBox";
			this.infoPictureBox.Size = new System.Drawing.Size(20, 20);
			this.infoPictureBox.TabIndex = 10;
			this.infoPictureBox.TabStop = false;
			this.infoPictureBox.MouseEnter += new System.EventHandler(this.infoPictureBox_MouseEnter);
			this.infoPictureBox.MouseLeave += new System.EventHandler(this.infoPictureBox_MouseLeave);
			// 
			// footswitchPictureBox
			// 
			this.footSwitchPictureBox.Location = new System.Drawing.Point(28, 64);
			this.footSwitchPictureBox.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
			this.footSwitchPictureBox.Name = "footSwitchPictureBox";
			this.footSwitchPictureBox.Size = new System.Drawing.Size(300, 165);
			this.footSwitchPictureBox.TabIndex = 9;
			this.footSwitchPictureBox.TabStop = false;
			// 
			// opModeComboBox
			// 
			this.opModeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.opModeComboBox.FormattingEnabled = true;
			this.opModeComboBox.Location = new System.Drawing.Point(357, 249);
			this.opModeComboBox.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
			this.opModeComboBox.Name = "opModeComboBox";
			this.opModeComboBox.Size = new System.Drawing.Size(284, 23);
			this.opModeComboBox.TabIndex = 8;
			this.opModeComboBox.SelectedIndexChanged += new System.EventHandler(this.opModeComboBox_SelectedIndexChanged);
			// 
			// opModeLabel
			// 
			this.opModeLabel.AutoSize = true;
			this.opModeLabel.Location = new System.Drawing.Point(355, 231);
			this.opModeLabel.Name = "opModeLabel";
			this.opModeLabel.Size = new System.Drawing.Size(41, 15);
			this.opModeLabel.TabIndex = 7;
			this.opModeLabel.Text = "label1";
			// 
			// shortCutKeyListView
			// 
			this.shortCutKeyListView.Location = new System.Drawing.Point(350, 64);
			this.shortCutKeyListView.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
			this.shortCutKeyListView.Name = "shortCutKeyListView";
			this.shortCutKeyListView.Size = new System.Drawing.Size(480, 113);
			this.shortCutKeyListView.TabIndex = 6;
			this.shortCutKeyListView.UseCompatibleStateImageBehavior = false;
			this.shortCutKeyListView.ColumnWidthChanging += new System.Windows.Forms.ColumnWidthChangingEventHandler(this.shortCutKeyListView_ColumnWidthChanging);
			this.shortCutKeyListView.ItemSelectionChanged += new System.Windows.Forms.ListViewItemSelectionChangedEventHandler(this.shortCutKeyListView_ItemSelectionChanged);
			this.shortCutKeyListView.SelectedIndexChanged += new System.EventHandler(this.shortCutKeyListView_SelectedIndexChanged);
			this.shortCutKeyListView.Enter += new System.EventHandler(this.shortCutKeyListView_Enter);
			this.shortCutKeyListView.Leave += new System.EventHandler(this.shortCutKeyListView_Leave);
			this.shortCutKeyListView.MouseMove += new System.Windows.Forms.MouseEventHandler(this.shortCutKeyListView_MouseMove);
			// 
			// targetComboBox
			// 
			this.targetComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.targetComboBox.FormattingEnabled = true;
			this.targetComboBox.Location = new System.Drawing.Point(62, 15);
			this.targetComboBox.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
			this.targetComboBox.Name = "targetComboBox";
			this.targetComboBox.Size = new System.Drawing.Size(176, 23);
			this.targetComboBox.TabIndex = 4;
			this.targetComboBox.SelectedIndexChanged += new System.EventHandler(this.targetComboBox_SelectedIndexChanged);
			// 
			// targetLabel
			// 
			this.targetLabel.AutoSize = true;
			this.targetLabel.Location = new System.Drawing.Point(15, 18);
			this.targetLabel.Name = "targetLabel";
			this.targetLabel.Size = new System.Drawing.Size(41, 15);
			this.targetLabel.TabIndex = 3;
			this.targetLabel.Text = "label1";
			// 
			// tabPage2
			// 
			this.tabPage2.Controls.Add(this.clearButton);
			this.tabPage2.Controls.Add(this.logTextBox);
			this.tabPage2.Location = new System.Drawing.Point(4, 24);
			this.tabPage2.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
			this.tabPage2.Name = "tabPage2";
			this.tabPage2.Padding = new System.Windows.Forms.Padding(3, 4, 3, 4);
			this.tabPage2.Size = new System.Drawing.Size(858, 293);
			this.tabPage2.TabIndex = 1;
			this.tabPage2.Text = "tabPage2";
			this.tabPage2.UseVisualStyleBackColor = true;
			// 
			// clearButton
			// 
			this.clearButton.Location = new System.Drawing.Point(738, 17);
			this.clearButton.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
			this.clearButton.Name = "clearButton";
			this.clearButton.Size = new System.Drawing.Size(100, 25);
			this.clearButton.TabIndex = 1;
			this.clearButton.Text = "button1";
			this.clearButton.UseVisualStyleBackColor = true;
			this.clearButton.Click += new System.EventHandler(this.clearButton_Click);
			// 
			// logTextBox
			// 
			this.logTextBox.Location = new System.Drawing.Point(8, 12);
			this.logTextBox.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
			this.logTextBox.Multiline = true;
			this.logTextBox.Name = "logTextBox";
			this.logTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.logTextBox.Size = new System.Drawing.Size(711, 274);
			this.logTextBox.TabIndex = 0;
			this.logTextBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.logTextBox_KeyDown);
			// 
			// closeButton
			// 
			this.closeButton.Location = new System.Drawing.Point(785, 448);
			this.closeButton.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
			this.closeButton.Name = "closeButton";
			this.closeButton.Size = new System.Drawing.Size(100, 25);
			this.closeButton.TabIndex = 4;
			this.closeButton.Text = "button1";
			this.closeButton.UseVisualStyleBackColor = true;
			this.closeButton.Click += new System.EventHandler(this.closeButton_Click);
			// 
			// transferButton
			// 
			this.transferButton.Location = new System.Drawing.Point(632, 448);
			this.transferButton.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
			this.transferButton.Name = "transferButton";
			this.transferButton.Size = new System.Drawing.Size(147, 25);
			this.transferButton.TabIndex = 5;
			this.transferButton.Text = "button2";
			this.transferButton.UseVisualStyleBackColor = true;
			this.transferButton.Click += new System.EventHandler(this.transferButton_Click);
			// 
			// messageLabel
			// 
			this.messageLabel.AutoSize = true;
			this.messageLabel.Location = new System.Drawing.Point(23, 454);
			this.messageLabel.Name = "messageLabel";
			this.messageLabel.Size = new System.Drawing.Size(41, 15);
			this.messageLabel.TabIndex = 6;
			this.messageLabel.Text = "label1";
			// 
			// mainToolStrip
			// 
			this.mainToolStrip.Location = new System.Drawing.Point(0, 24);
			this.mainToolStrip.Name = "mainToolStrip";
			this.mainToolStrip.Size = new System.Drawing.Size(907, 25);
			this.mainToolStrip.TabIndex = 7;
			this.mainToolStrip.Text = "toolStrip1";
			// 
			// serialNumLabel
			// 
			this.serialNumLabel.AutoSize = true;
			this.serialNumLabel.Location = new System.Drawing.Point(278, 80);
			this.serialNumLabel.Name = "serialNumLabel";
			this.serialNumLabel.Size = new System.Drawing.Size(41, 15);
			this.serialNumLabel.TabIndex = 8;
			this.serialNumLabel.Text = "label1";
			// 
			// serialNumTextBox
			// 
			this.serialNumTextBox.Location = new System.Drawing.Point(330, 77);
			this.serialNumTextBox.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
			this.serialNumTextBox.Name = "serialNumTextBox";
			this.serialNumTextBox.Size = new System.Drawing.Size(176, 21);
			this.serialNumTextBox.TabIndex = 9;
			// 
			// MainForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(907, 493);
			this.Controls.Add(this.serialNumTextBox);
			this.Controls.Add(this.serialNumLabel);
			this.Controls.Add(this.mainToolStrip);
			this.Controls.Add(this.messageLabel);
			this.Controls.Add(this.transferButton);
			this.Controls.Add(this.closeButton);
			this.Controls.Add(this.mainTabControl);
			this.Controls.Add(this.deviceComboBox);
			this.Controls.Add(this.deviceLabel);
			this.Controls.Add(this.mainMenuStrip);
			this.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.MainMenuStrip = this.mainMenuStrip;
			this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
			this.Name = "MainForm";
			this.Text = "Form1";
			this.Activated += new System.EventHandler(this.MainForm_Activated);
			this.Deactivate += new System.EventHandler(this.MainForm_Deactivate);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
			this.Load += new System.EventHandler(this.MainForm_Load);
			this.mainTabControl.ResumeLayout(false);
			this.tabPage1.ResumeLayout(false);
			this.tabPage1.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.infoPictureBox)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.footSwitchPictureBox)).EndInit();
			this.tabPage2.ResumeLayout(false);
			this.tabPage2.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		//--------------------------------------------------------------------//
		// FileMenu_DropDownOpening
		//--------------------------------------------------------------------//
		private void FileMenu_DropDownOpening(object sender, EventArgs e)
		{
			DebugLog.TraceDbg(string.Format("({0}:{1})", MainForm.className, MethodBase.GetCurrentMethod().Name));

			// Every item starts enabled and each rule below only disables, so the rules combine as
			// a logical AND.
			bool newTemplateMenuEnabled = true;
			bool loadTemplateMenuEnabled = true;
			bool saveMenuEnabled = true;
			bool saveTemplateAsMenuEnabled = true;
			bool deleteTemplateMenuEnabled = true;
			bool selectDisplayLangMenuEnabled = true;
			bool readMenuEnabled = true;
			bool transferMenuEnabled = true;
			bool resetMenuEnabled = true;
			bool exitMenuEnabled = true;

			// The current-device entry is not a stored template, so Save and Delete are disabled
			// on it.
			if (SelectedCurrentFootSwitch())
			{
				saveMenuEnabled = false;
				deleteTemplateMenuEnabled = false;
			}

			// Default templates cannot be deleted.
			if (template != null && template.isDefault)
			{
				deleteTemplateMenuEnabled = false;
			}

			// Device actions need an open pedal.
			if (footSwitch == null)
			{
				readMenuEnabled = false;
				transferMenuEnabled = false;
				resetMenuEnabled = false;
			}


			// Writing mode leaves only Exit enabled in this menu.
			if (appMode == AppMode.Writing)
			{
				newTemplateMenuEnabled = false;
				loadTemplateMenuEnabled = false;
				saveMenuEnabled = false;
				saveTemplateAsMenuEnabled = false;
				deleteTemplateMenuEnabled = false;
				selectDisplayLangMenuEnabled = false;
				readMenuEnabled = false;
				transferMenuEnabled = false;
				resetMenuEnabled = false;
			}

			newTemplateMenuItem.Enabled = newTemplateMenuEnabled;
			loadTemplateMenuItem.Enabled = loadTemplateMenuEnabled;
			saveMenuItem.Enabled = saveMenuEnabled;
			saveTemplateAsMenuItem.Enabled = saveTemplateAsMenuEnabled;
			deleteTemplateMenuItem.Enabled = deleteTemplateMenuEnabled;
			selectDisplayLanguageMenuItem.Enabled = selectDisplayLangMenuEnabled;
			readFromDeviceMenuItem.Enabled = readMenuEnabled;
			transferToDeviceMenuItem.Enabled = transferMenuEnabled;
			resetDeviceMenuItem.Enabled = resetMenuEnabled;
			exitMenuItem.Enabled = exitMenuEnabled;
		}

		//--------------------------------------------------------------------//
		// HelpMenu_DropDownOpening
		//--------------------------------------------------------------------//
		private void HelpMenu_DropDownOpening(object sender, EventArgs e)
		{
			DebugLog.TraceDbg(string.Format("({0}:{1})", MainForm.className, MethodBase.GetCurrentMethod().Name));

			// Help items are always enabled; the handler only sets their state each time the menu
			// opens.
			bool contentsMenuEnabled = true;
			bool legalInformationMenuEnabled = true;
			bool aboutMenuEnabled = true;

			contentsMenuItem.Enabled = contentsMenuEnabled;
			legalInformationMenuItem.Enabled = legalInformationMenuEnabled;
			aboutMenuItem.Enabled = aboutMenuEnabled;
		}

		//--------------------------------------------------------------------//
		// NewTemplateMenuItem_Click
		//--------------------------------------------------------------------//
		private void NewTemplateMenuItem_Click(object sender, EventArgs e)
		{
			string methodName = string.Format("({0}:{1})", MainForm.className, MethodBase.GetCurrentMethod().Name);
			DebugLog.TraceDbg(methodName);

			// NewTemplate copies the default template and asks for a title; a cancelled title
			// dialog shows up here as a traced failure.
			if (!NewTemplate())
			{
				DebugLog.TraceErr(string.Format("{0} Failed to add new template", methodName));
				return;
			}

			return;
		}

		//--------------------------------------------------------------------//
		// LoadTemplateMenuItem_Click
		//--------------------------------------------------------------------//
		private void LoadTemplateMenuItem_Click(object sender, EventArgs e)
		{
			string methodName = string.Format("({0}:{1})", MainForm.className, MethodBase.GetCurrentMethod().Name);
			DebugLog.TraceDbg(methodName);

			if (!LoadTemplate())
			{
				DebugLog.TraceErr(string.Format("{0} Failed to load template", methodName));
				return;
			}

			return;
		}

		//--------------------------------------------------------------------//
		// SaveMenuItem_Click
		//--------------------------------------------------------------------//
		private void SaveMenuItem_Click(object sender, EventArgs e)
		{
			string methodName = string.Format("({0}:{1})", MainForm.className, MethodBase.GetCurrentMethod().Name);
			DebugLog.TraceDbg(methodName);

			// Save on the current-device entry passes true, which makes SaveTemplate run save-as.
			if (!SaveTemplate(SelectedCurrentFootSwitch()))
			{
				DebugLog.TraceErr(string.Format("{0} Failed to save template", methodName));
				return;
			}

			return;
		}

		//--------------------------------------------------------------------//
		// SaveTemplateAsMenuItem_Click
		//--------------------------------------------------------------------//
		private void SaveTemplateAsMenuItem_Click(object sender, EventArgs e)
		{
			string methodName = string.Format("({0}:{1})", MainForm.className, MethodBase.GetCurrentMethod().Name);
			DebugLog.TraceDbg(methodName);

			if (!SaveTemplateAs())
			{
				DebugLog.TraceErr(string.Format("{0} Failed SaveTemplateAsMenuItemProc", methodName));
				return;
			}

			return;
		}

		//--------------------------------------------------------------------//
		// DeleteTemplateMenuItem_Click
		//--------------------------------------------------------------------//
		private void DeleteTemplateMenuItem_Click(object sender, EventArgs e)
		{
			string methodName = string.Format("({0}:{1})", MainForm.className, MethodBase.GetCurrentMethod().Name);
			DebugLog.TraceDbg(methodName);


			// A missing or default template cannot be removed; the default check is the same rule
			// that disables the menu item and toolbar button.
			if (template == null)
			{
				DebugLog.TraceErr(string.Format("{0} No template", methodName));
				return;
			}

			if (template.isDefault)
			{
				DebugLog.TraceErr(string.Format("{0} Can't remove default template", methodName));
				return;
			}

			if (MessageForm.Show(Localize.GetString("IDS_Message_Delete_template"), Localize.GetString("IDS_AppName_Title"), MessageBoxButtons.YesNo, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1) == DialogResult.No)
			{
				return;
			}

			// The template is removed by its title. The target list is then rebuilt with the first
			// entry selected, which reloads the working copy.
			if (!templateList.RemoveTemplate(template.GetTitle()))
			{
				DebugLog.TraceErr(string.Format("{0} Failed to remove template", methodName));
				return;
			}

			ResetTargetComboBox(string.Empty);

			return;
		}

		//--------------------------------------------------------------------//
		// SelectDisplayLanguageMenuItem_Click
		//--------------------------------------------------------------------//
		private void SelectDisplayLanguageMenuItem_Click(object sender, EventArgs e)
		{
			DebugLog.TraceDbg(string.Format("({0}:{1})", MainForm.className, MethodBase.GetCurrentMethod().Name));

			// The dialog is disposed on both paths.
			LanguageForm languageForm = new LanguageForm();
			if (languageForm.ShowDialog() != DialogResult.OK)
			{
				languageForm.Dispose();
				return;
			}

			// An empty or unchanged choice changes nothing. Otherwise the setting is stored and a
			// restart message is shown, since this form sets its texts only during Load.
			if (languageForm.languageId.Length > 0 && languageForm.languageId != Settings.GetInstance().language)
			{
				Settings.GetInstance().language = languageForm.languageId;
				MessageForm.Show(Localize.GetString("IDS_Message_Restart"), Localize.GetString("IDS_AppName_Title"), MessageBoxButtons.OK, MessageBoxIcon.Information);
			}

			languageForm.Dispose();

			return;
		}

		//--------------------------------------------------------------------//
		// ReadFromDeviceMenuItem_Click
		//--------------------------------------------------------------------//
		private void ReadFromDeviceMenuItem_Click(object sender, EventArgs e)
		{
			string methodName = string.Format("({0}:{1})", MainForm.className, MethodBase.GetCurrentMethod().Name);
			DebugLog.TraceDbg(methodName);

			if (footSwitch == null)
			{
				DebugLog.TraceErr(string.Format("{0} Not found foot switch", methodName));
				return;
			}

			// Refreshes the pedal's settings through ResetDeviceSettings; on failure the controls
			// are left as they were.
			if (!footSwitch.ResetDeviceSettings())
			{
				DebugLog.TraceErr(string.Format("{0} Failed to reset foot switch settings", methodName));
				return;
			}

			// resetControls works alongside the selectTargetComboBox flag that ResetTargetComboBox
			// sets. Together they make the target handler reload from the pedal without the
			// not-changed shortcut or the unsaved-change prompt.
			resetControls = true;

			ResetTargetComboBox(Settings.GetInstance().lastSelectedTemplate);

			resetControls = false;

			return;
		}

		//--------------------------------------------------------------------//
		// TransferToDeviceMenuItem_Click
		//--------------------------------------------------------------------//
		private void TransferToDeviceMenuItem_Click(object sender, EventArgs e)
		{
			string methodName = string.Format("({0}:{1})", MainForm.className, MethodBase.GetCurrentMethod().Name);
			DebugLog.TraceDbg(methodName);

			if (footSwitch == null)
			{
				DebugLog.TraceErr(string.Format("{0} Not found foot switch", methodName));
				return;
			}

			// Focus leaves the list first, so a row being edited is written back before the
			// transfer reads the working copy.
			LeaveShortCutKeyListViewFocus();

			if (!TransferSettingsToFootSwitch())
			{
				DebugLog.TraceErr(string.Format("{0} Failed to transfer settings", methodName));
				return;
			}

			ShowFloatingMessage(Localize.GetString("IDS_Message_Setting_complete"), 1000);
		}

		//--------------------------------------------------------------------//
		// ResetDeviceMenuItem_Click
		//--------------------------------------------------------------------//
		private void ResetDeviceMenuItem_Click(object sender, EventArgs e)
		{
			string methodName = string.Format("({0}:{1})", MainForm.className, MethodBase.GetCurrentMethod().Name);
			DebugLog.TraceDbg(methodName);

			if (footSwitch == null)
			{
				DebugLog.TraceErr(string.Format("{0} Not found foot switch", methodName));
				return;
			}

			// After confirmation the pedal is restored to defaults and reread. The working copy is
			// then set to the keyboard operation mode, and the edited mark is refreshed.
			if (MessageForm.Show(Localize.GetString("IDS_Message_footswitch_Reset"), Localize.GetString("IDS_AppName_Title"), MessageBoxButtons.YesNo, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1) == DialogResult.No)
			{
				return;
			}

			footSwitch.RestoreDefaultSettings();
			ReadFromDeviceMenuItem_Click(null, EventArgs.Empty);
			// Selecting the keyboard index runs opModeComboBox_SelectedIndexChanged. That handler
			// writes vendor plus keyboard mode into the working copy unless the keyboard text is
			// already remembered.
			opModeComboBox.SelectedIndex = OPMODECOMBOINDEX_KEYBOARD;
			ResetSelectedTargetComboBoxItem();

			ShowFloatingMessage(Localize.GetString("IDS_Message_Setting_complete"), 1000);

			return;
		}

		//--------------------------------------------------------------------//
		// ExitMenuItem_Click
		//--------------------------------------------------------------------//
		private void ExitMenuItem_Click(object sender, EventArgs e)
		{
			DebugLog.TraceDbg(string.Format("({0}:{1})", MainForm.className, MethodBase.GetCurrentMethod().Name));

			// Exit follows the close button path, so unsaved changes are settled first.
			closeButton_Click(null, EventArgs.Empty);
		}

		//--------------------------------------------------------------------//
		// ContentsMenuItem_Click
		//--------------------------------------------------------------------//
		private void ContentsMenuItem_Click(object sender, EventArgs e)
		{
			string methodName = string.Format("({0}:{1})", MainForm.className, MethodBase.GetCurrentMethod().Name);
			DebugLog.TraceDbg(methodName);

			// The help file depends on the mode. Process.Start opens it with the program
			// associated with its file type, and failures are only traced.
			string helpLinkFile = Localize.GetInstance().GetHelpFilePath(appMode == AppMode.Writing);
			if (!File.Exists(helpLinkFile))
			{
				DebugLog.TraceErr(string.Format("{0} Not exist help file", methodName));
				return;
			}

			try
			{
				Process.Start(helpLinkFile);
			}
			catch (Exception ex)
			{
				DebugLog.TraceErr(string.Format("{0} Exception, {1}", methodName, ex.Message));
			}

			return;
		}

		//--------------------------------------------------------------------//
		// LegalInformationMenuItem_Click
		//--------------------------------------------------------------------//
		private void LegalInformationMenuItem_Click(object sender, EventArgs e)
		{
			string methodName = string.Format("({0}:{1})", MainForm.className, MethodBase.GetCurrentMethod().Name);
			DebugLog.TraceDbg(methodName);

			// Same handling as the help contents, for the trademark file.
			string trademarksFile = Localize.GetInstance().GetTrademarksFilePath();
			if (!File.Exists(trademarksFile))
			{
				DebugLog.TraceErr(string.Format("{0} Not exist trademarks file", methodName));
				return;
			}

			try
			{
				Process.Start(trademarksFile);
			}
			catch (Exception ex)
			{
				DebugLog.TraceErr(string.Format("{0} Exception, {1}", methodName, ex.Message));
			}

			return;
		}

		//--------------------------------------------------------------------//
		// AboutMenuItem_Click
		//--------------------------------------------------------------------//
		private void AboutMenuItem_Click(object sender, EventArgs e)
		{
			DebugLog.TraceDbg(string.Format("({0}:{1})", MainForm.className, MethodBase.GetCurrentMethod().Name));

			AboutForm aboutForm = new AboutForm();
			aboutForm.ShowDialog();
			aboutForm.Dispose();

			return;
		}

		//--------------------------------------------------------------------//
		// Event handler MenuItem_Click
		//--------------------------------------------------------------------//
		private void MenuItem_Click(object sender, EventArgs e)
		{
			DebugLog.TraceDbg(string.Format("({0}:{1})", MainForm.className, MethodBase.GetCurrentMethod().Name));
			// Every menu item shares this handler. Moving focus off the list first fires its Leave
			// handler, which commits any row edit, so Save, Transfer and the rest see the captured
			// keys in the working copy.
			LeaveShortCutKeyListViewFocus();

			if (sender == newTemplateMenuItem)
			{
				NewTemplateMenuItem_Click(sender, e);
			}
			else if (sender == loadTemplateMenuItem)
			{
				LoadTemplateMenuItem_Click(sender, e);
			}
			else if (sender == saveMenuItem)
			{
				SaveMenuItem_Click(sender, e);
			}
			else if (sender == saveTemplateAsMenuItem)
			{
				SaveTemplateAsMenuItem_Click(sender, e);
			}
			else if (sender == deleteTemplateMenuItem)
			{
				DeleteTemplateMenuItem_Click(sender, e);
			}
			else if (sender == selectDisplayLanguageMenuItem)
			{
				SelectDisplayLanguageMenuItem_Click(sender, e);
			}
			else if (sender == readFromDeviceMenuItem)
			{
				ReadFromDeviceMenuItem_Click(sender, e);
			}
			else if (sender == transferToDeviceMenuItem)
			{
				TransferToDeviceMenuItem_Click(sender, e);
			}
			else if (sender == resetDeviceMenuItem)
			{
				ResetDeviceMenuItem_Click(sender, e);
			}
			else if (sender == exitMenuItem)
			{
				ExitMenuItem_Click(sender, e);
			}
			else if (sender == contentsMenuItem)
			{
				ContentsMenuItem_Click(sender, e);
			}
			else if (sender == legalInformationMenuItem)
			{
				LegalInformationMenuItem_Click(sender, e);
			}
			else if (sender == aboutMenuItem)
			{
				AboutMenuItem_Click(sender, e);
			}
		}

		//--------------------------------------------------------------------//
		// CreateMenuItems
		//--------------------------------------------------------------------//
		private void CreateMenuItems()
		{
			DebugLog.TraceDbg(string.Format("({0}:{1})", MainForm.className, MethodBase.GetCurrentMethod().Name));

			//--------------------------------------------------------------------//
			// "File" Menu
			//--------------------------------------------------------------------//
			ToolStripMenuItem fileMenu = new ToolStripMenuItem();
			// DropDownOpening recomputes which items are enabled each time the File menu opens,
			// instead of tracking state continuously.
			fileMenu.Text = Localize.GetString("IDS_Menu_File");
			fileMenu.DropDownOpening += new EventHandler(FileMenu_DropDownOpening);
			mainMenuStrip.Items.Add(fileMenu);
			// "File" - "New Template"
			newTemplateMenuItem = new ToolStripMenuItem();
			newTemplateMenuItem.Text = Localize.GetString("IDS_Menu_File_NewTemplate");
			// Ctrl+N creates a new template.
			newTemplateMenuItem.ShortcutKeys = Keys.Control | Keys.N;
			newTemplateMenuItem.Image = Properties.Resources.TB_New;
			newTemplateMenuItem.Click += new EventHandler(MenuItem_Click);
			fileMenu.DropDownItems.Add(newTemplateMenuItem);
			// "File" - "Load Template"
			loadTemplateMenuItem = new ToolStripMenuItem();
			loadTemplateMenuItem.Text = Localize.GetString("IDS_Menu_File_LoadTemplate");
			// Ctrl+T loads a template from a file.
			loadTemplateMenuItem.ShortcutKeys = Keys.Control | Keys.T;
			loadTemplateMenuItem.Image = Properties.Resources.TB_Import;
			loadTemplateMenuItem.Click += new EventHandler(MenuItem_Click);
			fileMenu.DropDownItems.Add(loadTemplateMenuItem);
			// "File" - "Save"
			saveMenuItem = new ToolStripMenuItem();
			saveMenuItem.Text = Localize.GetString("IDS_Menu_File_Save");
			saveMenuItem.Image = Properties.Resources.TB_Save;
			saveMenuItem.Click += new EventHandler(MenuItem_Click);
			fileMenu.DropDownItems.Add(saveMenuItem);
			// "File" - "Save Template As"
			saveTemplateAsMenuItem = new ToolStripMenuItem();
			saveTemplateAsMenuItem.Text = Localize.GetString("IDS_Menu_File_SaveAs");
			saveTemplateAsMenuItem.Image = Properties.Resources.TB_Export;
			saveTemplateAsMenuItem.Click += new EventHandler(MenuItem_Click);
			fileMenu.DropDownItems.Add(saveTemplateAsMenuItem);
			// "File" - "Delete Template"
			deleteTemplateMenuItem = new ToolStripMenuItem();
			deleteTemplateMenuItem.Text = Localize.GetString("IDS_Menu_File_DeleteTemplate");
			deleteTemplateMenuItem.Image = Properties.Resources.TB_Delete;
			deleteTemplateMenuItem.Click += new EventHandler(MenuItem_Click);
			fileMenu.DropDownItems.Add(deleteTemplateMenuItem);
			// "File" - Separate
			fileMenu.DropDownItems.Add(new ToolStripSeparator());
			// "File" - "Select Display Language"
			selectDisplayLanguageMenuItem = new ToolStripMenuItem();
			selectDisplayLanguageMenuItem.Text = Localize.GetString("IDS_Menu_File_SelectDisplayLanguage");
			selectDisplayLanguageMenuItem.Click += new EventHandler(MenuItem_Click);
			fileMenu.DropDownItems.Add(selectDisplayLanguageMenuItem);
			// "File" - Separate
			fileMenu.DropDownItems.Add(new ToolStripSeparator());
			// "File" - "Read"
			readFromDeviceMenuItem = new ToolStripMenuItem();
			readFromDeviceMenuItem.Text = Localize.GetString("IDS_Menu_File_ReadFromFootSwitch");
			readFromDeviceMenuItem.Click += new EventHandler(MenuItem_Click);
			fileMenu.DropDownItems.Add(readFromDeviceMenuItem);
			// "File" - "Transfer"
			transferToDeviceMenuItem = new ToolStripMenuItem();
			transferToDeviceMenuItem.Text = Localize.GetString("IDS_Menu_File_TransferToFootSwitch");
			transferToDeviceMenuItem.Click += new EventHandler(MenuItem_Click);
			fileMenu.DropDownItems.Add(transferToDeviceMenuItem);
			// "File" - "Reset"
			resetDeviceMenuItem = new ToolStripMenuItem();
			resetDeviceMenuItem.Text = Localize.GetString("IDS_Menu_File_ResetFootswitch");
			resetDeviceMenuItem.Click += new EventHandler(MenuItem_Click);
			fileMenu.DropDownItems.Add(resetDeviceMenuItem);
			// "File" - Separate
			fileMenu.DropDownItems.Add(new ToolStripSeparator());
			// "File" - "Exit"
			exitMenuItem = new ToolStripMenuItem();
			exitMenuItem.Text = Localize.GetString("IDS_Menu_File_Exit");
			exitMenuItem.Click += new EventHandler(MenuItem_Click);
			fileMenu.DropDownItems.Add(exitMenuItem);

			//--------------------------------------------------------------------//
			// "Help" Menu
			//--------------------------------------------------------------------//
			ToolStripMenuItem helpMenu = new ToolStripMenuItem();
			helpMenu.Text = Localize.GetString("IDS_Menu_Help");
			// Recomputes Help item enablement when that menu opens.
			helpMenu.DropDownOpening += new EventHandler(HelpMenu_DropDownOpening);
			mainMenuStrip.Items.Add(helpMenu);
			// "Help" - Contents"
			contentsMenuItem = new ToolStripMenuItem();
			contentsMenuItem.Text = Localize.GetString("IDS_Menu_Contents");
			// F1 opens the help contents.
			contentsMenuItem.ShortcutKeys = Keys.F1;
			contentsMenuItem.Click += new EventHandler(MenuItem_Click);
			helpMenu.DropDownItems.Add(contentsMenuItem);
			// "Help" - "Trademark/License..."
			legalInformationMenuItem = new ToolStripMenuItem();
			legalInformationMenuItem.Text = Localize.GetString("IDS_Menu_LegalNotices");
			legalInformationMenuItem.Click += new EventHandler(MenuItem_Click);
			helpMenu.DropDownItems.Add(legalInformationMenuItem);
			// "Help" - Separate
			helpMenu.DropDownItems.Add(new ToolStripSeparator());
			// "Help" - "About..."
			aboutMenuItem = new ToolStripMenuItem();
			aboutMenuItem.Text = Localize.GetString("IDS_Menu_About");
			aboutMenuItem.Click += new EventHandler(MenuItem_Click);
			helpMenu.DropDownItems.Add(aboutMenuItem);
		}
		//--------------------------------------------------------------------//
		// ResetEnabledToolBarItems
		//--------------------------------------------------------------------//
		private void ResetEnabledToolBarItems()
		{
			// Applies the same rules as FileMenu_DropDownOpening to the template buttons, while
			// the read button is disabled only in writing mode. It is called during Load and after
			// each target change.
			DebugLog.TraceDbg(string.Format("({0}:{1})", MainForm.className, MethodBase.GetCurrentMethod().Name));

			bool readButtonEnabled = true;
			bool newTemplateButtonEnabled = true;
			bool saveTemplateButtonEnabled = true;
			bool saveAsTemplateButtonEnabled = true;
			bool loadTemplateButtonEnabled = true;
			bool deleteTemplateButtonEnabled = true;

			if (SelectedCurrentFootSwitch())
			{
				saveTemplateButtonEnabled = false;
				deleteTemplateButtonEnabled = false;
			}

			if (template != null && template.isDefault)
			{
				deleteTemplateButtonEnabled = false;
			}

			if (appMode == AppMode.Writing)
			{
				readButtonEnabled = false;
				newTemplateButtonEnabled = false;
				saveTemplateButtonEnabled = false;
				saveAsTemplateButtonEnabled = false;
				loadTemplateButtonEnabled = false;
				deleteTemplateButtonEnabled = false;
			}

			readFromDeviceButton.Enabled = readButtonEnabled;
			newTemplateButton.Enabled = newTemplateButtonEnabled;
			saveTemplateButton.Enabled = saveTemplateButtonEnabled;
			saveAsTemplateButton.Enabled = saveAsTemplateButtonEnabled;
			loadTemplateButton.Enabled = loadTemplateButtonEnabled;
			deleteTemplateButton.Enabled = deleteTemplateButtonEnabled;
			return;
		}

		//--------------------------------------------------------------------//
		// ToolBarItem_Click
		//--------------------------------------------------------------------//
		private void ToolBarItem_Click(object sender, EventArgs e)
		{
			DebugLog.TraceDbg(string.Format("({0}:{1})", MainForm.className, MethodBase.GetCurrentMethod().Name));
			// Toolbar buttons share one handler and reuse the menu handlers. Like the menu, it
			// commits a row edit first.
			LeaveShortCutKeyListViewFocus();

			if (sender == readFromDeviceButton)
			{
				ReadFromDeviceMenuItem_Click(sender, e);
			}
			else if (sender == newTemplateButton)
			{
				NewTemplateMenuItem_Click(sender, e);
			}
			else if (sender == saveTemplateButton)
			{
				SaveMenuItem_Click(sender, e);
			}
			else if (sender == saveAsTemplateButton)
			{
				SaveTemplateAsMenuItem_Click(sender, e);
			}
			else if (sender == loadTemplateButton)
			{
				LoadTemplateMenuItem_Click(sender, e);
			}
			else if (sender == deleteTemplateButton)
			{
				DeleteTemplateMenuItem_Click(sender, e);
			}
		}

		//--------------------------------------------------------------------//
		// CreateToolBarItems
		//--------------------------------------------------------------------//
		private void CreateToolBarItems()
		{
			DebugLog.TraceDbg(string.Format("({0}:{1})", MainForm.className, MethodBase.GetCurrentMethod().Name));

			// Toolbar images are drawn at 32 × 32 pixels.
			mainToolStrip.ImageScalingSize = new Size(32, 32);

			// read footswitch
			readFromDeviceButton = new ToolStripButton();
			readFromDeviceButton.Image = Properties.Resources.TB_Refresh;
			readFromDeviceButton.ToolTipText = Localize.GetString("IDS_Tooltip_Refresh");
			readFromDeviceButton.Click += new EventHandler(ToolBarItem_Click);
			mainToolStrip.Items.Add(readFromDeviceButton);

			mainToolStrip.Items.Add(new ToolStripSeparator());

			// new template
			newTemplateButton = new ToolStripButton();
			newTemplateButton.Image = Properties.Resources.TB_New;
			newTemplateButton.ToolTipText = Localize.GetString("IDS_Tooltip_NewTemplate");
			newTemplateButton.Click += new EventHandler(ToolBarItem_Click);
			mainToolStrip.Items.Add(newTemplateButton);

			// save template
			saveTemplateButton = new ToolStripButton();
			saveTemplateButton.Image = Properties.Resources.TB_Save;
			saveTemplateButton.ToolTipText = Localize.GetString("IDS_Tooltip_Save");
			saveTemplateButton.Click += new EventHandler(ToolBarItem_Click);
			mainToolStrip.Items.Add(saveTemplateButton);

			// save template as
			saveAsTemplateButton = new ToolStripButton();
			saveAsTemplateButton.Image = Properties.Resources.TB_Export;
			saveAsTemplateButton.ToolTipText = Localize.GetString("IDS_Tooltip_SaveAs");
			saveAsTemplateButton.Click += new EventHandler(ToolBarItem_Click);
			mainToolStrip.Items.Add(saveAsTemplateButton);

			// load template
			loadTemplateButton = new ToolStripButton();
			loadTemplateButton.Image = Properties.Resources.TB_Import;
			loadTemplateButton.ToolTipText = Localize.GetString("IDS_Tooltip_LoadTemplate");
			loadTemplateButton.Click += new EventHandler(ToolBarItem_Click);
			mainToolStrip.Items.Add(loadTemplateButton);

			// delete template
			deleteTemplateButton = new ToolStripButton();
			deleteTemplateButton.Image = Properties.Resources.TB_Delete;
			deleteTemplateButton.ToolTipText = Localize.GetString("IDS_Tooltip_DeleteTemplaye");
			deleteTemplateButton.Click += new EventHandler(ToolBarItem_Click);
			mainToolStrip.Items.Add(deleteTemplateButton);
		}

		//--------------------------------------------------------------------//
		// CheckApplicationMode
		//--------------------------------------------------------------------//
		private void CheckApplicationMode()
		{
			string methodName = string.Format("({0}:{1})", MainForm.className, MethodBase.GetCurrentMethod().Name);
			DebugLog.TraceDbg(methodName);

			// Escape held while the application starts selects writing mode; otherwise setting
			// mode is used.
			if (GetAsyncKeyState(Keys.Escape) < 0)
			{
				DebugLog.TraceInfo(string.Format("{0} Writing Mode", methodName));
				appMode = AppMode.Writing;
				return;
			}

			DebugLog.TraceInfo(string.Format("{0} Setting Mode", methodName));
			appMode = AppMode.Setting;
		}

		//--------------------------------------------------------------------//
		// InitializeControls
		//--------------------------------------------------------------------//
		private void InitializeControls()
		{
			DebugLog.TraceDbg(string.Format("({0}:{1})", MainForm.className, MethodBase.GetCurrentMethod().Name));

			// MainForm
			this.Text = Localize.GetString("IDS_AppName_Title");

			// DeviceLabel
			deviceLabel.Text = Localize.GetString("IDS_DeviceLIst") + ":";
			// Controls are chained left to right after their auto-sized labels, so a longer
			// localized label pushes the next control right. The combo sits 10 px after the device
			// label, the serial label 20 px after the combo, and the serial box 10 px after its
			// label.
			deviceComboBox.Left = deviceLabel.Right + 10;

			// SerialNumLabel
			serialNumLabel.Left = deviceComboBox.Right + 20;
			serialNumLabel.Text = Localize.GetString("IDS_SerialNumber") + ":";
			serialNumTextBox.Left = serialNumLabel.Right + 10;
			// The serial number is for display only.
			serialNumTextBox.ReadOnly = true;

			// TabPage1 & TabPage2
			mainTabControl.TabPages[0].Text = Localize.GetString("IDS_LayoutTab");
			mainTabControl.TabPages[1].Text = Localize.GetString("IDS_TestTab");


			// TargetComboBox
			targetLabel.Text = Localize.GetString("IDS_Target") + ":";
			// The target combo sits 10 px to the right of its label.
			targetComboBox.Left = targetLabel.Right + 10;

			// current device
			// Widens the target combo to fit the current-device text plus 30 px. It never narrows
			// it.
			int currentDeviceWidth = Utility.MeasureStringWidth(Localize.GetString("IDS_Curret_Device"), targetComboBox.Font);
			currentDeviceWidth += 30;
			if (targetComboBox.Width < currentDeviceWidth)
			{
				targetComboBox.Width = currentDeviceWidth;
			}

			// FootswitchPictureBox
			footSwitchPictureBox.SizeMode = PictureBoxSizeMode.Zoom;

			// InfoPictureBox
			infoPictureBox.SizeMode = PictureBoxSizeMode.Zoom;
			infoPictureBox.Image = Bitmap.FromHicon(SystemIcons.Information.Handle);

			// shortCutKeyListView
			this.shortCutKeyListView.View = View.Details;
			this.shortCutKeyListView.FullRowSelect = true;
			this.shortCutKeyListView.GridLines = true;
			this.shortCutKeyListView.MultiSelect = false;
			this.shortCutKeyListView.Columns.Add("");
			this.shortCutKeyListView.Columns.Add(Localize.GetString("IDS_Pedal"));
			this.shortCutKeyListView.Columns.Add(Localize.GetString("IDS_Shortcut"));
			this.shortCutKeyListView.Columns.Add(Localize.GetString("IDS_KeyAction_Single"));
			this.shortCutKeyListView.Columns.Add(Localize.GetString("IDS_KeyAction_Double"));
			this.shortCutKeyListView.Columns.Add(Localize.GetString("IDS_KeyAction_Long"));
			// The shortcut column gets the width left after the fixed columns, less 5 px. At the
			// designed 480 px: 480 − 30 − 80 − 3 × 55 = 205, so the shortcut column is 200 px.
			int width = this.shortCutKeyListView.Size.Width;
			this.shortCutKeyListView.Columns[0].Width = LISTVIEWBUTTONWIDTH;
			width -= this.shortCutKeyListView.Columns[0].Width;
			this.shortCutKeyListView.Columns[1].Width = LISTVIEWPEDALWIDTH;
			width -= this.shortCutKeyListView.Columns[1].Width;
			this.shortCutKeyListView.Columns[3].Width = LISTVIEWRADIOBUTTONWIDTH;
			width -= this.shortCutKeyListView.Columns[3].Width;
			this.shortCutKeyListView.Columns[4].Width = LISTVIEWRADIOBUTTONWIDTH;
			width -= this.shortCutKeyListView.Columns[4].Width;
			this.shortCutKeyListView.Columns[5].Width = LISTVIEWRADIOBUTTONWIDTH;
			width -= this.shortCutKeyListView.Columns[5].Width;
			this.shortCutKeyListView.Columns[2].Width = width - 5;

			// The panels array starts empty; ResetShortCutKeyListView fills it row by row.
			for (int i = 0; i < listViewRadioButtonPanel.Length; i++)
			{
				listViewRadioButtonPanel[i] = null;
			}

			// SmallImageList
			this.shortCutKeyListView.SmallImageList = new ImageList();
			// In details view the row height follows the small image list, so an image size 1 px
			// wide and 20 px tall makes each row 20 px tall.
			this.shortCutKeyListView.SmallImageList.ImageSize = new Size(1, 20);


			// OpMode
			opModeLabel.Text = Localize.GetString("IDS_OperationMode") + ":";
			// Items are added in the order of the OPMODECOMBOINDEX constants; vendor stays
			// preselected until a template sets the mode.
			opModeComboBox.Items.Add(Localize.GetString("IDS_Mode_Vendor"));
			opModeComboBox.Items.Add(Localize.GetString("IDS_Mode_Keyboard"));
			opModeComboBox.SelectedIndex = OPMODECOMBOINDEX_VENDOR;

			// messageLabel
			this.messageLabel.Visible = false;

			// logTextBox
			logTextBox.ReadOnly = true;
			// buttons
			string buttonText = Localize.GetString("IDS_Button_Transfer");
			// The transfer button widens to fit its text plus 15 px and grows to the left, keeping
			// its right edge fixed. Example: at 147 px wide with Left 632, a needed 167 px moves
			// Left to 612, so the right edge stays at 779.
			int buttonWidth = Utility.MeasureStringWidth(buttonText, transferButton.Font);
			buttonWidth += 15;
			if (transferButton.Width < buttonWidth)
			{
				transferButton.Left -= buttonWidth - transferButton.Size.Width;
				transferButton.Width = buttonWidth;
			}
			transferButton.Text = buttonText;
			closeButton.Text = Localize.GetString("IDS_Button_Close");
			clearButton.Text = Localize.GetString("IDS_Button_Clear");
		}

		//--------------------------------------------------------------------//
		// ResetDeviceComboBox
		//--------------------------------------------------------------------//
		private void ResetDeviceComboBox(string selectedDeviceName)
		{
			DebugLog.TraceDbg(string.Format("({0}:{1})", MainForm.className, MethodBase.GetCurrentMethod().Name));

			// Filling the combo raises its SelectedIndexChanged event. The flag makes that handler
			// rebuild the target list without the not-changed shortcut or the save prompt.
			selectDeviceComboBox = true;

			deviceComboBox.Items.Clear();
			// With a pedal attached in setting mode the combo lists only that pedal's model.
			// Otherwise every supported model is listed, so a template for any model can be
			// chosen.
			if (footSwitch != null && appMode == AppMode.Setting)
			{
				string deviceItemName = ConvertDeviceNameToDeviceComboBoxItem(footSwitch.deviceName);
				deviceComboBox.Items.Add(deviceItemName);
				deviceComboBox.SelectedIndex = 0;
			}
			else
			{
				List<string> deviceList = footSwitchList.GetSupportedDeviceList();
				for (int i = 0; i < deviceList.Count; i++)
				{
					string deviceItemName = ConvertDeviceNameToDeviceComboBoxItem(deviceList[i]);
					deviceComboBox.Items.Add(deviceItemName);
				}

				// An empty or unknown name selects the first device.
				if (selectedDeviceName.Length <= 0)
				{
					deviceComboBox.SelectedIndex = 0;
				}
				else
				{
					String deviceItemName = ConvertDeviceNameToDeviceComboBoxItem(selectedDeviceName);
					if (deviceComboBox.Items.Contains(deviceItemName))
					{
						deviceComboBox.SelectedItem = deviceItemName;
					}
					else
					{
						deviceComboBox.SelectedIndex = 0;
					}
				}
			}

			selectDeviceComboBox = false;

			// Remembers the resulting selection as a device name, not as the display label.
			Settings.GetInstance().lastSelectedDevice = ConvertDeviceComboBoxItemToDeviceName(deviceComboBox.Text);
		}

		//--------------------------------------------------------------------//
		// ResetTargetComboBox
		//--------------------------------------------------------------------//
		private void ResetTargetComboBox(string selectedTitle)
		{
			string methodName = string.Format("({0}:{1})", MainForm.className, MethodBase.GetCurrentMethod().Name);
			DebugLog.TraceDbg(methodName);

			// Rebuilds the list from scratch. When a pedal is attached in setting mode the
			// current-device entry comes first, so SelectedCurrentFootSwitch can rely on index 0.
			// The stored templates for the selected device follow.
			targetComboBox.Items.Clear();
			if (footSwitch != null && appMode == AppMode.Setting)
			{
				targetComboBox.Items.Add(Localize.GetString("IDS_Curret_Device"));
			}

			string deviceName = ConvertDeviceComboBoxItemToDeviceName(deviceComboBox.Text);
			List<string> templateTitleList = templateList.GetTemplateTitleList(deviceName);
			foreach (string templateTitle in templateTitleList)
			{
				targetComboBox.Items.Add(templateTitle);
			}

			// With no entries the selection stays unset and lastSelectedTemplate is unchanged.
			if (targetComboBox.Items.Count <= 0)
			{
				DebugLog.TraceErr(string.Format("{0} No template", methodName));
				return;
			}

			// The flag lets the target handler reload without a save prompt.
			selectTargetComboBox = true;

			// An empty or unknown title selects the first entry. Example: after a template is
			// deleted, ResetTargetComboBox(string.Empty) selects entry 0.
			if (selectedTitle.Length <= 0)
			{
				targetComboBox.SelectedIndex = 0;
			}
			else if (targetComboBox.Items.Contains(selectedTitle))
			{
				targetComboBox.SelectedItem = selectedTitle;
			}
			else
			{
				targetComboBox.SelectedIndex = 0;
			}

			selectTargetComboBox = false;

			// Stores the selected title without the edited mark.
			Settings.GetInstance().lastSelectedTemplate = GetSelectedTargetComboBoxItem();
		}

		//--------------------------------------------------------------------//
		// ResetSelectedTargetComboBoxItem
		//--------------------------------------------------------------------//
		private void ResetSelectedTargetComboBoxItem()
		{
			string methodName = string.Format("({0}:{1})", MainForm.className, MethodBase.GetCurrentMethod().Name);
			DebugLog.TraceDbg(methodName);

			// Writing mode never shows the mark.
			if (appMode == AppMode.Writing)
			{
				return;
			}

			if (targetComboBox.Items.Count <= 0)
			{
				DebugLog.TraceErr(string.Format("{0} No items in TargetComboBox", methodName));
				return;
			}

			int selectedIndex = targetComboBox.SelectedIndex;
			if (selectedIndex < 0)
			{
				DebugLog.TraceErr(string.Format("{0} Not selected", methodName));
				return;
			}

			// Builds the text the entry should show: the plain title, plus EDITEDMARK when
			// IsEditedTemplate reports a difference.
			string itemName = GetSelectedTargetComboBoxItem();
			if (IsEditedTemplate())
			{
				itemName += EDITEDMARK;
			}

			// The entry is replaced only when its text must change. The new string is inserted at
			// the same index, the old item, now one below, is removed, and the selection is
			// restored while the handler is muted. Example: at index 2, "Work" becomes "Work *".
			if (itemName != targetComboBox.Text)
			{
				ignoreTargetComboBoxSelectedIndexChanged = true;
				targetComboBox.Items.Insert(selectedIndex, itemName);
				targetComboBox.Items.RemoveAt(selectedIndex + 1);
				targetComboBox.SelectedIndex = selectedIndex;
				ignoreTargetComboBoxSelectedIndexChanged = false;
			}
		}

		//--------------------------------------------------------------------//
		// GetSelectedTargetComboBoxItem
		//--------------------------------------------------------------------//
		private string GetSelectedTargetComboBoxItem()
		{
			// Returns the selected entry's text without the edited mark. IndexOf finds the first
			// occurrence wherever it is. Example: "Work *" gives "Work", and an unmarked title
			// comes back unchanged.
			string title = targetComboBox.Text;
			int pos = title.IndexOf(EDITEDMARK);
			if (pos >= 0)
			{
				title = title.Remove(pos, EDITEDMARK.Length);
			}

			return title;
		}

		//--------------------------------------------------------------------//
		// RemoveEditedMarkTargetComboBoxItems
		//--------------------------------------------------------------------//
		private void RemoveEditedMarkTargetComboBoxItems()
		{
			string methodName = string.Format("({0}:{1})", MainForm.className, MethodBase.GetCurrentMethod().Name);
			DebugLog.TraceDbg(methodName);

			if (appMode == AppMode.Writing)
			{
				return;
			}

			// Without a selection there is nothing to restore, so the method stops early.
			int targetIndex = targetComboBox.SelectedIndex;
			if (targetIndex < 0)
			{
				DebugLog.TraceErr(string.Format("{0} Not selected", methodName));
				return;
			}

			// Each entry is rewritten in place by insert and remove, which keeps the count and
			// indices unchanged. The handler stays muted throughout, since the insert and remove
			// can move the selection, and the selection is restored afterwards.
			ignoreTargetComboBoxSelectedIndexChanged = true;
			for (int i = 0; i < targetComboBox.Items.Count; i++)
			{
				string title = targetComboBox.Items[i].ToString();

				int pos = title.IndexOf(EDITEDMARK);
				if (pos >= 0)
				{
					title = title.Remove(pos, EDITEDMARK.Length);
				}

				targetComboBox.Items.Insert(i, title);
				targetComboBox.Items.RemoveAt(i + 1);
			}

			// The selection returns to its old index before the handler is re-enabled.
			targetComboBox.SelectedIndex = targetIndex;
			ignoreTargetComboBoxSelectedIndexChanged = false;
		}

		//--------------------------------------------------------------------//
		// ResetFootSwitchPictureBox
		//--------------------------------------------------------------------//
		private void ResetFootSwitchPictureBox()
		{
			DebugLog.TraceDbg(string.Format("({0}:{1})", MainForm.className, MethodBase.GetCurrentMethod().Name));

			// Chooses the picture by a model fragment in the displayed device label. A later match
			// overrides an earlier one, and a label that matches none keeps the previous image.
			string deviceName = deviceComboBox.Text;
			if (deviceName.Contains("RS27"))
			{
				footSwitchPictureBox.Image = Properties.Resources.Image_RS27;
			}

			if (deviceName.Contains("RS28"))
			{
				footSwitchPictureBox.Image = Properties.Resources.Image_RS28;
			}

			if (deviceName.Contains("RS31"))
			{
				footSwitchPictureBox.Image = Properties.Resources.Image_RS31;
			}
		}

		//--------------------------------------------------------------------//
		// GetPedalString
		//--------------------------------------------------------------------//
		private string GetPedalString(TemplateButton templateButton)
		{
			// Maps the button id to a localized pedal name; an unknown id gives an empty name.
			string pedalString = string.Empty;

			if (templateButton.id == FootSwitch.FS_ID_LEFT)
			{
				pedalString = Localize.GetString("IDS_Pedal_LEFT");
			}

			if (templateButton.id == FootSwitch.FS_ID_RIGHT)
			{
				pedalString = Localize.GetString("IDS_Pedal_RIGHT");
			}

			if (templateButton.id == FootSwitch.FS_ID_CENTER)
			{
				pedalString = Localize.GetString("IDS_Pedal_CENTER");
			}

			if (templateButton.id == FootSwitch.FS_ID_TOP)
			{
				pedalString = Localize.GetString("IDS_Pedal_TOP");
			}

			return pedalString;
		}

		//--------------------------------------------------------------------//
		// GetModifierKeysString
		//--------------------------------------------------------------------//
		private string GetModifierKeysString(byte modifierKeys)
		{
			// Builds the modifier prefix in the fixed order Ctrl, Shift, Alt, Windows, with each
			// name in brackets, joined by "+". Left and right bits collapse to one name. Example:
			// left Ctrl plus right Shift gives "[Ctrl]+[Shift]" with the localized names, and no
			// bits give an empty string.
			string modifierKeysString = string.Empty;

			if ((modifierKeys & Common.SHORTCUT_MODIFIER_CTRL_LEFT) == Common.SHORTCUT_MODIFIER_CTRL_LEFT ||
				(modifierKeys & Common.SHORTCUT_MODIFIER_CTRL_RIGHT) == Common.SHORTCUT_MODIFIER_CTRL_RIGHT)
			{
				if (modifierKeysString.Length > 0) { modifierKeysString += "+"; }
				modifierKeysString += String.Format("[{0}]", Localize.GetString("IDS_SpecialKey_Ctrl"));
			}
			if ((modifierKeys & Common.SHORTCUT_MODIFIER_SHIFT_LEFT) == Common.SHORTCUT_MODIFIER_SHIFT_LEFT ||
				(modifierKeys & Common.SHORTCUT_MODIFIER_SHIFT_RIGHT) == Common.SHORTCUT_MODIFIER_SHIFT_RIGHT)
			{
				if (modifierKeysString.Length > 0) { modifierKeysString += "+"; }
				modifierKeysString += String.Format("[{0}]", Localize.GetString("IDS_SpecialKey_Shift"));
			}
			if ((modifierKeys & Common.SHORTCUT_MODIFIER_ALT_LEFT) == Common.SHORTCUT_MODIFIER_ALT_LEFT ||
				(modifierKeys & Common.SHORTCUT_MODIFIER_ALT_RIGHT) == Common.SHORTCUT_MODIFIER_ALT_RIGHT)
			{
				if (modifierKeysString.Length > 0) { modifierKeysString += "+"; }
				modifierKeysString += String.Format("[{0}]", Localize.GetString("IDS_SpecialKey_Alt"));
			}
			if ((modifierKeys & Common.SHORTCUT_MODIFIER_WIN_LEFT) == Common.SHORTCUT_MODIFIER_WIN_LEFT ||
				(modifierKeys & Common.SHORTCUT_MODIFIER_WIN_RIGHT) == Common.SHORTCUT_MODIFIER_WIN_RIGHT)
			{
				if (modifierKeysString.Length > 0) { modifierKeysString += "+"; }
				modifierKeysString += String.Format("[{0}]", Localize.GetString("IDS_SpecialKey_Windows"));
			}

			return modifierKeysString;
		}

		//--------------------------------------------------------------------//
		// GetShortCutKeyString
		//--------------------------------------------------------------------//
		private string GetShortCutKeyString(TemplateShortCut templateShortCut)
		{
			// Display text for a shortcut: the modifier prefix, then the keys, each in brackets
			// and joined by "+". Usage ids with no KeyInfo are skipped without notice.
			string shortCutKeyString = string.Empty;

			string modifierKeyString = GetModifierKeysString(templateShortCut.modifierKeys);
			if (modifierKeyString.Length > 0)
			{
				shortCutKeyString += modifierKeyString;
			}

			// On the keyboard page each stored byte is a usage id, looked up separately.
			if (templateShortCut.page == Common.USAGEPAGE_KBD)
			{
				foreach (byte usageId in templateShortCut.keyCodeList)
				{
					KeyInfo keyInfo = ShortCutKeyList.GetInstance().GetKeyInfo(usageId);
					if (keyInfo != null)
					{
						if (shortCutKeyString.Length > 0)
						{
							shortCutKeyString += "+";
						}
						shortCutKeyString += String.Format("[{0}]", ShortCutKeyList.GetInstance().GetKeyName(keyInfo.winKey));
					}
				}
			}
			else if (templateShortCut.page == Common.USAGEPAGE_CONSUMER && templateShortCut.keyCodeList.Count >= 2)
			{
				// On the consumer page the two bytes form one 16-bit usage, low byte first.
				// Example: bytes 0x34 then 0x12 give 0x1234. Fewer than two bytes show no key.
				Int16 consumerUsage = (Int16)(templateShortCut.keyCodeList[0] | (templateShortCut.keyCodeList[1] << 8));
				KeyInfo keyInfo = ShortCutKeyList.GetInstance().GetKeyInfo(consumerUsage);
				if (keyInfo != null)
				{
					if (shortCutKeyString.Length > 0)
					{
						shortCutKeyString += "+";
					}
					shortCutKeyString += String.Format("[{0}]", ShortCutKeyList.GetInstance().GetKeyName(keyInfo.winKey));
				}
			}

			return shortCutKeyString;
		}

		//--------------------------------------------------------------------//
		// GetShortCutKeyString
		//--------------------------------------------------------------------//
		private string GetShortCutKeyString(TemplateShortCut templateShortCut , bool isDown)
		{
			string shortCutKeyString = string.Empty;

			string arrowString = string.Empty;
			string keyString = string.Empty;

			if (isDown)
			{
				arrowString = Localize.GetString("IDS_SpecialKey_AllowDown");
			}
			else
			{
				arrowString = Localize.GetString("IDS_SpecialKey_AllowUp");
			}
			keyString = GetShortCutKeyString(templateShortCut);

			if (keyString.Length > 0)
			{
				shortCutKeyString += arrowString;
				shortCutKeyString += keyString;
			}

			return shortCutKeyString;
		}

		//--------------------------------------------------------------------//
		// ResetShortCutKeyListView
		//--------------------------------------------------------------------//
		private void ResetShortCutKeyListView()
		{
			string methodName = string.Format("({0}:{1})", MainForm.className, MethodBase.GetCurrentMethod().Name);
			DebugLog.TraceDbg(methodName);

			// Tears down the per-row controls before rebuilding. The clear button and each radio
			// panel are hidden and forgotten, so no control from the previous template stays over
			// the list.
			if (listViewClearButton != null)
			{
				listViewClearButton.Hide();
			}
			listViewClearButton = null;

			for (int i = 0; i < listViewRadioButtonPanel.Length; i++)
			{
				if (listViewRadioButtonPanel[i] != null)
				{
					listViewRadioButtonPanel[i].Hide();
				}
				listViewRadioButtonPanel[i] = null;
			}

			// Rows are cleared even when no device section is found, which leaves an empty list.
			shortCutKeyListView.Items.Clear();

			TemplateDevice templateDevice = GetTemplateDeviceFromTemplate();
			if (templateDevice == null)
			{
				DebugLog.TraceErr(string.Format("{0} Failed to get template device", methodName));
				return;
			}

			for (int i = 0; i < templateDevice.buttonList.Count; i++)
			{
				TemplateButton templateButton = templateDevice.buttonList[i];

				string pedalString = GetPedalString(templateButton);
				string shortCutKeyString = GetShortCutKeyString(templateButton.shortCut);

				// Row layout: a blank clear-button cell, the pedal name, the shortcut text, and
				// three blank cells covered by the radio panel.
				string[] row = new string[] { "", pedalString, shortCutKeyString, "", "", "" };
				this.shortCutKeyListView.Items.Add(new ListViewItem(row));
				// The tag marks this cell for the tooltip logic in shortCutKeyListView_MouseMove.
				this.shortCutKeyListView.Items[i].SubItems[2].Tag = Localize.GetString("IDS_Shortcut");

				// One radio panel per row, stored by row index; the array has room for four rows.
				this.listViewRadioButtonPanel[i] = new ListViewRadioButtonPanel(this.shortCutKeyListView, i, 3, 3);
				this.listViewRadioButtonPanel[i].CheckedChanged += new ListViewRadioButtonPanel.RadioButtonPanelEventHandler(listViewRadioButtonPanel_CheckedChanged);
				// Maps the type to a radio position: FS_ST_TYPE1 is 0, FS_ST_TYPE2 is 1 and
				// FS_ST_TYPE0 is 2. Any other type falls back to 0.
				int buttonIndex = 0;
				if (templateButton.shortCut.type == FootSwitch.FS_ST_TYPE0) {
					buttonIndex = 2;
				}
				if (templateButton.shortCut.type == FootSwitch.FS_ST_TYPE1) {
					buttonIndex = 0;
				}
				if (templateButton.shortCut.type == FootSwitch.FS_ST_TYPE2) {
					buttonIndex = 1;
				}

				this.listViewRadioButtonPanel[i].CheckRadioButton(buttonIndex);
				// Writing mode disables the panels, so types cannot change.
				if (appMode == AppMode.Writing)
				{
					this.listViewRadioButtonPanel[i].Enabled = false;
				}
			}
			if (templateDevice.buttonList.Count < 4)
			{
				this.listViewRadioButtonPanel[3] = new ListViewRadioButtonPanel(this.shortCutKeyListView, 3, 3, 3);
			}

			return;
		}

		//--------------------------------------------------------------------//
		// LeaveShortCutKeyListViewFocus
		//--------------------------------------------------------------------//
		private void LeaveShortCutKeyListViewFocus()
		{
			// Moving focus to the close button fires the list view's Leave handler, which commits
			// the row edit and removes the hook. Nothing happens when the list is not focused.
			if (shortCutKeyListView.Focused)
			{
				closeButton.Focus();
			}
		}

		//--------------------------------------------------------------------//
		// ResetShortCutKeyInListView
		//--------------------------------------------------------------------//
		private void ResetShortCutKeyInListView(int row)
		{
			string methodName = string.Format("({0}:{1})", MainForm.className, MethodBase.GetCurrentMethod().Name);
			DebugLog.TraceDbg(methodName);

			TemplateDevice templateDevice = GetTemplateDeviceFromTemplate();
			if (templateDevice == null)
			{
				DebugLog.TraceErr(string.Format("{0} Failed to get template device", methodName));
				return;
			}

			// This is also reached with row -1 from StopShortCutKeyEdit when no row was in edit;
			// that case is logged and ignored.
			if (row < 0 || templateDevice.buttonList.Count <= row)
			{
				DebugLog.TraceErr(string.Format("{0} Invalid row {1}", methodName, row));
				return;
			}

			TemplateButton templateButton = templateDevice.buttonList[row];

			// Redraws the cell from the working copy, not from editShortCut.
			shortCutKeyListView.Items[row].SubItems[2].Text = GetShortCutKeyString(templateButton.shortCut);

			return;
		}

		//--------------------------------------------------------------------//
		// ResetRadioButtonBackColorInShortCutKeyListView
		//--------------------------------------------------------------------//
		private void ResetRadioButtonBackColorInShortCutKeyListView()
		{
		}

		//--------------------------------------------------------------------//
		// ResetOperationModeComboBox
		//--------------------------------------------------------------------//
		private void ResetOperationModeComboBox()
		{
			string methodName = string.Format("({0}:{1})", MainForm.className, MethodBase.GetCurrentMethod().Name);
			DebugLog.TraceDbg(methodName);

			TemplateDevice templateDevice = GetTemplateDeviceFromTemplate();
			if (templateDevice == null)
			{
				DebugLog.TraceErr(string.Format("{0} Failed to get template device", methodName));
				return;
			}

			// Selects the keyboard index when the keyboard bit is set, and the vendor index when
			// the mode is exactly vendor. Any other value is logged and leaves the combo
			// unchanged. Example: vendor | keyboard selects index 1.
			int selectedIndex = -1;

			if ((templateDevice.defaultUsbMode & FootSwitch.USBMODE_HID_KEYBOARD) == FootSwitch.USBMODE_HID_KEYBOARD)
			{
				selectedIndex = OPMODECOMBOINDEX_KEYBOARD;
			}

			if (templateDevice.defaultUsbMode == FootSwitch.USBMODE_HID_VENDOR)
			{
				selectedIndex = OPMODECOMBOINDEX_VENDOR;
			}

			if (selectedIndex == -1)
			{
				DebugLog.TraceErr(string.Format("{0} Invalid default USB mode", methodName));
				return;
			}

			// Setting the index raises opModeComboBox_SelectedIndexChanged only if the index
			// actually changes.
			opModeComboBox.SelectedIndex = selectedIndex;
		}

		//--------------------------------------------------------------------//
		// ResetMessageLabel
		//--------------------------------------------------------------------//
		private void ResetMessageLabel()
		{
			DebugLog.TraceDbg(string.Format("({0}:{1})", MainForm.className, MethodBase.GetCurrentMethod().Name));

			// The red connect prompt is shown only in writing mode without a pedal.
			bool visible = false;
			if (appMode == AppMode.Writing && footSwitch == null)
			{
				visible = true;
			}

			this.messageLabel.Visible = visible;
			if (visible)
			{
				this.messageLabel.Text = Localize.GetString("IDS_Message_ConnectFootswitch");
				this.messageLabel.ForeColor = Color.Red;
			}

			return;
		}

		//--------------------------------------------------------------------//
		// ResetTransferButton
		//--------------------------------------------------------------------//
		private void ResetTransferButton()
		{
			// The button is visible only in setting mode on the layout tab, and then enabled only
			// while a pedal is open.
			bool visible = true;

			if (appMode == AppMode.Writing)
			{
				visible = false;
			}

			if (mainTabControl.SelectedIndex != MAINTABINDEX_CONFIG)
			{
				visible = false;
			}

			transferButton.Visible = visible;
			if (visible)
			{
				bool enabled = true;

				if (footSwitch == null)
				{
					enabled = false;
				}

				transferButton.Enabled = enabled;
			}

			return;
		}

		//--------------------------------------------------------------------//
		// ResetTemplate
		//--------------------------------------------------------------------//
		private void ResetTemplate()
		{
			DebugLog.TraceDbg(string.Format("({0}:{1})", MainForm.className, MethodBase.GetCurrentMethod().Name));

			// The field is cleared first, so every early return leaves no working copy and later
			// helpers see null.
			template = null;

			if (targetComboBox.Items.Count <= 0)
			{
				return;
			}

			// For the current-device entry, the working copy is taken from the pedal's template.
			if (appMode == AppMode.Setting && SelectedCurrentFootSwitch())
			{
				template = new Template();
				template.CopyTemplate(footSwitch.template);
				return;
			}
			else
			{
				// For a named entry, the working copy is taken from the stored template of the
				// unmarked title; an unknown title leaves template null.
				string templateTitle = GetSelectedTargetComboBoxItem();
				if (templateTitle.Length <= 0)
				{
					return;
				}

				Template storedTemplate = templateList.GetTemplate(templateTitle);
				if (storedTemplate == null)
				{
					return;
				}

				template = new Template();
				template.CopyTemplate(storedTemplate);
			}
		}

		//--------------------------------------------------------------------//
		// GetTemplateDeviceFromTemplate
		//--------------------------------------------------------------------//
		private TemplateDevice GetTemplateDeviceFromTemplate()
		{
			string methodName = string.Format("({0}:{1})", MainForm.className, MethodBase.GetCurrentMethod().Name);

			// Picks the working copy's section for the device shown in the device combo,
			// translated from its display label. Returns null when any piece is missing.
			if (template == null)
			{
				DebugLog.TraceErr(string.Format("{0} No template", methodName));
				return null;
			}

			if (deviceComboBox.Items.Count <= 0)
			{
				DebugLog.TraceErr(string.Format("{0} No device", methodName));
				return null;
			}

			string deviceName = deviceComboBox.Text;
			if (deviceName.Length <= 0)
			{
				DebugLog.TraceErr(string.Format("{0} No device name", methodName));
				return null;
			}
			deviceName = ConvertDeviceComboBoxItemToDeviceName(deviceName);

			TemplateDevice templateDevice = template.GetTemplateDevice(deviceName);
			if (templateDevice == null)
			{
				DebugLog.TraceErr(string.Format("{0} Not found device template", methodName));
				return null;
			}

			return templateDevice;
		}

		//--------------------------------------------------------------------//
		// SetEditInfoFromTemplate
		//--------------------------------------------------------------------//
		private void SetEditInfoFromTemplate()
		{
			string methodName = string.Format("({0}:{1})", MainForm.className, MethodBase.GetCurrentMethod().Name);
			DebugLog.TraceDbg(methodName);

			TemplateDevice templateDevice = GetTemplateDeviceFromTemplate();
			if (templateDevice == null)
			{
				DebugLog.TraceErr(string.Format("{0} Failed to get template device", methodName));
				return;
			}

			// When an edit starts, loads the row's stored shortcut into editShortCut.
			if (editListViewRow == -1 || templateDevice.buttonList.Count <= editListViewRow)
			{
				DebugLog.TraceErr(string.Format("{0} Invalid row {1}", methodName, editListViewRow));
				return;
			}

			TemplateButton templateButton = templateDevice.buttonList[editListViewRow];

			editShortCut.CopyTemplateShortCut(templateButton.shortCut);
		}

		//--------------------------------------------------------------------//
		// SetEditInfoToTemplate
		//--------------------------------------------------------------------//
		private void SetEditInfoToTemplate()
		{
			string methodName = string.Format("({0}:{1})", MainForm.className, MethodBase.GetCurrentMethod().Name);
			DebugLog.TraceDbg(methodName);

			TemplateDevice templateDevice = GetTemplateDeviceFromTemplate();
			if (templateDevice == null)
			{
				DebugLog.TraceErr(string.Format("{0} Failed to get template device", methodName));
				return;
			}

			if (editListViewRow == -1 || templateDevice.buttonList.Count <= editListViewRow)
			{
				DebugLog.TraceErr(string.Format("{0} Invalid row {1}", methodName, editListViewRow));
				return;
			}

			TemplateButton templateButton = templateDevice.buttonList[editListViewRow];

			// Writes the captured keys into the row's button but keeps its type, which only the
			// radio panel changes.
			byte type = templateButton.shortCut.type;

			templateButton.shortCut.CopyTemplateShortCut(editShortCut);
			templateButton.shortCut.type = type;
		}

		//--------------------------------------------------------------------//
		// SetKeyboardKeyEventToEditInfo
		//--------------------------------------------------------------------//
		private bool SetKeyboardKeyEventToEditInfo(Keys keys, uint scanCode, int keyState)
		{
			string methodName = string.Format("({0}:{1})", MainForm.className, MethodBase.GetCurrentMethod().Name);
			DebugLog.TraceDbg(string.Format("{0} 0x{1:X2} 0x{2:X2} 0x{3:X2}", methodName, keyState, (int)keys, scanCode));

			// The first lookup is by virtual key. A KeyInfo with a nonzero scanCode is looked up
			// again by the reported scan code, so keys that share a virtual key are told apart by
			// scan code.
			KeyInfo keyInfo = ShortCutKeyList.GetInstance().GetKeyInfo(keys);
			if (keyInfo == null)
			{
				DebugLog.TraceDbg(string.Format("{0} Unknown key event", methodName));
				return false;
			}

			if (keyInfo.scanCode != 0)
			{
				keyInfo = ShortCutKeyList.GetInstance().GetKeyInfo(scanCode);
				if (keyInfo == null)
				{
					DebugLog.TraceDbg(string.Format("{0} Unknown key event", methodName));
					return false;
				}
			}

			// Works on a copy, so an early false return leaves editShortCut untouched.
			TemplateShortCut templateShortCut = new TemplateShortCut();
			templateShortCut.CopyTemplateShortCut(editShortCut);

			// Only key down changes the combination. Key up returns true with the copy unchanged,
			// which still lets WndProc refresh the row, or clear the capture on the test tab.
			if (keyState == Common.WM_KEYDOWN)
			{
				// A modifier pressed after a consumer key switches back to the keyboard page and
				// drops the consumer bytes, since the consumer branch below stores no modifiers.
				if (IsModifierKey(keys) && templateShortCut.page != Common.USAGEPAGE_KBD)
				{
					templateShortCut.page = Common.USAGEPAGE_KBD;
					templateShortCut.keyCodeList.Clear();
				}

				// Each modifier key sets its own left or right bit. The bits accumulate over
				// successive key downs until the capture is cleared.
				if (keys == Keys.LControlKey) {
					templateShortCut.modifierKeys |= Common.SHORTCUT_MODIFIER_CTRL_LEFT;
				}
				else if (keys == Keys.LShiftKey) {
					templateShortCut.modifierKeys |= Common.SHORTCUT_MODIFIER_SHIFT_LEFT;
				}
				else if (keys == Keys.LMenu) {
					templateShortCut.modifierKeys |= Common.SHORTCUT_MODIFIER_ALT_LEFT;
				}
				else if (keys == Keys.LWin) {
					templateShortCut.modifierKeys |= Common.SHORTCUT_MODIFIER_WIN_LEFT;
				}
				else if (keys == Keys.RControlKey) {
					templateShortCut.modifierKeys |= Common.SHORTCUT_MODIFIER_CTRL_RIGHT;
				}
				else if (keys == Keys.RShiftKey) {
					templateShortCut.modifierKeys |= Common.SHORTCUT_MODIFIER_SHIFT_RIGHT;
				}
				else if (keys == Keys.RMenu) {
					templateShortCut.modifierKeys |= Common.SHORTCUT_MODIFIER_ALT_RIGHT;
				}
				else if (keys == Keys.RWin) {
					templateShortCut.modifierKeys |= Common.SHORTCUT_MODIFIER_WIN_RIGHT;
				}
				else
				{
					// A key from another usage page replaces whatever was captured.
					if (templateShortCut.page != keyInfo.usagePage)
					{
						templateShortCut.keyCodeList.Clear();
					}

					if (keyInfo.usagePage == Common.USAGEPAGE_KBD)
					{
						if (keyInfo.usageIds.Count <= 0)
						{
							DebugLog.TraceDbg(string.Format("{0} Invalid key info", methodName));
							return false;
						}

						// Keyboard keys use their first usage id.
						byte usageId = keyInfo.usageIds[0];
						// A repeated key down, such as auto-repeat, is not added twice. On the
						// test tab it still returns true, so each repeat is logged; on the layout
						// tab false skips the redraw.
						if (templateShortCut.keyCodeList.Contains(usageId))
						{
							DebugLog.TraceDbg(string.Format("{0} Already set usageId {1}", methodName, usageId));
							if (mainTabControl.SelectedIndex == MAINTABINDEX_TEST)
							{
								return true;
							}
							return false;
						}

						templateShortCut.page = Common.USAGEPAGE_KBD;
						// At most FootSwitch.MAX_NUMOFKEYCODE keys are kept. Further keys are
						// ignored but still return true.
						if (templateShortCut.keyCodeList.Count < FootSwitch.MAX_NUMOFKEYCODE)
						{
							templateShortCut.keyCodeList.Add(usageId);
						}
					}
					else if (keyInfo.usagePage == Common.USAGEPAGE_CONSUMER)
					{
						// Consumer keys need two usage bytes and replace modifiers and keys
						// entirely, so a consumer shortcut is always one key with no modifiers.
						if (keyInfo.usageIds.Count <= 1)
						{
							DebugLog.TraceDbg(string.Format("{0} Invalid key info", methodName));
							return false;
						}

						templateShortCut.page = Common.USAGEPAGE_CONSUMER;
						templateShortCut.modifierKeys = 0x00;
						templateShortCut.keyCodeList.Clear();
						templateShortCut.keyCodeList.Add(keyInfo.usageIds[0]);
						templateShortCut.keyCodeList.Add(keyInfo.usageIds[1]);
					}
				}
			}

			// The copy becomes the captured combination.
			editShortCut = templateShortCut;

			return true;
		}

		//--------------------------------------------------------------------//
		// ResetShortCutKeyInSelectedRowForEdit
		//--------------------------------------------------------------------//
		private void ResetShortCutKeyInSelectedRowForEdit()
		{
			string methodName = string.Format("({0}:{1})", MainForm.className, MethodBase.GetCurrentMethod().Name);
			DebugLog.TraceDbg(methodName);

			if (shortCutKeyListView.SelectedItems.Count == 0)
			{
				DebugLog.TraceErr(string.Format("{0} No select item", methodName));
				return;
			}

			// MultiSelect is off, so the first selected index is the row.
			int row = shortCutKeyListView.SelectedIndices[0];
			shortCutKeyListView.Items[row].SubItems[2].Text = GetShortCutKeyString(editShortCut);
		}

		//--------------------------------------------------------------------//
		// StartShortCutKeyEdit
		//--------------------------------------------------------------------//
		private void StartShortCutKeyEdit()
		{
			string methodName = string.Format("({0}:{1})", MainForm.className, MethodBase.GetCurrentMethod().Name);
			DebugLog.TraceDbg(methodName);

			if (shortCutKeyListView.SelectedItems.Count == 0)
			{
				DebugLog.TraceErr(string.Format("{0} No select item", methodName));
				return;
			}

			// Remembers the row, loads its stored shortcut into editShortCut, and shows the clear
			// button over it if none is shown yet.
			editListViewRow = shortCutKeyListView.SelectedIndices[0];

			SetEditInfoFromTemplate();

			if (listViewClearButton == null)
			{
				listViewClearButton = new ListViewButton(shortCutKeyListView, shortCutKeyListView.SelectedIndices[0], 0, LISTVIEWBUTTONWIDTH);
				listViewClearButton.Image = Properties.Resources.BTN_Clear;
				listViewClearButton.Click += new EventHandler(listViewClearButton_Click);
				listViewClearButton.Show();
			}
		}

		//--------------------------------------------------------------------//
		// StopShortCutKeyEdit
		//--------------------------------------------------------------------//
		private void StopShortCutKeyEdit()
		{
			DebugLog.TraceDbg(string.Format("({0}:{1})", MainForm.className, MethodBase.GetCurrentMethod().Name));

			if (listViewClearButton != null)
			{
				listViewClearButton.Hide();
			}
			listViewClearButton = null;

			// Order matters: the captured keys are written back and the cell redrawn while
			// editListViewRow still names the row, and only then is it reset to -1.
			SetEditInfoToTemplate();
			ResetShortCutKeyInListView(editListViewRow);

			editListViewRow = -1;
		}

		//--------------------------------------------------------------------//
		// InvalidShortCutKey
		//--------------------------------------------------------------------//
		private bool InvalidShortCutKey(TemplateShortCut downShortCut, TemplateShortCut upShortCut)
		{
			if (downShortCut.keyCodeList.Count == 1 && upShortCut.keyCodeList.Count == 1)
			{
				if (downShortCut.keyCodeList[0] != upShortCut.keyCodeList[0])
				{
					return true;
				}
			}

			if (downShortCut.modifierKeys != 0 && upShortCut.modifierKeys != 0)
			{
				if (downShortCut.modifierKeys != upShortCut.modifierKeys)
				{
					return true;
				}
			}

			return false;
		}

		//--------------------------------------------------------------------//
		// IsModifierKey
		//--------------------------------------------------------------------//
		private bool IsModifierKey(Keys keys)
		{
			if (keys == Keys.LControlKey || keys == Keys.LShiftKey || keys == Keys.LMenu || keys == Keys.LWin ||
				keys == Keys.RControlKey || keys == Keys.RShiftKey || keys == Keys.RMenu || keys == Keys.RWin)
			{
				return true;
			}

			return false;
		}

		//--------------------------------------------------------------------//
		// DeviceChanged
		//--------------------------------------------------------------------//
		private void DeviceChanged(bool whenLoad)
		{
			string methodName = string.Format("({0}:{1})", MainForm.className, MethodBase.GetCurrentMethod().Name);
			DebugLog.TraceDbg(methodName);

			// A call that arrives while a previous one is still running is dropped.
			if (deviceChanged)
			{
				DebugLog.TraceErr(string.Format("{0} Already deviceChanged", methodName));
				return;
			}

			deviceChanged = true;

			// The previous pedal type is kept, so the code can decide later whether anything
			// visible changed.
			FootSwitchType lastFootSwitchType = FootSwitchType.NULL;
			if (footSwitch != null)
			{
				lastFootSwitchType = footSwitch.footSwitchType;
			}

			// close
			if (footSwitch != null)
			{
				// Every pass closes and reopens from scratch: the old pedal is closed and the list
				// is rescanned.
				footSwitch.CloseFootSwitch();
				footSwitch = null;
			}
			footSwitchList.Reset();
			// With more than one pedal attached none is selected. After the warning all of them
			// are opened with the window handle, and footSwitch stays null.
			if (footSwitchList.GetCount() > 1)
			{
				MessageForm.Show(Localize.GetString("IDS_ErrMsg_DuplicateConnection"), Localize.GetString("IDS_AppName_Title"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
				footSwitchList.InitializeAllFootSwitch(this.Handle);
			}
			else
			{
				footSwitch = footSwitchList.GetCurrentFootSwitch();
			}

			if (footSwitch != null)
			{
				// A failed initialize is logged, but the steps below still run.
				if (!footSwitch.InitializeFootSwitch(this.Handle))
				{
					DebugLog.TraceErr(string.Format("{0} Failed to initialize foot switch", methodName));
				}

				// Pedal types in this first check are switched to HID keyboard mode. Success
				// returns at once without touching the controls; failure warns and drops the
				// pedal.
				if (footSwitch.footSwitchType == FootSwitchType.RS27_28 || footSwitch.footSwitchType == FootSwitchType.RS31)
				{
					if (footSwitch.SetHidKeyboardMode())
					{
						deviceChanged = false;
						return;
					}

					MessageForm.Show(Localize.GetString("IDS_ErrMsg_ModeChange"), Localize.GetString("IDS_AppName_Title"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
					footSwitch.CloseFootSwitch();
					footSwitch = null;
				}

				// The H-suffixed types may expose several HID handles. Each round calls
				// ReadRecorderSerialId up to 5 times, 50 ms apart. Success calls
				// RemoveOtherHidHandle and ends the loop. Five failures call RemoveFirstHidHandle
				// and start another round while handles remain. Example: with two handles, if the
				// first round fails, the second round runs with one handle left.
				if (footSwitch != null && (footSwitch.footSwitchType == FootSwitchType.RS27H || footSwitch.footSwitchType == FootSwitchType.RS28H || footSwitch.footSwitchType == FootSwitchType.RS31H))
				{
					int maxRetryCount = 5;
					while (footSwitch.GetHidListCount() > 0)
					{
						int retry = 0;
						for (retry = 0; retry < maxRetryCount; retry++)
						{
							if (footSwitch.ReadRecorderSerialId())
							{
								DebugLog.TraceDbg(string.Format("{0} Found HID command interface", methodName));
								footSwitch.RemoveOtherHidHandle();
								break;
							}
							else
							{
								DebugLog.TraceErr(string.Format("{0} Failed to read RecorderSerialId {1}", methodName, retry));
								System.Threading.Thread.Sleep(50);
							}
						}

						if (retry < maxRetryCount)
						{
							break;
						}

						footSwitch.RemoveFirstHidHandle();
					}

					// No handle answered, so the pedal is dropped.
					if (footSwitch.GetHidListCount() <= 0)
					{
						footSwitch.CloseFootSwitch();
						footSwitch = null;
					}
				}

				// Reading settings through ResetDeviceSettings gets three tries, 200 ms apart; if
				// all three fail, the pedal is dropped.
				if (footSwitch != null)
				{
					int maxRetryCount = 3;
					int retry = 0;
					for (retry = 0; retry < maxRetryCount; retry++)
					{
						if (footSwitch.ResetDeviceSettings())
						{
							break;
						}

						DebugLog.TraceErr(string.Format("{0} Failed to reset device settings {1}", methodName, retry));
						System.Threading.Thread.Sleep(200);
					}
					if (retry >= maxRetryCount)
					{
						DebugLog.TraceErr(string.Format("{0} Failed to reset device settings", methodName));
						footSwitch.CloseFootSwitch();
						footSwitch = null;
					}
				}
			}

			// Later calls stop here when nothing visible changed: the same pedal type is still
			// present, or there was no pedal before and there is none now. Example: an arrival
			// that leaves the same pedal type connected reopens the pedal but rebuilds no
			// controls.
			if (!whenLoad)
			{
				if (lastFootSwitchType != FootSwitchType.NULL)
				{
					if (footSwitch != null && lastFootSwitchType == footSwitch.footSwitchType)
					{
						DebugLog.TraceDbg(string.Format("{0} Not changed", methodName));
						deviceChanged = false;
						return;
					}
				}
				else
				{
					if (footSwitch == null)
					{
						DebugLog.TraceDbg(string.Format("{0} Not changed", methodName));
						deviceChanged = false;
						return;
					}
				}
			}

			// Any floating message from an earlier pass is closed before the controls are rebuilt.
			FloatingMsgForm.CloseFloatingMessage();

			// Refilling the device combo cascades through its handler into the target combo and
			// the working copy.
			if (footSwitch != null && appMode == AppMode.Setting)
			{
				ResetDeviceComboBox(footSwitch.deviceName);
			}
			else
			{
				ResetDeviceComboBox(Settings.GetInstance().lastSelectedDevice);
			}

			ResetTransferButton();
			ResetMessageLabel();

			// A pedal attached in setting mode gets the keyboard operation mode in the working
			// copy, and the mark is refreshed.
			if (footSwitch != null && appMode == AppMode.Setting)
			{
				opModeComboBox.SelectedIndex = OPMODECOMBOINDEX_KEYBOARD;
				ResetSelectedTargetComboBoxItem();
			}

			// In writing mode the initial scan only asks for the pedal to be plugged in again, and
			// returns without installing the hook.
			if (footSwitch != null && appMode == AppMode.Writing)
			{
				if (whenLoad)
				{
					ShowFloatingMessage(Localize.GetString("IDS_Message_Reconnect_FootSwitch"), 0);
					deviceChanged = false;
					return;
				}
				else
				{
					string deviceName = ConvertDeviceComboBoxItemToDeviceName(deviceComboBox.Text);
					// Writes the working copy only when the pedal matches the selected device,
					// after a 500 ms pause. A failed write asks for the pedal to be plugged in again.
					if (footSwitch.deviceName == deviceName)
					{
						System.Threading.Thread.Sleep(500);
						if (TransferSettingsToFootSwitch())
						{
							ShowFloatingMessage(Localize.GetString("IDS_Message_Complete"), 0);
						}
						else
						{
							ShowFloatingMessage(Localize.GetString("IDS_Message_Reconnect_FootSwitch"), 0);
						}
					}
					else
					{
						ShowFloatingMessage(Localize.GetString("IDS_Message_FootSwitch_Not_Match"), 0);
						deviceChanged = false;
						return;
					}
				}
			}

			// The hook is installed only where keys are captured: on the layout tab while the list
			// has focus, or on the test tab with a pedal. In those cases the captured keys start
			// empty; otherwise the hook is removed.
			bool regKeyboardHook = false;
			if (mainTabControl.SelectedIndex == MAINTABINDEX_CONFIG && shortCutKeyListView.Focused)
			{
				regKeyboardHook = true;
			}
			else if (mainTabControl.SelectedIndex == MAINTABINDEX_TEST && footSwitch != null)
			{
				regKeyboardHook = true;
			}

			if (regKeyboardHook)
			{
				editShortCut.ClearTemplateShortCut();
				keyboardHook.RegisterKeyboardHook(this.Handle, (mainTabControl.SelectedIndex == MAINTABINDEX_TEST));
			}
			else
			{
				keyboardHook.UnregisterKeyboardHook();
			}

			// The flag is cleared on every exit path, so the next notification is handled.
			deviceChanged = false;

			return;
		}

		//--------------------------------------------------------------------//
		// MainForm_DeviceChangedTimerTick
		//--------------------------------------------------------------------//
		private void MainForm_DeviceChangedTimerTick(object sender, EventArgs e)
		{
			DebugLog.TraceDbg(string.Format("({0}:{1})", MainForm.className, MethodBase.GetCurrentMethod().Name));

			// The timer fires once. It is stopped and forgotten before DeviceChanged runs, so a
			// notification that arrives during that pass starts a fresh timer.
			deviceChangedTimer.Enabled = false;
			deviceChangedTimer = null;

			DeviceChanged(false);
		}

		//--------------------------------------------------------------------//
		// SetDeviceChangedTimer
		//--------------------------------------------------------------------//
		private void SetDeviceChangedTimer()
		{
			DebugLog.TraceDbg(string.Format("({0}:{1})", MainForm.className, MethodBase.GetCurrentMethod().Name));

			// Each notification restarts the wait, so a burst of messages leads to one
			// DeviceChanged call 300 ms after the last one. Example: arrivals 100 ms apart keep
			// resetting the countdown.
			if (deviceChangedTimer != null)
			{
				deviceChangedTimer.Enabled = false;
			}

			deviceChangedTimer = new System.Windows.Forms.Timer();
			deviceChangedTimer.Enabled = true;
			deviceChangedTimer.Interval = 300;
			deviceChangedTimer.Tick += new EventHandler(MainForm_DeviceChangedTimerTick);
		}

		//--------------------------------------------------------------------//
		// DeviceAdded
		//--------------------------------------------------------------------//
		private void DeviceAdded()
		{
			DebugLog.TraceDbg(string.Format("({0}:{1})", MainForm.className, MethodBase.GetCurrentMethod().Name));

			// Arrival and removal are handled alike, through the debounce timer.
			SetDeviceChangedTimer();

			return;
		}

		//--------------------------------------------------------------------//
		// DeviceRemoved
		//--------------------------------------------------------------------//
		private void DeviceRemoved()
		{
			DebugLog.TraceDbg(string.Format("({0}:{1})", MainForm.className, MethodBase.GetCurrentMethod().Name));

			SetDeviceChangedTimer();

			return;
		}

		//--------------------------------------------------------------------//
		// ReadSettingsFromFootSwitch
		//--------------------------------------------------------------------//
		private bool ReadSettingsFromFootSwitch()
		{
			DebugLog.TraceDbg(string.Format("({0}:{1})", MainForm.className, MethodBase.GetCurrentMethod().Name));

			return true;
		}

		//--------------------------------------------------------------------//
		// TransferSettingsToFootSwitch
		//--------------------------------------------------------------------//
		private bool TransferSettingsToFootSwitch()
		{
			string methodName = string.Format("({0}:{1})", MainForm.className, MethodBase.GetCurrentMethod().Name);
			DebugLog.TraceDbg(methodName);

			// Needs an open pedal.
			if (footSwitch == null)
			{
				DebugLog.TraceErr(string.Format("{0} No footswitch", methodName));
				return false;
			}

			// Takes the working copy's section for the pedal's own device name, not for the one
			// shown in the device combo.
			TemplateDevice templateDevice = template.GetTemplateDevice(footSwitch.deviceName);
			if (templateDevice == null)
			{
				DebugLog.TraceErr(string.Format("{0} Not found TemplateDevice", methodName));
				return false;
			}
			// The section is copied into the first device entry of the pedal's template. The
			// shortcut keys are written next, then the default USB mode; the first failure returns
			// false.
			footSwitch.template.deviceList[0].CopyTemplateDevice(templateDevice);

			if (!footSwitch.WriteShortCutKey())
			{
				DebugLog.TraceErr(string.Format("{0} Failed to write shortcut key", methodName));
				return false;
			}

			if (!footSwitch.WriteDefaultUsbMode())
			{
				DebugLog.TraceErr(string.Format("{0} Failed to write default USB mode", methodName));
				return false;
			}

			// The pedal's template has just been updated, so the edited mark is recomputed.
			ResetSelectedTargetComboBoxItem();

			return true;
		}

		//--------------------------------------------------------------------//
		// SelectedCurrentFootSwitch
		//--------------------------------------------------------------------//
		private bool SelectedCurrentFootSwitch()
		{
			// True when a pedal is open and the first entry is selected. ResetTargetComboBox puts
			// the current-device entry there in setting mode, and callers that must exclude
			// writing mode also test appMode.
			if (footSwitch != null && targetComboBox.SelectedIndex == 0)
			{
				return true;
			}
			return false;
		}

		//--------------------------------------------------------------------//
		// GetNewTemplateTitle
		//--------------------------------------------------------------------//
		private string GetNewTemplateTitle()
		{
			string methodName = string.Format("({0}:{1})", MainForm.className, MethodBase.GetCurrentMethod().Name);
			DebugLog.TraceDbg(methodName);

			// Focus leaves the list, so a row edit is committed before the dialog opens.
			LeaveShortCutKeyListViewFocus();

			string title = string.Empty;
			string newTitle = string.Empty;

			// Asks for a title until one is accepted or the dialog is cancelled; a cancel returns
			// an empty string.
			while (true)
			{
				SaveFileDialog dialog = new SaveFileDialog();
				dialog.InitialDirectory = templateList.GetTemplateDirPath();
				dialog.Filter = Localize.GetString("IDS_Template_File") + "|*.xml";
				dialog.OverwritePrompt = false;
				if (dialog.ShowDialog() != DialogResult.OK)
				{
					return newTitle;
				}

				// Only the file name without its extension becomes the title, and the folder is
				// dropped. Example: choosing Work.xml gives Work.
				title = Path.GetFileNameWithoutExtension(dialog.FileName);

				// A title rejected by DisableSetTemplateTitle reopens the dialog without a
				// message.
				if (templateList.DisableSetTemplateTitle(title))
				{
					DebugLog.TraceErr(string.Format("{0} Disable set template title {1}", methodName, title));
					continue;
				}

				// A new title is accepted at once. An existing title is accepted unless the
				// overwrite question is answered No, which reopens the dialog.
				if (!templateList.ContainTemplateTitle(title) ||
					(MessageForm.Show(string.Format(Localize.GetString("IDS_Message_CheckOverwriteFile"), title), Localize.GetString("IDS_AppName_Title"), MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1) != DialogResult.No))
				{
					break;
				}
			}
			newTitle = title;
			return newTitle;
		}

		//--------------------------------------------------------------------//
		// AddNewTemplate
		//--------------------------------------------------------------------//
		private bool AddNewTemplate(Template newTemplate)
		{
			string methodName = string.Format("({0}:{1})", MainForm.className, MethodBase.GetCurrentMethod().Name);
			DebugLog.TraceDbg(methodName);

			// Copies are never default templates, so they can later be deleted and overwritten.
			newTemplate.isDefault = false;

			string newTitle = GetNewTemplateTitle();
			if (newTitle.Length <= 0)
			{
				DebugLog.TraceErr(string.Format("{0} Canceled to get new template title", methodName));
				return false;
			}

			// For a confirmed overwrite, the old entry is removed before the new one is added.
			templateList.RemoveTemplate(newTitle);

			if (!templateList.AddTemplate(newTemplate, newTitle))
			{
				DebugLog.TraceErr(string.Format("{0} Failed to add template", methodName));
				return false;
			}

			// Selects the new title, which loads it as the working copy through the target
			// handler.
			ResetTargetComboBox(newTitle);

			return true;
		}

		//--------------------------------------------------------------------//
		// NewTemplate
		//--------------------------------------------------------------------//
		private bool NewTemplate()
		{
			string methodName = string.Format("({0}:{1})", MainForm.className, MethodBase.GetCurrentMethod().Name);
			DebugLog.TraceDbg(methodName);

			// A new template starts as a copy of the default template, tagged with the selected
			// device.
			Template newTemplate = new Template();
			newTemplate.CopyTemplate(templateList.GetDefaultTemplate());

			string deviceName = ConvertDeviceComboBoxItemToDeviceName(deviceComboBox.Text);
			newTemplate.currentDevice = deviceName;

			if (!AddNewTemplate(newTemplate))
			{
				DebugLog.TraceErr(string.Format("{0} Failed to add new template", methodName));
				return false;
			}

			return true;
		}

		//--------------------------------------------------------------------//
		// LoadTemplate
		//--------------------------------------------------------------------//
		private bool LoadTemplate()
		{
			string methodName = string.Format("({0}:{1})", MainForm.className, MethodBase.GetCurrentMethod().Name);
			DebugLog.TraceDbg(methodName);

			LeaveShortCutKeyListViewFocus();

			// The chosen file is parsed into a separate Template first, so nothing changes if
			// parsing fails.
			OpenFileDialog dialog = new OpenFileDialog();
			dialog.Filter = Localize.GetString("IDS_Template_File") + "|*.xml";
			dialog.Multiselect = false;
			if (dialog.ShowDialog() != DialogResult.OK)
			{
				return false;
			}

			Template newTemplate = new Template();
			newTemplate.filePath = dialog.FileName;
			if (!newTemplate.LoadTemplate())
			{
				DebugLog.TraceErr(string.Format("{0} Invalid template file", methodName));
				return false;
			}

			// Only device sections the working copy already has are overwritten, matched by name;
			// other sections in the file are ignored. The result is an unsaved edit of the current
			// target.
			foreach (TemplateDevice newTemplateTemplateDevice in newTemplate.deviceList)
			{
				TemplateDevice templateDevice = template.GetTemplateDevice(newTemplateTemplateDevice.name);
				if (templateDevice != null)
				{
					templateDevice.CopyTemplateDevice(newTemplateTemplateDevice);
				}
			}

			// The list and the operation mode are redrawn from the changed working copy.
			ResetShortCutKeyListView();

			selectedOpModeComboBox = string.Empty;
			ResetOperationModeComboBox();
			return true;
		}

		//--------------------------------------------------------------------//
		// SaveTemplate
		//--------------------------------------------------------------------//
		private bool SaveTemplate(bool isFootSwitch)
		{
			string methodName = string.Format("({0}:{1})", MainForm.className, MethodBase.GetCurrentMethod().Name);
			DebugLog.TraceDbg(methodName);

			// The current-device entry has no stored template, so saving it means save-as.
			if (isFootSwitch)
			{
				return SaveTemplateAs();
			}


			if (template == null)
			{
				DebugLog.TraceErr(string.Format("{0} No template", methodName));
				return false;
			}

			// Default templates are never overwritten; saving one asks for a new title.
			if (template.isDefault)
			{
				if (!SaveTemplateAs())
				{
					DebugLog.TraceErr(string.Format("{0} Failed SaveTemplateAsProc", methodName));
					return false;
				}
			}
			else
			{
				// Other templates are overwritten in place, after any row edit is committed.
				LeaveShortCutKeyListViewFocus();

				if (!templateList.OverWriteTemplate(template))
				{
					DebugLog.TraceErr(string.Format("{0} Failed to overwrite template", methodName));
					return false;
				}
			}

			// The working copy now equals its source, so the mark clears.
			ResetSelectedTargetComboBoxItem();

			return true;
		}

		//--------------------------------------------------------------------//
		// SaveTemplateAs
		//--------------------------------------------------------------------//
		private bool SaveTemplateAs()
		{
			string methodName = string.Format("({0}:{1})", MainForm.className, MethodBase.GetCurrentMethod().Name);
			DebugLog.TraceDbg(methodName);

			bool ret = false;
			// The flag stays set across AddNewTemplate, whose reselection must not prompt, and it
			// is cleared on every path before returning.
			saveTemplateAs = true;

			Template newTemplate = new Template();

			if (template == null)
			{
				DebugLog.TraceErr(string.Format("{0} No template", methodName));
			}
			else
			{
				LeaveShortCutKeyListViewFocus();

				bool copied = true;
				// From the current-device entry, the new template is the default template with its
				// section for the pedal's device replaced by the pedal's stored device settings.
				if (SelectedCurrentFootSwitch())
				{
					newTemplate.CopyTemplate(templateList.GetDefaultTemplate());
					TemplateDevice templateDevice = newTemplate.GetTemplateDevice(footSwitch.deviceName);
					if (templateDevice == null)
					{
						DebugLog.TraceErr(string.Format("{0} No templateDevice", methodName));
						copied = false;
					}
					else
					{
						templateDevice.CopyTemplateDevice(footSwitch.template.deviceList[0]);
					}
				}
				else
				{
					// From a named entry, the working copy is saved under the new title.
					newTemplate.CopyTemplate(template);
				}

				if (copied)
				{
					// The new template's device is the last selected device name from the
					// settings.
					newTemplate.currentDevice = Settings.GetInstance().lastSelectedDevice;

					if (!AddNewTemplate(newTemplate))
					{
						DebugLog.TraceErr(string.Format("{0} Failed to add new template", methodName));
					}
					else
					{
						ret = true;
					}
				}
			}

			saveTemplateAs = false;

			return ret;
		}

		//--------------------------------------------------------------------//
		// OutputLogMessageFromEditInfo
		//--------------------------------------------------------------------//
		private void OutputLogMessageFromEditInfo()
		{
			string methodName = string.Format("({0}:{1})", MainForm.className, MethodBase.GetCurrentMethod().Name);
			DebugLog.TraceDbg(methodName);

			// Works only on the test tab with a pedal open.
			if (mainTabControl.SelectedIndex != MAINTABINDEX_TEST)
			{
				DebugLog.TraceErr(string.Format("{0} Invalid tab index", methodName));
				return;
			}

			if (footSwitch == null)
			{
				DebugLog.TraceErr(string.Format("{0} No footswitch", methodName));
				return;
			}

			string deviceName = ConvertDeviceComboBoxItemToDeviceName(deviceComboBox.Text);
			// Matching uses the pedal's own template, not the working copy.
			TemplateDevice templateDevice = footSwitch.template.GetTemplateDevice(deviceName);
			if (templateDevice == null)
			{
				DebugLog.TraceErr(string.Format("{0} Not found device template", methodName));
				return;
			}

			string logString = string.Empty;
			foreach (TemplateButton templateButton in templateDevice.buttonList)
			{
				// editShortCut takes each button's type before the comparison, so type never
				// decides a match. The first equal button's shortcut is logged.
				editShortCut.type = templateButton.shortCut.type;
				if (editShortCut.EqualTemplateShortCut(templateButton.shortCut))
				{
					logString = GetShortCutKeyString(templateButton.shortCut);
					break;
				}
			}

			// When nothing matches, nothing is added to the text box.
			if (logString.Length <= 0)
			{
				DebugLog.TraceErr(string.Format("{0} Not found equal short cut", methodName));
				return;
			}

			AddLogMessage(logString);
		}

		//--------------------------------------------------------------------//
		// AddLogMessage
		//--------------------------------------------------------------------//
		private void AddLogMessage(string logMsg)
		{
			if (mainTabControl.SelectedIndex != MAINTABINDEX_TEST)
			{
				return;
			}

			string message = string.Empty;
			// Each line is stamped with the local date and time, down to hundredths of a second.
			message += System.DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.ff");
			message += ": ";
			message += logMsg;
			message += Environment.NewLine;

			// output log message
			logTextBox.AppendText(message);
			// The caret moves to the end so the box keeps the newest line in view.
			logTextBox.Select(logTextBox.Text.Length, 0);
		}

		//--------------------------------------------------------------------//
		// ClearLogMessage
		//--------------------------------------------------------------------//
		private void ClearLogMessage()
		{
			logTextBox.Text = string.Empty;
		}

		//--------------------------------------------------------------------//
		// CopyLogMessage
		//--------------------------------------------------------------------//
		private bool CopyLogMessage()
		{
			if (logTextBox.Text.Length <= 0)
			{
				return false;
			}

			Clipboard.SetText(logTextBox.Text);

			return true;
		}

		//--------------------------------------------------------------------//
		// ClosingFormProc
		//--------------------------------------------------------------------//
		private bool ClosingFormProc()
		{
			string methodName = string.Format("({0}:{1})", MainForm.className, MethodBase.GetCurrentMethod().Name);
			DebugLog.TraceDbg(methodName);

			// Commits any row edit before comparing.
			LeaveShortCutKeyListViewFocus();

			// On the current-device entry, unsaved edits are offered as a transfer to the pedal;
			// on a named template, as a save. Both a failed Yes and Cancel keep the form open,
			// while No closes without saving.
			if (appMode == AppMode.Setting && SelectedCurrentFootSwitch())
			{
				if (!footSwitch.template.EqualTemplate(template))
				{
					DialogResult ret = MessageForm.Show(Localize.GetString("IDS_Message_TransferToFootSwitch"), Localize.GetString("IDS_AppName_Title"), MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
					if (ret == DialogResult.Yes)
					{
						if (!TransferSettingsToFootSwitch())
						{
							DebugLog.TraceErr(string.Format("{0} Failed to transfer settings", methodName));
							return false;
						}
					}
					else if (ret == DialogResult.Cancel)
					{
						return false;
					}
				}
			}
			else
			{
				Template storedTemplate = templateList.GetTemplate(GetSelectedTargetComboBoxItem());
				if (storedTemplate != null && !template.EqualTemplate(storedTemplate))
				{
					DialogResult ret = MessageForm.Show(Localize.GetString("IDS_Message_SaveTemplate"), Localize.GetString("IDS_AppName_Title"), MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
					if (ret == DialogResult.Yes)
					{
						if (!SaveTemplate(false))
						{
							DebugLog.TraceErr(string.Format("{0} Failed to save template", methodName));
							return false;
						}
					}
					else if (ret == DialogResult.Cancel)
					{
						return false;
					}
				}
			}

			// Remembered so FormClosing does not ask again.
			acceptedCloseForm = true;

			return true;
		}

		//--------------------------------------------------------------------//
		// ShowFloatingMessage
		//--------------------------------------------------------------------//
		private void ShowFloatingMessage(String msg, int interval)
		{
			// Centres the floating message on the form in screen coordinates, at Location plus
			// half the size. Example: a 907 × 520 form at (100, 50) centres it at (553, 310).
			Point center = new Point(this.Location.X + this.Size.Width / 2, this.Location.Y + this.Size.Height / 2);
			FloatingMsgForm.ShowFloatingMessage(msg, MessageBoxIcon.Information, interval, center);
		}

		//--------------------------------------------------------------------//
		// IsEditedTemplate
		//--------------------------------------------------------------------//
		private bool IsEditedTemplate()
		{
			string methodName = string.Format("({0}:{1})", MainForm.className, MethodBase.GetCurrentMethod().Name);
			DebugLog.TraceDbg(methodName);

			bool editedTemplate = false;

			Template originalTemplate = null;
			Template editingTemplate = null;
			// Chooses the baseline: the pedal's template for the current-device entry in setting
			// mode, or the stored template for a named entry.
			if (appMode == AppMode.Setting && SelectedCurrentFootSwitch())
			{
				originalTemplate = footSwitch.template;
				editingTemplate = template;
			}
			else
			{
				originalTemplate = templateList.GetTemplate(GetSelectedTargetComboBoxItem());
				editingTemplate = this.template;
			}

			if (originalTemplate == null || editingTemplate == null)
			{
				DebugLog.TraceErr(string.Format("{0} Invalid template", methodName));
				return editedTemplate;
			}

			// During a row edit the captured keys are not yet in the working copy. They are
			// applied to a throwaway copy, keeping the row's type, so the mark reflects them
			// without changing the working copy.
			if (editListViewRow >= 0)
			{
				Template editingTemplateCopy = new Template();
				editingTemplateCopy.CopyTemplate(editingTemplate);

				string deviceName = ConvertDeviceComboBoxItemToDeviceName(deviceComboBox.Text);
				TemplateDevice templateDevice = editingTemplateCopy.GetTemplateDevice(deviceName);
				if (templateDevice != null && templateDevice.buttonList.Count > editListViewRow)
				{
					TemplateButton templateButton = templateDevice.buttonList[editListViewRow];

					byte type = templateButton.shortCut.type;

					templateButton.shortCut.CopyTemplateShortCut(editShortCut);
					templateButton.shortCut.type = type;

					editingTemplate = editingTemplateCopy;
				}
			}
			// Edited means not equal to the baseline; a missing baseline or working copy counts as
			// unedited.
			editedTemplate = !originalTemplate.EqualTemplate(editingTemplate);
			return editedTemplate;
		}

		//--------------------------------------------------------------------//
		// ConvertDeviceNameToDeviceComboBoxItem
		//--------------------------------------------------------------------//
		private string ConvertDeviceNameToDeviceComboBoxItem(string deviceName)
		{
			// Maps a device name to its display label in the combo; an unknown name gives an empty
			// string.
			string deviceComboBoxItem = "";
			if (deviceName == FootSwitch.DEVICENAME_RS27H)
			{
				deviceComboBoxItem = "RS27H/27N";
			}
			else if (deviceName == FootSwitch.DEVICENAME_RS28H)
			{
				deviceComboBoxItem = "RS28H/28N";
			}
			else if (deviceName == FootSwitch.DEVICENAME_RS31H)
			{
				deviceComboBoxItem = "RS31H/31N";
			}

			return deviceComboBoxItem;
		}

		//--------------------------------------------------------------------//
		// ConvertDeviceComboBoxItemToDeviceName
		//--------------------------------------------------------------------//
		private string ConvertDeviceComboBoxItemToDeviceName(string comboItem)
		{
			// Inverse of ConvertDeviceNameToDeviceComboBoxItem; an unknown label gives an empty
			// string.
			string deviceName = "";
			if (comboItem == "RS27H/27N")
			{
				deviceName = FootSwitch.DEVICENAME_RS27H;
			}
			else if (comboItem == "RS28H/28N")
			{
				deviceName = FootSwitch.DEVICENAME_RS28H;
			}
			else if (comboItem == "RS31H/31N")
			{
				deviceName = FootSwitch.DEVICENAME_RS31H;
			}

			return deviceName;
		}

		/// <summary>
		/// Stored templates, looked up by title.
		/// </summary>
		private TemplateList templateList = new TemplateList();
		/// <summary>
		/// Lists the attached pedals; DeviceChanged rescans it on each pass.
		/// </summary>
		private FootSwitchList footSwitchList = new FootSwitchList();
		/// <summary>
		/// Device notification handle, IntPtr.Zero until registered in Load.
		/// </summary>
		private IntPtr hNotification = IntPtr.Zero;
		/// <summary>
		/// One radio panel per list row, for at most four rows.
		/// </summary>
		private ListViewRadioButtonPanel[] listViewRadioButtonPanel = new ListViewRadioButtonPanel[4];
		/// <summary>
		/// Keyboard hook whose key messages reach WndProc; it is installed and removed as focus and
		/// tabs change.
		/// </summary>
		private KeyboardHook keyboardHook = new KeyboardHook();

		/// <summary>
		/// The key combination captured by the hook: edits for the selected row on the layout tab,
		/// or keys to match on the test tab.
		/// </summary>
		private TemplateShortCut editShortCut = new TemplateShortCut();
		/// <summary>
		/// Row under edit, or -1 when no row is in edit.
		/// </summary>
		private int editListViewRow = -1;

		/// <summary>
		/// Last applied texts of the three combos, kept so that selection events that change
		/// nothing can be ignored; the target title is stored without the edited mark.
		/// </summary>
		private string selectedDeviceComboBox = string.Empty;
		private string selectedTargetComboBox = string.Empty;
		private string selectedOpModeComboBox = string.Empty;
	}
}
