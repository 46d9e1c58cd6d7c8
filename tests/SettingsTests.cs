/*
 * Round-trips the Settings singleton through Settings.xml beside the executable, which is deleted
 * before and after each test. Because the singleton keeps its values between tests, each test sets
 * every value it later checks.
 */
using System.IO;
using System.Windows.Forms;
using NUnit.Framework;

namespace FTSWTool.Tests
{
    [TestFixture]
    public class SettingsTests
    {
        private string settingsPath = Path.Combine(Application.StartupPath, "Settings.xml");

        [SetUp]
        [TearDown]
        public void RemoveFile()
        {
            File.Delete(settingsPath);
        }

        [Test]
        public void SavedSettingsAreLoadedBack()
        {
            Settings settings = Settings.GetInstance();
            settings.language = "DEU";
            settings.writingModeMsg = 0;
            settings.lastSelectedDevice = "RS31H";
            settings.lastSelectedTemplate = "Office";
            Assert.IsTrue(settings.SaveSettings());

            // The in-memory values are changed after saving, so only a real load can bring the
            // saved ones back.
            settings.language = "ENU";
            settings.writingModeMsg = 1;
            settings.lastSelectedDevice = string.Empty;
            settings.lastSelectedTemplate = string.Empty;
            Assert.IsTrue(settings.LoadSettings());

            Assert.AreEqual("DEU", settings.language);
            Assert.AreEqual(0, settings.writingModeMsg);
            Assert.AreEqual("RS31H", settings.lastSelectedDevice);
            Assert.AreEqual("Office", settings.lastSelectedTemplate);
            Assert.AreEqual("1.0.0.0", settings.version);
        }

        [Test]
        public void EmptyValuesAreLoadedBackEmpty()
        {
            Settings settings = Settings.GetInstance();
            settings.language = string.Empty;
            settings.writingModeMsg = 0;
            settings.lastSelectedDevice = string.Empty;
            settings.lastSelectedTemplate = "Office";
            Assert.IsTrue(settings.SaveSettings());

            Assert.IsTrue(settings.LoadSettings());

            // An empty value saved comes back as an empty string, not null.
            Assert.AreEqual(string.Empty, settings.language);
            Assert.AreEqual(0, settings.writingModeMsg);
            Assert.AreEqual(string.Empty, settings.lastSelectedDevice);
            Assert.AreEqual("Office", settings.lastSelectedTemplate);
        }

        [Test]
        public void MissingFileKeepsCurrentValues()
        {
            Settings settings = Settings.GetInstance();
            settings.language = "FRA";
            // With no file present, loading returns false and leaves the current values as they
            // are.
            Assert.IsFalse(settings.LoadSettings());
            Assert.AreEqual("FRA", settings.language);
        }
    }
}
