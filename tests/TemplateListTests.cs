/*
 * Tests TemplateList against an empty template directory that is recreated before each test and
 * deleted afterwards. The templates come from TemplateTests.MakeTemplate.
 */
using System.IO;
using NUnit.Framework;

namespace FTSWTool.Tests
{
    [TestFixture]
    public class TemplateListTests
    {
        private TemplateList templateList;

        [SetUp]
        public void MakeList()
        {
            templateList = new TemplateList();
            if (Directory.Exists(templateList.GetTemplateDirPath()))
            {
                Directory.Delete(templateList.GetTemplateDirPath(), true);
            }
            Directory.CreateDirectory(templateList.GetTemplateDirPath());
        }

        [TearDown]
        public void RemoveDir()
        {
            Directory.Delete(templateList.GetTemplateDirPath(), true);
        }

        [Test]
        public void TitlesThatCannotBeUsed()
        {
            // Empty text, the default title and the current-device label are all refused, as is
            // any title containing '/'.
            Assert.IsTrue(templateList.DisableSetTemplateTitle(string.Empty));
            Assert.IsTrue(templateList.DisableSetTemplateTitle(Template.DEFAULT_TITLE));
            Assert.IsTrue(templateList.DisableSetTemplateTitle(Localize.GetString("IDS_Curret_Device")));
            Assert.IsTrue(templateList.DisableSetTemplateTitle("a/b"));
            Assert.IsFalse(templateList.DisableSetTemplateTitle("Office"));
        }

        [Test]
        public void AddOverwriteAndRemove()
        {
            Template template = TemplateTests.MakeTemplate("RS27H", 0x04);
            Assert.IsTrue(templateList.AddTemplate(template, "Office"));
            Assert.IsTrue(templateList.AddTemplate(TemplateTests.MakeTemplate("RS31H", 0x10), "Studio"));

            // Each template is stored in a file named after its title, with .xml added.
            string filePath = Path.Combine(templateList.GetTemplateDirPath(), "Office.xml");
            Assert.IsTrue(File.Exists(filePath));
            Assert.IsTrue(templateList.ContainTemplateTitle("Office"));
            // Studio also has an RS27H device, but its current device is RS31H, so only Office is
            // listed for RS27H once the default title is removed.
            CollectionAssert.AreEqual(new string[] { "Office" }, templateList.GetTemplateTitleList("RS27H").FindAll(t => t != Template.DEFAULT_TITLE));

            // The working copy is edited and written over the stored one, file included.
            Template working = new Template();
            working.CopyTemplate(templateList.GetTemplate("Office"));
            working.GetTemplateDevice("RS27H").buttonList[1].shortCut.keyCodeList[0] = 0x3B;
            // Edits to the copy leave the stored template unchanged until it is overwritten.
            Assert.IsFalse(working.EqualTemplate(templateList.GetTemplate("Office")));
            Assert.IsTrue(templateList.OverWriteTemplate(working));
            Assert.IsTrue(working.EqualTemplate(templateList.GetTemplate("Office")));
            // The file is read back separately to show that the overwrite also reached disk.
            Template reloaded = new Template();
            reloaded.filePath = filePath;
            Assert.IsTrue(reloaded.LoadTemplate());
            Assert.IsTrue(reloaded.EqualTemplate(working));

            Assert.IsTrue(templateList.RemoveTemplate("Office"));
            Assert.IsFalse(File.Exists(filePath));
            Assert.IsNull(templateList.GetTemplate("Office"));
            // Once removed, the title cannot be removed again, and overwriting with the same
            // working copy fails.
            Assert.IsFalse(templateList.RemoveTemplate("Office"));
            Assert.IsFalse(templateList.OverWriteTemplate(working));
        }
    }
}
