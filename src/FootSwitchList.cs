/*
 * Keeps the foot switches found on the system and hands out the first one as the current device.
 * Reset closes anything held, then probes each model in a fixed order, opening and at once closing
 * each FootSwitch, so listed devices hold no handles. InitializeAllFootSwitch then opens each
 * again and starts its read thread, and CloseAllFootSwitch releases them. The probe order, N
 * models, then H models, then the two older types, decides which device GetCurrentFootSwitch
 * returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace FTSWTool
{
    class FootSwitchList
    {
        private List<FootSwitch> footSwitchList = new List<FootSwitch>();
        private static readonly string className = "FootSwitchList";

        public FootSwitchList() {
        }

        /// <summary>
        /// Each probe uses a new FootSwitch, so a device found here starts with an empty template
        /// and no serial ID; a successful open is kept only as membership in the list.
        /// </summary>
        public void Reset() {
            string SubName = string.Format("({0}:{1})", className, MethodBase.GetCurrentMethod().Name);
            DebugLog.TraceDbg(SubName);

            for (int i = 0; i < footSwitchList.Count; i++) {
                footSwitchList[i].CloseFootSwitch();
            }
            footSwitchList.Clear();

            FootSwitch footSwitch = new FootSwitch(FootSwitchType.RS27N);
            if (footSwitch.OpenFootSwitch()) {
                DebugLog.TraceDbg(string.Format("{0} Found RS27N", SubName));
                footSwitch.CloseFootSwitch();
                footSwitchList.Add(footSwitch);
            }

            footSwitch = new FootSwitch(FootSwitchType.RS28N);
            if (footSwitch.OpenFootSwitch()) {
                DebugLog.TraceDbg(string.Format("{0} Found RS28N", SubName));
                footSwitch.CloseFootSwitch();
                footSwitchList.Add(footSwitch);
            }

            footSwitch = new FootSwitch(FootSwitchType.RS31N);
            if (footSwitch.OpenFootSwitch()) {
                DebugLog.TraceDbg(string.Format("{0} Found RS31N", SubName));
                footSwitch.CloseFootSwitch();
                footSwitchList.Add(footSwitch);
            }

            footSwitch = new FootSwitch(FootSwitchType.RS27H);
            if (footSwitch.OpenFootSwitch()) {
                DebugLog.TraceDbg(string.Format("{0} Found RS27H", SubName));
                footSwitch.CloseFootSwitch();
                footSwitchList.Add(footSwitch);
            }

            footSwitch = new FootSwitch(FootSwitchType.RS28H);
            if (footSwitch.OpenFootSwitch()) {
                DebugLog.TraceDbg(string.Format("{0} Found RS28H", SubName));
                footSwitch.CloseFootSwitch();
                footSwitchList.Add(footSwitch);
            }

            footSwitch = new FootSwitch(FootSwitchType.RS31H);
            if (footSwitch.OpenFootSwitch()) {
                DebugLog.TraceDbg(string.Format("{0} Found RS31H", SubName));
                footSwitch.CloseFootSwitch();
                footSwitchList.Add(footSwitch);
            }

            footSwitch = new FootSwitch(FootSwitchType.RS27_28);
            if (footSwitch.OpenFootSwitch()) {
                DebugLog.TraceDbg(string.Format("{0} Found RS27_28", SubName));
                footSwitch.CloseFootSwitch();
                footSwitchList.Add(footSwitch);
            }

            footSwitch = new FootSwitch(FootSwitchType.RS31);
            if (footSwitch.OpenFootSwitch()) {
                DebugLog.TraceDbg(string.Format("{0} Found RS31", SubName));
                footSwitch.CloseFootSwitch();
                footSwitchList.Add(footSwitch);
            }
        }

        public int GetCount() {
            return footSwitchList.Count;
        }

        /// <summary>
        /// Returns null when nothing was found; otherwise the first entry in probe order, so an N
        /// model wins over an H model and both over the older types.
        /// </summary>
        public FootSwitch GetCurrentFootSwitch() {
            DebugLog.TraceDbg(string.Format("({0}:{1})", className, MethodBase.GetCurrentMethod().Name));

            if (footSwitchList.Count <= 0) {
                return null;
            }
            return footSwitchList[0];
        }

        /// <summary>
        /// Lists the same three names FootSwitch.IsSupportedDeviceName accepts.
        /// </summary>
        public List<string> GetSupportedDeviceList() {
            List<string> deviceList = new List<string>();
            deviceList.Add(FootSwitch.DEVICENAME_RS27H);
            deviceList.Add(FootSwitch.DEVICENAME_RS28H);
            deviceList.Add(FootSwitch.DEVICENAME_RS31H);
            return deviceList;
        }

        /// <summary>
        /// Return values are ignored, so a device that fails to open or start stays in the list
        /// without handles.
        /// </summary>
        public void InitializeAllFootSwitch(IntPtr hWindow) {
            for (int i = 0; i < footSwitchList.Count; i++) {
                footSwitchList[i].InitializeFootSwitch(hWindow);
            }
        }

        /// <summary>
        /// Entries are closed but kept, so InitializeAllFootSwitch can reopen them.
        /// </summary>
        public void CloseAllFootSwitch() {
            for (int i = 0; i < footSwitchList.Count; i++) {
                footSwitchList[i].CloseFootSwitch();
            }
        }
    }
}
