/*
 * Drives the main window end to end against simulated pedals. Each test plugs a pedal through
 * Harness, opens MainForm, and reaches its private controls and handlers by name through
 * Harness.Get and Harness.Call. Keys are injected by posting hook messages to the window handle,
 * and what reached the pedal is checked by reading the file at Harness.PedalPath. SetUp unplugs
 * everything and resets the shared Settings singleton, so each form starts on RS28H with no last
 * template. TearDown closes any form still open and unplugs again.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using NUnit.Framework;

namespace FTSWTool.Tests
{
    [TestFixture]
    public class MainFormTests
    {
        /// <summary>
        /// The form under test. It stays null when a test never opened a form or closed it itself,
        /// and TearDown relies on that.
        /// </summary>
        private MainForm form;

        [SetUp]
        public void Reset()
        {
            Harness.UnplugAll();
            // Settings is a process-wide singleton the form reads at startup, so values left by
            // another test or fixture would change what the form shows first.
            Settings settings = Settings.GetInstance();
            settings.writingModeMsg = 0;
            settings.lastSelectedDevice = "RS28H";
            settings.lastSelectedTemplate = string.Empty;
        }

        [TearDown]
        public void CloseForm()
        {
            if (form != null)
            {
                // Closing without the save and transfer prompts.
                Harness.Set(form, "acceptedCloseForm", true);
                form.Close();
                form.Dispose();
                form = null;
            }
            Harness.UnplugAll();
        }

        private void OpenForm()
        {
            form = new MainForm();
            // DoEvents after Show lets the load-time handlers run before any assertion reads the
            // controls.
            form.Show();
            Application.DoEvents();
        }

        private ComboBox TargetComboBox
        {
            get { return Harness.Get<ComboBox>(form, "targetComboBox"); }
        }

        private TextBox SerialTextBox
        {
            get { return Harness.Get<TextBox>(form, "serialNumTextBox"); }
        }

        private ListView ShortCutListView
        {
            get { return Harness.Get<ListView>(form, "shortCutKeyListView"); }
        }

        /// <summary>
        /// wParam carries the scan code and lParam the Keys value. The message is posted, not sent,
        /// so the form handles it only when its message loop runs, which is why callers wait with
        /// Harness.WaitFor.
        /// </summary>
        private void PostKey(uint message, Keys key, uint scanCode)
        {
            Win32API.PostMessage(form.Handle, message, new IntPtr(scanCode), new IntPtr((int)key));
        }

        [Test]
        public void PluggedPedalIsShownAndFollowedThroughUnplugAndPlug()
        {
            // The second argument is the simulated pedal's content as key=value lines; here only a
            // serial number is given.
            Harness.Plug(Harness.RS28H, "serial=SN-28\n");
            OpenForm();

            Assert.AreEqual("RS28H/28N", Harness.Get<ComboBox>(form, "deviceComboBox").Text);
            Assert.AreEqual(Localize.GetString("IDS_Curret_Device"), TargetComboBox.Items[0]);
            Assert.AreEqual("SN-28", SerialTextBox.Text);
            // The pedal is given no button lines, yet the test expects three rows with [F2] on row
            // 0 and [F1] on row 2.
            Assert.AreEqual(3, ShortCutListView.Items.Count);
            Assert.AreEqual(Localize.GetString("IDS_Pedal_LEFT"), ShortCutListView.Items[0].SubItems[1].Text);
            Assert.AreEqual("[F2]", ShortCutListView.Items[0].SubItems[2].Text);
            Assert.AreEqual("[F1]", ShortCutListView.Items[2].SubItems[2].Text);

            // Deleting the pedal file counts as unplugging it. The form must notice this on its
            // own, hence the wait, and then fall back to the default template, whose left entry is
            // [A].
            File.Delete(Harness.PedalPath(Harness.RS28H));
            Assert.IsTrue(Harness.WaitFor(() => SerialTextBox.Text.Length == 0));
            Assert.AreEqual(Template.DEFAULT_TITLE, TargetComboBox.Text);
            Assert.AreEqual("[A]", ShortCutListView.Items[0].SubItems[2].Text);

            // Plugging the pedal in again switches the target back to the current device.
            Harness.Plug(Harness.RS28H, "serial=SN-28\n");
            Assert.IsTrue(Harness.WaitFor(() => SerialTextBox.Text == "SN-28"));
            Assert.AreEqual(Localize.GetString("IDS_Curret_Device"), TargetComboBox.Text);
        }

        [Test]
        public void TypedShortcutMarksTheEntryAndIsTransferred()
        {
            Harness.Plug(Harness.RS28H, "");
            OpenForm();

            ShortCutListView.Focus();
            ShortCutListView.Items[0].Selected = true;
            // The entry is cleared first so that the typed keys replace its shortcut instead of
            // adding to it.
            Harness.Call(form, "listViewClearButton_Click", null, EventArgs.Empty);
            // This is a full press-and-release sequence with Ctrl held around B.
            PostKey(KeyboardHook.WM_HOOK_KEYDOWN, Keys.LControlKey, 0x1D);
            PostKey(KeyboardHook.WM_HOOK_KEYDOWN, Keys.B, 0x30);
            PostKey(KeyboardHook.WM_HOOK_KEYUP, Keys.B, 0x30);
            PostKey(KeyboardHook.WM_HOOK_KEYUP, Keys.LControlKey, 0x1D);
            string expected = "[" + Localize.GetString("IDS_SpecialKey_Ctrl") + "]+[B]";
            // The wait's result is ignored on purpose, because the next line asserts and so
            // reports the actual text on a timeout.
            Harness.WaitFor(() => ShortCutListView.Items[0].SubItems[2].Text == expected);
            Assert.AreEqual(expected, ShortCutListView.Items[0].SubItems[2].Text);
            Assert.AreEqual(Localize.GetString("IDS_Curret_Device") + " *", TargetComboBox.Text);

            // Leaving the row commits it; the transfer writes it to the pedal's right button.
            ShortCutListView.Items[0].Selected = false;
            Harness.Call(form, "transferButton_Click", null, EventArgs.Empty);
            // The shown left row goes to button1, and the test expects the bytes 07 01 01 05 00
            // for Ctrl+B.
            StringAssert.Contains("button1=07 01 01 05 00", File.ReadAllText(Harness.PedalPath(Harness.RS28H)));
            Assert.AreEqual(Localize.GetString("IDS_Curret_Device"), TargetComboBox.Text);
        }

        [Test]
        public void EditedRowKeepsItsEditWhenAnotherRowIsClicked()
        {
            Harness.Plug(Harness.RS28H, "");
            OpenForm();

            ShortCutListView.Focus();
            ShortCutListView.Items[0].Selected = true;
            Harness.Call(form, "listViewClearButton_Click", null, EventArgs.Empty);
            PostKey(KeyboardHook.WM_HOOK_KEYDOWN, Keys.F5, 0x3F);
            PostKey(KeyboardHook.WM_HOOK_KEYUP, Keys.F5, 0x3F);
            Assert.IsTrue(Harness.WaitFor(() => ShortCutListView.Items[0].SubItems[2].Text == "[F5]"));

            // A click on another row under Mono: Enter while the row is in edit, then the
            // selection moves.
            Harness.Call(form, "shortCutKeyListView_Enter", null, EventArgs.Empty);
            ShortCutListView.Items[0].Selected = false;
            ShortCutListView.Items[1].Selected = true;
            // Row 0 still shows [F5] after the selection has moved, so the edit was not dropped by
            // the Enter.
            Assert.AreEqual("[F5]", ShortCutListView.Items[0].SubItems[2].Text);

            ShortCutListView.Items[1].Selected = false;
            Harness.Call(form, "transferButton_Click", null, EventArgs.Empty);
            // The test expects F5 to be written with key code 3e.
            StringAssert.Contains("button1=07 01 00 3e 00", File.ReadAllText(Harness.PedalPath(Harness.RS28H)));
        }

        [Test]
        public void TransferToAnUnpluggedPedalShowsNoCompletion()
        {
            Harness.Plug(Harness.RS28H, "");
            OpenForm();
            FloatingMsgForm.CloseFloatingMessage();

            // Unplugged before the window hears of it: the write fails.
            File.Delete(Harness.PedalPath(Harness.RS28H));
            Harness.Call(form, "transferButton_Click", null, EventArgs.Empty);
            // This reads the private static field by reflection; null means that no completion
            // message form is showing.
            Assert.IsNull(typeof(FloatingMsgForm).GetField("floatingMsgForm", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null));
        }

        [Test]
        public void SavedTemplateSelectedAfterTheCurrentDeviceShowsItsLayout()
        {
            Harness.Plug(Harness.RS28H, "");
            OpenForm();
            // This is the form's own list, so the template added here is the one the combo box can
            // offer.
            TemplateList templateList = Harness.Get<TemplateList>(form, "templateList");
            Template template = new Template();
            template.CopyTemplate(templateList.GetDefaultTemplate());
            template.currentDevice = "RS28H";
            template.GetTemplateDevice("RS28H").buttonList[0].shortCut.keyCodeList[0] = 0x1D;
            Assert.IsTrue(templateList.AddTemplate(template, "Office"));

            // As Save As does once the new template is stored.
            Harness.Call(form, "ResetTargetComboBox", "Office");
            Application.DoEvents();
            Assert.AreEqual("Office", TargetComboBox.Text);
            Assert.AreEqual(3, ShortCutListView.Items.Count);
            Assert.AreEqual("[Z]", ShortCutListView.Items[0].SubItems[2].Text);
            // The template is removed so that its file does not carry over into other tests.
            Assert.IsTrue(templateList.RemoveTemplate("Office"));
        }

        [Test]
        public void TestTabLogsTheMatchingPedalShortcut()
        {
            Harness.Plug(Harness.RS28H, "");
            OpenForm();
            // Tab index 1 is the test tab, where pressed keys are logged.
            Harness.Get<TabControl>(form, "mainTabControl").SelectedIndex = 1;
            TextBox logTextBox = Harness.Get<TextBox>(form, "logTextBox");

            PostKey(KeyboardHook.WM_HOOK_KEYDOWN, Keys.F3, 0x3D);
            PostKey(KeyboardHook.WM_HOOK_KEYUP, Keys.F3, 0x3D);
            PostKey(KeyboardHook.WM_HOOK_KEYDOWN, Keys.F9, 0x43);
            PostKey(KeyboardHook.WM_HOOK_KEYUP, Keys.F9, 0x43);
            Assert.IsTrue(Harness.WaitFor(() => logTextBox.Text.Contains("[F3]")));
            // The condition is never true, so this is a 300 ms pause that gives a late [F9] line
            // time to appear before the negative check.
            Harness.WaitFor(() => false, 300);
            Assert.IsFalse(logTextBox.Text.Contains("[F9]"));

            Harness.Call(form, "clearButton_Click", null, EventArgs.Empty);
            Assert.AreEqual(string.Empty, logTextBox.Text);
        }

        [Test]
        public void WritingModeTransfersTheTemplateToAPluggedPedal()
        {
            // xdotool holds Escape down for 3 seconds. The 500 ms pause lets the key go down
            // before the form opens, and waiting for xdotool to exit ensures the key is released
            // before the assertions run.
            Process escape = Process.Start(new ProcessStartInfo("xdotool", "keydown Escape sleep 3 keyup Escape") { UseShellExecute = false });
            Harness.WaitFor(() => false, 500);
            OpenForm();
            escape.WaitForExit();

            Assert.AreEqual(AppMode.Writing, Harness.Get<AppMode>(form, "appMode"));
            Assert.IsFalse(Harness.Get<ComboBox>(form, "opModeComboBox").Enabled);
            Assert.AreEqual(Template.DEFAULT_TITLE, TargetComboBox.Text);

            // The pedal is plugged in only after startup. In writing mode the form is expected to
            // write to it unprompted, so the test waits for the button0 line to appear.
            Harness.Plug(Harness.RS28H, "");
            Assert.IsTrue(Harness.WaitFor(() => File.ReadAllText(Harness.PedalPath(Harness.RS28H)).Contains("button0=07 01 00 06 00")));
            // The default template's left pedal is [A]; on RS28H the pedal's right button.
            StringAssert.Contains("button1=07 01 00 04 00", File.ReadAllText(Harness.PedalPath(Harness.RS28H)));
        }

        [Test]
        public void TwoPedalsAreWarnedAbout()
        {
            Harness.Plug(Harness.RS28H, "");
            Harness.Plug(Harness.RS31H, "");
            List<string> messages = new List<string>();
            // AnswerMessages answers each message box with OK and records its text until it is
            // disposed, so the box raised during startup does not block the test.
            using (Harness.AnswerMessages(DialogResult.OK, messages))
            {
                OpenForm();
            }
            // Exactly one message is expected, and no serial number is shown when two pedals are
            // present.
            CollectionAssert.AreEqual(new string[] { Localize.GetString("IDS_ErrMsg_DuplicateConnection") }, messages);
            Assert.AreEqual(string.Empty, SerialTextBox.Text);
        }

        [Test]
        public void CloseOffersToTransferUnsentChanges()
        {
            Harness.Plug(Harness.RS28H, "");
            OpenForm();
            // Choosing operation mode index 0 creates an unsent change, which the test expects to
            // be written as usbmode=0x08.
            Harness.Get<ComboBox>(form, "opModeComboBox").SelectedIndex = 0;

            List<string> messages = new List<string>();
            using (Harness.AnswerMessages(DialogResult.Yes, messages))
            {
                Harness.Call(form, "closeButton_Click", null, EventArgs.Empty);
            }
            CollectionAssert.AreEqual(new string[] { Localize.GetString("IDS_Message_TransferToFootSwitch") }, messages);
            StringAssert.Contains("usbmode=0x08", File.ReadAllText(Harness.PedalPath(Harness.RS28H)));
            // The close button has already closed the form, so the field is cleared to keep
            // TearDown from closing it a second time.
            form = null;
        }
    }
}
