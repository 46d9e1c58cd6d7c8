using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace FTSWTool.Tests
{
    /// <summary>
    /// Stand-in pedals in $FTSW_PEDAL_DIR, message pumping, and access to a form's private parts.
    /// </summary>
    static class Harness
    {
        public const string RS28H = "07b4_0293";
        public const string RS27N = "33a2_0292";
        public const string RS31H = "07b4_0294";

        public static string PedalPath(string name)
        {
            return Path.Combine(Environment.GetEnvironmentVariable("FTSW_PEDAL_DIR"), name);
        }

        public static void Plug(string name, string settings)
        {
            File.WriteAllText(PedalPath(name), settings);
        }

        public static void UnplugAll()
        {
            foreach (string file in Directory.GetFiles(Environment.GetEnvironmentVariable("FTSW_PEDAL_DIR")))
            {
                File.Delete(file);
            }
        }

        public static bool WaitFor(Func<bool> condition, int timeoutMs = 5000)
        {
            Stopwatch stopwatch = Stopwatch.StartNew();
            while (!condition())
            {
                if (stopwatch.ElapsedMilliseconds > timeoutMs)
                {
                    return false;
                }
                Application.DoEvents();
                Thread.Sleep(10);
            }
            return true;
        }

        public static T Get<T>(object target, string name)
        {
            return (T)target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
        }

        public static void Set(object target, string name, object value)
        {
            target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);
        }

        public static void Call(object target, string name, params object[] args)
        {
            target.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, args);
        }

        /// <summary>
        /// Answers every MessageForm that opens with the given result and keeps its text.
        /// </summary>
        public static System.Windows.Forms.Timer AnswerMessages(DialogResult result, List<string> messages)
        {
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 100;
            timer.Tick += (sender, e) =>
            {
                foreach (Form form in AllForms())
                {
                    MessageForm messageForm = form as MessageForm;
                    if (messageForm != null && messageForm.Visible)
                    {
                        messages.Add(messageForm.message);
                        messageForm.DialogResult = result;
                    }
                }
            };
            timer.Start();
            return timer;
        }

        private static List<Form> AllForms()
        {
            List<Form> forms = new List<Form>();
            foreach (Form form in Application.OpenForms)
            {
                forms.Add(form);
            }
            return forms;
        }

        public static void Xdotool(string arguments)
        {
            Process process = Process.Start(new ProcessStartInfo("xdotool", arguments) { UseShellExecute = false });
            process.WaitForExit();
        }
    }

    /// <summary>
    /// A window that keeps the private messages posted to it.
    /// </summary>
    class MessageWindow : Form
    {
        public List<Message> messages = new List<Message>();

        protected override void WndProc(ref Message m)
        {
            if (m.Msg >= 0x0400 && m.Msg <= 0x0403)
            {
                messages.Add(m);
            }
            base.WndProc(ref m);
        }
    }
}
