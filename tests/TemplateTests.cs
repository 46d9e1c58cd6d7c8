/*
 * Covers saving and loading, copying and comparing Template objects, with files kept in a scratch
 * directory created and removed around each test. MakeTemplate is shared with TemplateListTests.
 */
using System.IO;
using System.Windows.Forms;
using NUnit.Framework;

namespace FTSWTool.Tests
{
    [TestFixture]
    public class TemplateTests
    {
        private string dirPath = Path.Combine(Application.StartupPath, "TemplateTests");

        /// <summary>
        /// Builds RS27H at index 0 and RS31H at index 1, each with mode 0x18 and three left-Ctrl
        /// type-1 buttons with ids 0 to 2 and one key firstKey+id; for example 0x04 gives 04, 05,
        /// 06. The byte cast wraps above 0xFF.
        /// </summary>
        internal static Template MakeTemplate(string currentDevice, byte firstKey)
        {
            Template template = new Template();
            template.currentDevice = currentDevice;
            foreach (string name in new string[] { "RS27H", "RS31H" })
            {
                TemplateDevice device = new TemplateDevice();
                device.name = name;
                device.defaultUsbMode = 0x18;
                for (byte id = 0; id < 3; id++)
                {
                    TemplateButton button = new TemplateButton();
                    button.id = id;
                    button.shortCut.type = 1;
                    button.shortCut.modifierKeys = FootSwitch.MODIFIERKEYS_LEFTCTRL;
                    button.shortCut.keyCodeList.Add((byte)(firstKey + id));
                    device.buttonList.Add(button);
                }
                template.deviceList.Add(device);
            }
            return template;
        }

        [SetUp]
        public void MakeDir()
        {
            Directory.CreateDirectory(dirPath);
        }

        [TearDown]
        public void RemoveDir()
        {
            Directory.Delete(dirPath, true);
        }

        [Test]
        public void SavedTemplateLoadsBackEqual()
        {
            Template template = MakeTemplate("RS31H", 0x04);
            template.deviceList[1].defaultUsbMode = 0x08;
            template.deviceList[1].buttonList[2].shortCut.page = FootSwitch.FS_PAGE_CONSUMER;
            template.deviceList[1].buttonList[2].shortCut.keyCodeList.Add(0x01);
            template.filePath = Path.Combine(dirPath, "Office.xml");
            Assert.IsTrue(template.SaveTemplate());

            Template loaded = new Template();
            loaded.filePath = template.filePath;
            Assert.IsTrue(loaded.LoadTemplate());

            // The title is taken from the file name without its extension.
            Assert.AreEqual("Office", loaded.GetTitle());
            Assert.AreEqual("RS31H", loaded.currentDevice);
            Assert.IsTrue(loaded.EqualTemplate(template));
            TemplateDevice device = loaded.GetTemplateDevice("RS31H");
            Assert.AreEqual(0x08, device.defaultUsbMode);
            CollectionAssert.AreEqual(new byte[] { 0x06, 0x01 }, device.buttonList[2].shortCut.keyCodeList);
            // Only the devices that were saved come back, so RS28H is absent.
            Assert.IsNull(loaded.GetTemplateDevice("RS28H"));
        }

        [Test]
        public void LoadRejectsMissingAndForeignFiles()
        {
            Template template = new Template();
            template.filePath = Path.Combine(dirPath, "missing.xml");
            Assert.IsFalse(template.LoadTemplate());

            // This file is valid XML with no Template element, and the next one has a non-numeric
            // defaultUsbMode; both must be refused.
            File.WriteAllText(template.filePath, "<?xml version='1.0'?><FTSWTool><Settings version='1.0.0.0'/></FTSWTool>");
            Assert.IsFalse(template.LoadTemplate());

            File.WriteAllText(template.filePath, "<FTSWTool><Template><Device name='RS27H' defaultUsbMode='x'/></Template></FTSWTool>");
            Assert.IsFalse(template.LoadTemplate());
        }

        [Test]
        public void CopyIsDeepAndEqualityFollowsDevicesModesAndButtons()
        {
            Template source = MakeTemplate("RS27H", 0x04);
            Template copy = new Template();
            copy.CopyTemplate(source);
            Assert.IsTrue(copy.EqualTemplate(source));

            copy.GetTemplateDevice("RS27H").buttonList[0].shortCut.keyCodeList[0] = 0x3A;
            // The copy is deep, so editing it leaves the source's key unchanged.
            Assert.AreEqual(0x04, source.GetTemplateDevice("RS27H").buttonList[0].shortCut.keyCodeList[0]);
            Assert.IsFalse(copy.EqualTemplate(source));

            copy.CopyTemplate(source);
            copy.GetTemplateDevice("RS31H").defaultUsbMode = 0x08;
            Assert.IsFalse(copy.EqualTemplate(source));

            copy.CopyTemplate(source);
            copy.deviceList.RemoveAt(1);
            Assert.IsFalse(copy.EqualTemplate(source));
            // Equality is checked in both directions when the device counts differ.
            Assert.IsFalse(source.EqualTemplate(copy));

            // Only devices, modes and buttons count, not where the template came from.
            copy.CopyTemplate(source);
            copy.currentDevice = "RS31H";
            copy.filePath = "other.xml";
            Assert.IsTrue(copy.EqualTemplate(source));
        }
    }
}
