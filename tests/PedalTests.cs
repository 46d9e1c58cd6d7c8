/*
 * Exercises FootSwitch and FootSwitchList directly, with no main window, against pedals simulated
 * by Harness. OpenAndRead opens a pedal of a given type and reads its settings into
 * footSwitch.template. Tests then check that template, or change it and write it back and reopen.
 * Every test starts and ends with no pedal plugged.
 */
using System;
using System.IO;
using System.Windows.Forms;
using NUnit.Framework;

namespace FTSWTool.Tests
{
    [TestFixture]
    public class PedalTests
    {
        /// <summary>
        /// Because both attributes sit on one method, unplugging runs before and after each test.
        /// </summary>
        [SetUp]
        [TearDown]
        public void Unplug()
        {
            Harness.UnplugAll();
        }

        /// <summary>
        /// IntPtr.Zero gives no window to notify; UnpluggedPedalIsReportedToTheWindow passes a real
        /// handle instead. ResetDeviceSettings is what fills footSwitch.template from the pedal.
        /// </summary>
        private static FootSwitch OpenAndRead(FootSwitchType type)
        {
            FootSwitch footSwitch = new FootSwitch(type);
            Assert.IsTrue(footSwitch.InitializeFootSwitch(IntPtr.Zero));
            Assert.IsTrue(footSwitch.ResetDeviceSettings());
            return footSwitch;
        }

        [Test]
        public void ListFindsEachModelByItsIds()
        {
            FootSwitchList footSwitchList = new FootSwitchList();
            // Reset rescans the plugged pedals. With none plugged, the count is 0 and there is no
            // current pedal.
            footSwitchList.Reset();
            Assert.AreEqual(0, footSwitchList.GetCount());
            Assert.IsNull(footSwitchList.GetCurrentFootSwitch());

            Harness.Plug(Harness.RS31H, "");
            footSwitchList.Reset();
            Assert.AreEqual(1, footSwitchList.GetCount());
            Assert.AreEqual(FootSwitchType.RS31H, footSwitchList.GetCurrentFootSwitch().footSwitchType);

            // N models come first.
            Harness.Plug(Harness.RS27N, "");
            footSwitchList.Reset();
            Assert.AreEqual(2, footSwitchList.GetCount());
            Assert.AreEqual(FootSwitchType.RS27N, footSwitchList.GetCurrentFootSwitch().footSwitchType);
            // An RS27N is reported under the device name RS27H, so it uses RS27H's template
            // entries.
            Assert.AreEqual("RS27H", footSwitchList.GetCurrentFootSwitch().deviceName);
        }

        [Test]
        public void ReadGivesSerialShortcutsAndModeInShownNumbering()
        {
            // The test expects "07 02 03 05 06" to read as type 2, left Ctrl plus left Shift, and
            // key codes 05 06, and "0c ..." to read as the consumer page. The number of key codes
            // kept differs: one for button0, two for button1 and two for button2.
            Harness.Plug(Harness.RS28H, "serial=SN-7\nusbmode=0x08\n" +
                "button0=07 01 00 04 00 00 00 00 00\n" +
                "button1=07 02 03 05 06 00 00 00 00\n" +
                "button2=0c 00 00 e9 00 00 00 00 00\n");
            FootSwitch footSwitch = OpenAndRead(FootSwitchType.RS28H);
            // The pedal is closed before the checks, and the template already read stays available
            // afterwards.
            footSwitch.CloseFootSwitch();

            Assert.AreEqual("SN-7", footSwitch.serialId);
            TemplateDevice device = footSwitch.template.GetTemplateDevice("RS28H");
            Assert.AreEqual(0x08, device.defaultUsbMode);
            Assert.AreEqual(3, device.buttonList.Count);

            // RS28H: the pedal's left is shown as center, right as left, center as right.
            TemplateShortCut left = device.buttonList[FootSwitch.FS_ID_LEFT].shortCut;
            Assert.AreEqual(2, left.type);
            Assert.AreEqual(FootSwitch.MODIFIERKEYS_LEFTCTRL | FootSwitch.MODIFIERKEYS_LEFTSHIFT, left.modifierKeys);
            CollectionAssert.AreEqual(new byte[] { 0x05, 0x06 }, left.keyCodeList);
            TemplateShortCut right = device.buttonList[FootSwitch.FS_ID_RIGHT].shortCut;
            Assert.AreEqual(FootSwitch.FS_PAGE_CONSUMER, right.page);
            CollectionAssert.AreEqual(new byte[] { 0xE9, 0x00 }, right.keyCodeList);
            CollectionAssert.AreEqual(new byte[] { 0x04 }, device.buttonList[FootSwitch.FS_ID_CENTER].shortCut.keyCodeList);
        }

        [Test]
        public void WrittenSettingsReadBackAndRestoreGivesFactorySettings()
        {
            Harness.Plug(Harness.RS31H, "");
            FootSwitch footSwitch = OpenAndRead(FootSwitchType.RS31H);
            // An RS31H template holds its single device at index 0, with four buttons.
            TemplateDevice device = footSwitch.template.deviceList[0];
            Assert.AreEqual(4, device.buttonList.Count);
            device.buttonList[3].shortCut.modifierKeys = FootSwitch.MODIFIERKEYS_RIGHTALT;
            device.buttonList[3].shortCut.keyCodeList[0] = 0x1D;
            device.defaultUsbMode = 0x08;
            // Shortcuts and the USB mode are written by separate calls. A copy is taken before
            // closing so that it can be compared with a fresh read.
            Assert.IsTrue(footSwitch.WriteShortCutKey());
            Assert.IsTrue(footSwitch.WriteDefaultUsbMode());
            Template written = new Template();
            written.CopyTemplate(footSwitch.template);
            footSwitch.CloseFootSwitch();

            footSwitch = OpenAndRead(FootSwitchType.RS31H);
            Assert.IsTrue(footSwitch.template.EqualTemplate(written));

            // Restore is followed by a fresh read. The test expects the factory values to be USB
            // mode 0x18 and key 0x3D with no modifiers on button 3.
            Assert.IsTrue(footSwitch.RestoreDefaultSettings());
            Assert.IsTrue(footSwitch.ResetDeviceSettings());
            footSwitch.CloseFootSwitch();
            device = footSwitch.template.deviceList[0];
            Assert.AreEqual(0x18, device.defaultUsbMode);
            Assert.AreEqual(0, device.buttonList[3].shortCut.modifierKeys);
            CollectionAssert.AreEqual(new byte[] { 0x3D }, device.buttonList[3].shortCut.keyCodeList);
        }

        [Test]
        public void UnpluggedPedalIsReportedToTheWindow()
        {
            Harness.Plug(Harness.RS28H, "");
            // MessageWindow records the messages it receives, and its handle is given to the pedal
            // so that a removal is posted to it.
            using (MessageWindow window = new MessageWindow())
            {
                window.Show();
                FootSwitch footSwitch = new FootSwitch(FootSwitchType.RS28H);
                Assert.IsTrue(footSwitch.InitializeFootSwitch(window.Handle));

                File.Delete(Harness.PedalPath(Harness.RS28H));
                // Removal is noticed asynchronously, hence the wait. After removal, reading the
                // serial number must fail.
                Assert.IsTrue(Harness.WaitFor(() => window.messages.Exists(m => m.Msg == FootSwitch.WM_FOOTSWITCH_REMOVED)));
                Assert.IsFalse(footSwitch.ReadRecorderSerialId());
                footSwitch.CloseFootSwitch();
            }
        }
    }
}
