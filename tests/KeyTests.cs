using System;
using System.Windows.Forms;
using NUnit.Framework;

namespace FTSWTool.Tests
{
    [TestFixture]
    public class KeyTests
    {
        [Test]
        public void HookPostsKeyDownAndUpWithScanCodeAndVirtualKey()
        {
            using (MessageWindow window = new MessageWindow())
            {
                window.Show();
                KeyboardHook keyboardHook = new KeyboardHook();
                keyboardHook.RegisterKeyboardHook(window.Handle, true);
                Harness.Xdotool("key a");
                Assert.IsTrue(Harness.WaitFor(() => window.messages.Exists(m => m.Msg == KeyboardHook.WM_HOOK_KEYUP)));
                keyboardHook.UnregisterKeyboardHook();

                Message down = window.messages.Find(m => m.Msg == KeyboardHook.WM_HOOK_KEYDOWN);
                Assert.AreEqual(0x1E, (int)down.WParam);
                Assert.AreEqual((int)Keys.A, (int)down.LParam);

                window.messages.Clear();
                Harness.Xdotool("key b");
                Harness.WaitFor(() => false, 300);
                Assert.AreEqual(0, window.messages.Count);
            }
        }

        [Test]
        public void KeyListNamesLettersAndFunctionKeys()
        {
            ShortCutKeyList keyList = ShortCutKeyList.GetInstance();
            Assert.AreEqual(Keys.A, keyList.GetKeyInfo((uint)0x1E).winKey);
            Assert.AreEqual(Keys.F5, keyList.GetKeyInfo((byte)0x3E).winKey);
            Assert.AreEqual("A", keyList.GetKeyName(Keys.A));
            Assert.AreEqual("7", keyList.GetKeyName(Keys.D7));
            Assert.AreEqual(Localize.GetString("IDS_SpecialKey_F5"), keyList.GetKeyName(Keys.F5));
        }
    }
}
