using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace FTSWTool
{
    /// <summary>
    /// Low-level keyboard hook that posts every key down as 0x0401 and every key up as 0x0402 to
    /// the registered window, WParam the scan code and LParam the virtual key.
    /// </summary>
    class KeyboardHook
    {
        private static readonly string className = "KeyboardHook";

        internal const uint WM_HOOK_KEYDOWN = 0x0401;
        internal const uint WM_HOOK_KEYUP = 0x0402;

        private IntPtr hHook = IntPtr.Zero;
        private IntPtr hWindow = IntPtr.Zero;
        private bool callNextHook = false;

        // Kept referenced so the delegate handed to SetWindowsHookEx is not collected.
        private Win32.LowLevelKeyboardProc hookProc = null;

        /// <summary>
        /// callNextHook true passes the keys on; false swallows them, so a shortcut being typed
        /// does not act on the window. Registering again only re-targets the hook.
        /// </summary>
        public void RegisterKeyboardHook(IntPtr hWindow, bool callNextHook)
        {
            string SubName = string.Format("({0}:{1})", className, MethodBase.GetCurrentMethod().Name);
            DebugLog.TraceDbg(string.Format("{0} {1}", SubName, callNextHook));

            this.hWindow = hWindow;
            this.callNextHook = callNextHook;

            if (hHook != IntPtr.Zero) {
                return;
            }

            hookProc = new Win32.LowLevelKeyboardProc(HookProc);
            hHook = Win32API.SetWindowsHookEx(Win32.WH_KEYBOARD_LL, hookProc, Win32API.GetModuleHandle(null), 0);
            if (hHook == IntPtr.Zero) {
                DebugLog.TraceErr(string.Format("{0} SetWindowsHookEx failed, {1}", SubName, Marshal.GetLastWin32Error()));
            }
        }

        public void UnregisterKeyboardHook()
        {
            DebugLog.TraceDbg(string.Format("({0}:{1})", className, MethodBase.GetCurrentMethod().Name));

            if (hHook == IntPtr.Zero) {
                return;
            }

            Win32API.UnhookWindowsHookEx(hHook);
            hHook = IntPtr.Zero;
        }

        private IntPtr HookProc(int nCode, IntPtr wParam, IntPtr lParam)
        {
            if (nCode == Win32.HC_ACTION) {
                Win32.KBDLLHOOKSTRUCT keyInfo = (Win32.KBDLLHOOKSTRUCT)Marshal.PtrToStructure(lParam, typeof(Win32.KBDLLHOOKSTRUCT));

                int message = wParam.ToInt32();
                uint postMessage = 0;
                if (message == Common.WM_KEYDOWN || message == Win32.WM_SYSKEYDOWN) {
                    postMessage = WM_HOOK_KEYDOWN;
                }
                else if (message == Common.WM_KEYUP || message == Win32.WM_SYSKEYUP) {
                    postMessage = WM_HOOK_KEYUP;
                }

                if (postMessage != 0) {
                    Win32API.PostMessage(hWindow, postMessage, new IntPtr(keyInfo.scanCode), new IntPtr(keyInfo.vkCode));
                    if (!callNextHook) {
                        return new IntPtr(1);
                    }
                }
            }
            return Win32API.CallNextHookEx(hHook, nCode, wParam, lParam);
        }
    }
}
