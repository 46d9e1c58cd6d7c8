/*
 * Checks the localized text tables, the built-in default template and the help files written on
 * first launch. Localize holds one process-wide language, so TearDown sets it back to ENU after
 * each test.
 */
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using NUnit.Framework;

namespace FTSWTool.Tests
{
    [TestFixture]
    public class ResourcesTests
    {
        /// <summary>
        /// These are the eight language ids under test; each is expected to have its own text and
        /// its own help directory.
        /// </summary>
        private static readonly string[] languages = { "JPN", "ENU", "FRA", "DEU", "ESP", "RUS", "SVE", "CSY" };

        [TearDown]
        public void BackToEnglish()
        {
            Localize.SetLanguageId("ENU");
        }

        [Test]
        public void EachLanguageLoadsItsOwnText()
        {
            HashSet<string> texts = new HashSet<string>();
            foreach (string language in languages)
            {
                Localize.SetLanguageId(language);
                Assert.AreEqual(language, Localize.GetInstance().languageId);
                // The set keeps only distinct texts, so if two languages returned the same menu
                // text the count would fall below eight.
                texts.Add(Localize.GetString("IDS_Menu_File"));
            }
            Assert.AreEqual(languages.Length, texts.Count);
            // An unknown id yields "(NG)", which the next test treats as the marker for missing
            // text.
            Assert.AreEqual("(NG)", Localize.GetString("IDS_No_Such_Id"));
        }

        [Test]
        public void EveryIdInTheSourceHasTextInEveryLanguage()
        {
            // The source directory is taken as two levels above the test binary's directory.
            string srcDir = Path.Combine(Application.StartupPath, "../../src");
            List<string> ids = new List<string>();
            foreach (string file in Directory.GetFiles(srcDir, "*.cs"))
            {
                // The pattern matches only GetString calls with a literal "IDS_..." argument,
                // optionally a verbatim @ string, and captures the id.
                foreach (Match match in Regex.Matches(File.ReadAllText(file), "GetString\\(@?\"(IDS_[^\"]*)\"\\)"))
                {
                    ids.Add(match.Groups[1].Value);
                }
            }
            // Requiring more than 130 ids guards against a wrong path finding no files and letting
            // the loop below pass with nothing to check.
            Assert.Greater(ids.Count, 130);

            foreach (string language in languages)
            {
                Localize.SetLanguageId(language);
                foreach (string id in ids)
                {
                    // The failure message names both the language and the id.
                    Assert.AreNotEqual("(NG)", Localize.GetString(id), language + " " + id);
                }
            }
        }

        [Test]
        public void DefaultTemplateHoldsTheThreeDevices()
        {
            TemplateList templateList = new TemplateList();
            Assert.IsTrue(templateList.Initialize());

            Template template = templateList.GetDefaultTemplate();
            Assert.IsTrue(template.isDefault);
            Assert.AreEqual(Template.DEFAULT_TITLE, templateList.GetTemplateTitleList("RS28H")[0]);
            Assert.AreEqual(3, template.GetTemplateDevice("RS27H").buttonList.Count);
            Assert.AreEqual(3, template.GetTemplateDevice("RS28H").buttonList.Count);
            Assert.AreEqual(4, template.GetTemplateDevice("RS31H").buttonList.Count);
            Assert.AreEqual(0x18, template.GetTemplateDevice("RS31H").defaultUsbMode);
            // Removing the default template must fail.
            Assert.IsFalse(templateList.RemoveTemplate(Template.DEFAULT_TITLE));
        }

        [Test]
        public void FirstLaunchWritesHelpFiles()
        {
            string helpRoot = Path.Combine(Application.StartupPath, "i18n");
            // The help directory is deleted first so that the checks see only files written by
            // this call.
            if (Directory.Exists(helpRoot))
            {
                Directory.Delete(helpRoot, true);
            }

            Assert.IsTrue(Localize.GetInstance().InitializeHelpFilesForFirstAppLaunch());
            foreach (string language in languages)
            {
                string dir = Path.Combine(helpRoot, language);
                Assert.IsTrue(File.Exists(Path.Combine(dir, "Foot Switch Configuration Tool Help.pdf")), language);
                Assert.IsTrue(File.Exists(Path.Combine(dir, "Foot Switch Configuration Tool Help_admin.pdf")), language);
                Assert.IsTrue(File.Exists(Path.Combine(dir, "Trademarks.txt")), language);
            }
            Localize.SetLanguageId("DEU");
            // The trademarks path follows the language selected at the time of the call.
            Assert.AreEqual(Path.Combine(Path.Combine(helpRoot, "DEU"), "Trademarks.txt"), Localize.GetInstance().GetTrademarksFilePath());
        }
    }
}
