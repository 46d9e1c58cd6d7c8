/*
 * Runs the real FTSWTool.exe under mono and finds its window by its German title with xdotool. It
 * checks that a second launch exits on its own, closes the window through an X11 tree query, and
 * then reads the log and saved settings. The test needs an X display, xdotool and libX11.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using NUnit.Framework;

namespace FTSWTool.Tests
{
    [TestFixture]
    public class StartTests
    {
        /// <summary>
        /// These three Xlib calls are used only by CloseWindow.
        /// </summary>
        [DllImport("libX11.so.6")]
        private static extern IntPtr XOpenDisplay(IntPtr name);

        [DllImport("libX11.so.6")]
        private static extern int XQueryTree(IntPtr display, IntPtr window, out IntPtr root, out IntPtr parent, out IntPtr children, out uint count);

        [DllImport("libX11.so.6")]
        private static extern int XCloseDisplay(IntPtr display);

        /// <summary>
        /// The form's handle is the client window inside the named top-level window.
        /// </summary>
        private static void CloseWindow(string window)
        {
            // A zero name opens the default display.
            IntPtr display = XOpenDisplay(IntPtr.Zero);
            IntPtr root, parent, children;
            uint count;
            // The window id comes from xdotool as decimal text. children points to an array of
            // count handles, read with a stride of IntPtr.Size.
            XQueryTree(display, new IntPtr(long.Parse(window)), out root, out parent, out children, out count);
            for (int i = 0; i < count; i++)
            {
                // Message 0x0010 is posted to each child window; the test then expects the tool to
                // exit.
                Win32API.PostMessage(Marshal.ReadIntPtr(children, i * IntPtr.Size), 0x0010, IntPtr.Zero, IntPtr.Zero);
            }
            XCloseDisplay(display);
        }

        private static Process StartTool()
        {
            ProcessStartInfo startInfo = new ProcessStartInfo("mono", "FTSWTool.exe");
            // The tool is started in the test binary's directory, so it uses the same Settings.xml
            // this test saves.
            startInfo.WorkingDirectory = Application.StartupPath;
            startInfo.UseShellExecute = false;
            return Process.Start(startInfo);
        }

        private static string[] FindWindows(string title)
        {
            // xdotool's pattern is matched byte-wise, so other than ASCII letters match anything.
            string pattern = System.Text.RegularExpressions.Regex.Replace(title, "[^\\x00-\\x7F]", ".*");
            // The ^ and $ anchors require the whole title to match, and xdotool prints one window
            // id per line.
            ProcessStartInfo startInfo = new ProcessStartInfo("xdotool", "search --name \"^" + pattern + "$\"");
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardOutput = true;
            Process process = Process.Start(startInfo);
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return output.Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
        }

        [Test]
        public void StartUsesSavedLanguageRefusesASecondInstanceAndSavesAtExit()
        {
            string dir = Application.StartupPath;
            string markerPath = Path.Combine(dir, "TraceErr.txt");
            string logPath = Path.Combine(dir, "FTSWTool.log");
            Harness.UnplugAll();
            Settings settings = Settings.GetInstance();
            settings.language = "DEU";
            settings.writingModeMsg = 0;
            settings.lastSelectedDevice = string.Empty;
            settings.lastSelectedTemplate = string.Empty;
            Assert.IsTrue(settings.SaveSettings());
            // The empty TraceErr.txt exists only while the tool runs, and is deleted in the
            // finally block. The log is deleted so that the log checks see only this run.
            File.WriteAllText(markerPath, string.Empty);
            File.Delete(logPath);
            // The German title is looked up and the language switched back, so this process's own
            // Localize is left as before.
            Localize.SetLanguageId("DEU");
            string title = Localize.GetString("IDS_AppName_Title");
            Localize.SetLanguageId("ENU");

            Process first = StartTool();
            try
            {
                string[] windows = null;
                // The lambda stores the ids it found so that the windows can be closed later; up
                // to 60 s is allowed for startup.
                Assert.IsTrue(Harness.WaitFor(() => (windows = FindWindows(title)).Length > 0, 60000));

                Process second = StartTool();
                // The second instance must exit by itself while the first is still running.
                Assert.IsTrue(second.WaitForExit(60000));

                foreach (string window in windows)
                {
                    CloseWindow(window);
                }
                Assert.IsTrue(first.WaitForExit(60000));
            }
            finally
            {
                // The first instance is killed if still running, so that a failed assertion does
                // not leave it behind.
                if (!first.HasExited)
                {
                    first.Kill();
                }
                File.Delete(markerPath);
            }

            string log = File.ReadAllText(logPath);
            StringAssert.Contains("Already launched FTSWTool", log);
            StringAssert.Contains("Terminate FTSWTool", log);
            Assert.IsTrue(settings.LoadSettings());
            Assert.AreEqual("DEU", settings.language);
            // With no pedal plugged, the tool is expected to save RS27H and the default template
            // at exit, while keeping the saved language.
            Assert.AreEqual("RS27H", settings.lastSelectedDevice);
            Assert.AreEqual(Template.DEFAULT_TITLE, settings.lastSelectedTemplate);
        }
    }
}
