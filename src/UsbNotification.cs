using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace FTSWTool
{
    /// <summary>
    /// Registers a window for HID device-interface arrivals, delivered as WM_DEVICECHANGE.
    /// </summary>
    static class UsbNotification
    {
        private static readonly string className = "UsbNotification";

        public static IntPtr RegisterUsbDeviceNotification(IntPtr hWindow)
        {
            string SubName = string.Format("({0}:{1})", className, MethodBase.GetCurrentMethod().Name);
            DebugLog.TraceDbg(SubName);

            Win32.DEV_BROADCAST_DEVICEINTERFACE filter = new Win32.DEV_BROADCAST_DEVICEINTERFACE();
            filter.dbcc_size = Marshal.SizeOf(filter);
            filter.dbcc_devicetype = Win32.DBT_DEVTYP_DEVICEINTERFACE;
            Win32API.HidD_GetHidGuid(out filter.dbcc_classguid);

            IntPtr pFilter = Marshal.AllocHGlobal(filter.dbcc_size);
            try {
                Marshal.StructureToPtr(filter, pFilter, false);
                IntPtr hNotification = Win32API.RegisterDeviceNotification(hWindow, pFilter, Win32.DEVICE_NOTIFY_WINDOW_HANDLE);
                if (hNotification == IntPtr.Zero) {
                    DebugLog.TraceErr(string.Format("{0} RegisterDeviceNotification failed, {1}", SubName, Marshal.GetLastWin32Error()));
                }
                return hNotification;
            }
            finally {
                Marshal.FreeHGlobal(pFilter);
            }
        }

        public static void UnregisterUsbDeviceNotification(IntPtr hNotification)
        {
            DebugLog.TraceDbg(string.Format("({0}:{1})", className, MethodBase.GetCurrentMethod().Name));

            Win32API.UnregisterDeviceNotification(hNotification);
        }
    }
}
