using System;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace FTSWTool
{
    static class Utility
    {
        private static readonly string className = @"Utility";

        private static readonly string MUTEX_NAME = @"FTSWTool_SingleInstance";

        // Held for the life of the process, so a later instance finds the name taken.
        private static IntPtr hMutex = IntPtr.Zero;

        /// <summary>
        /// True while another instance holds the named mutex.
        /// </summary>
        public static bool AlreadyLaunchedFTSWTool()
        {
            string myMethod = String.Format(@"({0}:{1})", className, MethodBase.GetCurrentMethod().Name);
            DebugLog.TraceDbg(myMethod);

            IntPtr handle = Win32API.CreateMutex(IntPtr.Zero, true, MUTEX_NAME);
            int error = Marshal.GetLastWin32Error();
            if(handle == IntPtr.Zero)
            {
                DebugLog.TraceErr(String.Format(@"{0} CreateMutex failed, {1}", myMethod, error));
                return false;
            }

            if(error == (int)Win32.ERROR.ALREADY_EXISTS)
            {
                Win32API.CloseHandle(handle);
                return true;
            }

            hMutex = handle;
            return false;
        }

        public static Icon GetApplicationIcon()
        {
            return Properties.Resources.FTSW_Tool;
        }

        public static int MeasureStringWidth(string text, Font font)
        {
            return TextRenderer.MeasureText(text, font).Width;
        }
    }
}
