/*
 * Drives one USB HID foot switch: it finds the device's HID handles by vendor and product ID, runs
 * a background read thread on the first handle, and exchanges fixed 64-byte command reports to
 * read and write settings. Each request/response command runs the same way: WriteCommandData
 * raises the shared waitCmdRsp flag and sends the report, the read thread's ParseReadData decodes
 * the reply, stores its status in cmdRspMsg and clears the flag, and WaitCommandResponse polls
 * that flag until it clears or the timeout passes. Replies are decoded into templateDevice, the
 * single device entry of template, so settings read by ResetDeviceSettings can be edited there and
 * written back. InitializeFootSwitch must succeed before any command, because without an open
 * handle and a running read thread, writes fail or replies go unseen.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace FTSWTool
{
    /// <summary>
    /// Holds the state of one model of pedal; FootSwitchList creates one instance per
    /// FootSwitchType it probes.
    /// </summary>
    class FootSwitch
    {
        private HIDController hidController = new HIDController();
        /// <summary>
        /// Open HID handles for this device; only index 0 is read from or written to, and an empty
        /// list means the device is closed.
        /// </summary>
        private List<IntPtr> hHidList = new List<IntPtr>();
        private static readonly string className = "FootSwitch";

        private const UInt16 MINOZA_VENDORID = 0x07B4;
        private const UInt16 OBVOZA_VENDORID = 0x33A2;
        /// <summary>
        /// Set once in the constructor from footSwitchType and paired with whichever vendor ID
        /// OpenFootSwitch tries.
        /// </summary>
        private UInt16 productId;

        public static readonly string DEVICENAME_RS27H = "RS27H";
        public static readonly string DEVICENAME_RS28H = "RS28H";
        public static readonly string DEVICENAME_RS31H = "RS31H";

        /// <summary>
        /// Status byte of a reply at OFFSET_READ_MESSAGE; WaitCommandResponse counts only
        /// MESSAGE_COMMAND_ACCEPTED as success, and MESSAGE_NO_MESSAGE is only the starting value
        /// of cmdRspMsg.
        /// </summary>
        private const byte MESSAGE_NO_MESSAGE = 0x00;
        private const byte MESSAGE_COMMAND_ACCEPTED = 0x01;
        private const byte MESSAGE_COMMAND_IGNORED = 0x02;

        // Recorder Command Number
        private const byte COMMAND_READ_RECORDER_ITEM = 0xE0;
        private const byte COMMAND_WRITE_RECORDER_ITEM = 0xE1;
        private const byte COMMAND_RECORDER_MODE_CHANGE = 0xE2;
        private const byte COMMAND_RESTORE_DEFAULT = 0xE3;

        // Recorder Item ID
        private const byte ITEMID_DEVICE_STATUS = 0x01;
        private const byte ITEMID_RECORDER_SERIAL_ID = 0x06;
        private const byte ITEMID_SHORTCUT_KEY = 0x17;
        private const byte ITEMID_DEFAULT_USB_MODE = 0x18;

        /// <summary>
        /// Outgoing 64-byte report: command at byte 0, item ID at byte 1, and any payload copied
        /// from byte 11, whose first byte is the transfer length, so data proper begins at byte 12.
        /// </summary>
        private const int OFFSET_WRITE_COMMAND = 0;
        private const int OFFSET_WRITE_ITEMID = OFFSET_WRITE_COMMAND + sizeof(byte);
        private const int OFFSET_WRITE_TRANSFER_LENGTH = 11;
        private const int OFFSET_WRITE_DATA = OFFSET_WRITE_TRANSFER_LENGTH + sizeof(byte);

        /// <summary>
        /// Incoming report: status message at byte 4, echoed command at 8, item ID at 9 and payload
        /// from 10; ParseReadData needs at least 10 bytes before it reads any of these.
        /// </summary>
        private const int OFFSET_READ_MESSAGE = 4;
        private const int OFFSET_READ_COMMAND = 8;
        private const int OFFSET_READ_ITEMID = OFFSET_READ_COMMAND + sizeof(byte);
        private const int OFFSET_READ_DATA = OFFSET_READ_ITEMID + sizeof(byte);

        /// <summary>
        /// Posted to hWindow by the read thread when a read fails with DEVICE_NOT_CONNECTED, so the
        /// window can react to the pedal being unplugged.
        /// </summary>
        internal const uint WM_FOOTSWITCH_REMOVED = 0x0403;

        /// <summary>
        /// Maps each model to its USB product ID; the H and N variant of a model share one ID, and
        /// a type not listed yields 0.
        /// </summary>
        private ushort GetProductId(FootSwitchType footSwitchType) {
            ushort prodId = 0x0000;
            switch (footSwitchType) {
                case FootSwitchType.RS27_28:
                    prodId = 0x0218;
                    break;
                case FootSwitchType.RS31:
                    prodId = 0x025F;
                    break;
                case FootSwitchType.RS27H:
                case FootSwitchType.RS27N:
                    prodId = 0x0292;
                    break;
                case FootSwitchType.RS28H:
                case FootSwitchType.RS28N:
                    prodId = 0x0293;
                    break;
                case FootSwitchType.RS31H:
                case FootSwitchType.RS31N:
                    prodId = 0x0294;
                    break;
            }
            return prodId;
        }

        /// <summary>
        /// Only H and N models get a name; RS27_28 and RS31 keep an empty string, so
        /// IsSupportedDeviceName rejects them.
        /// </summary>
        private string GetDeviceName(FootSwitchType footSwitchType) {
            string name = string.Empty;
            switch (footSwitchType) {
                case FootSwitchType.RS27H:
                case FootSwitchType.RS27N:
                    name = DEVICENAME_RS27H;
                    break;
                case FootSwitchType.RS28H:
                case FootSwitchType.RS28N:
                    name = DEVICENAME_RS28H;
                    break;
                case FootSwitchType.RS31H:
                case FootSwitchType.RS31N:
                    name = DEVICENAME_RS31H;
                    break;
            }
            return name;
        }

        /// <summary>
        /// Replaces template with a fresh one holding exactly one TemplateDevice and points
        /// templateDevice at it, so replies parsed afterwards land in the new template.
        /// </summary>
        private void ResetTemplate() {
            template = new Template();
            TemplateDevice templateDevice = new TemplateDevice();

            template.deviceList.Add(templateDevice);
            this.templateDevice = templateDevice;
        }

        /// <summary>
        /// Runs on the read thread, only for accepted read responses.
        /// </summary>
        private void ParseReadResponseData(byte[] data, uint dataSize) {
            DebugLog.TraceDbg(string.Format("({0}:{1})", className, MethodBase.GetCurrentMethod().Name));

            // Serial ID reply: byte 10 holds the string length and the UTF-8 text follows from
            // byte 11; a length of 5 reads bytes 11 to 15.
            if (data[OFFSET_READ_ITEMID] == ITEMID_RECORDER_SERIAL_ID) {
                serialId = Encoding.UTF8.GetString(data, OFFSET_READ_DATA + sizeof(byte), data[OFFSET_READ_DATA]);
                DebugLog.TraceDbg(serialId);
            }
            else if (data[OFFSET_READ_ITEMID] == ITEMID_SHORTCUT_KEY) {
                // Shortcut reply layout from byte 10: button id, page, type, modifier bits, one
                // reserved byte, then key codes from byte 15.
                int curData = OFFSET_READ_DATA;

                TemplateButton templateButton = new TemplateButton();
                templateButton.id = data[curData];
                curData++;

                TemplateShortCut templateShortCut = new TemplateShortCut();
                templateShortCut.page = data[curData];
                curData++;
                templateShortCut.type = data[curData];
                curData++;
                templateShortCut.modifierKeys = data[curData];
                curData++;
                // Reserved
                curData++;
                // The keyboard page carries six key code slots (bytes 15 to 20) and zero slots are
                // dropped, so codes 4,0,5,0,0,0 keep only 4 and 5; the consumer page carries two
                // bytes kept as they are; any other page adds no key codes.
                if (templateShortCut.page == FS_PAGE_KEYBOARD) {
                    for (int i = 0; i < MAX_NUMOFKEYCODE; i++) {
                        if (data[curData] != 0x00) {
                            templateShortCut.keyCodeList.Add(data[curData]);
                        }
                        curData++;
                    }
                }
                else if (templateShortCut.page == FS_PAGE_CONSUMER) {
                    templateShortCut.keyCodeList.Add(data[curData]);
                    curData++;
                    templateShortCut.keyCodeList.Add(data[curData]);
                    curData++;
                }
                // For RS28H the device reports pedals under other ids than the template uses:
                // device 0 becomes 2, 1 becomes 0 and 2 becomes 1. WriteShortCutKey applies the
                // inverse, so a read then write round trip returns each setting to the same pedal.
                if (footSwitchType == FootSwitchType.RS28H) {
                    if (templateButton.id == FS_ID_LEFT) {
                        templateButton.id = FS_ID_CENTER;
                    }
                    else if (templateButton.id == FS_ID_RIGHT) {
                        templateButton.id = FS_ID_LEFT;
                    }
                    else if (templateButton.id == FS_ID_CENTER) {
                        templateButton.id = FS_ID_RIGHT;
                    }
                }
                // Each reply appends a button and re-sorts the list; nothing removes an earlier
                // entry with the same id, which is why ResetDeviceSettings calls ResetTemplate
                // before reading.
                templateButton.shortCut.CopyTemplateShortCut(templateShortCut);
                templateDevice.buttonList.Add(templateButton);
                templateDevice.SortTemplateButtonList();
            }
            else if (data[OFFSET_READ_ITEMID] == ITEMID_DEFAULT_USB_MODE) {
                // The default USB mode is the single byte at offset 10.
                templateDevice.defaultUsbMode = data[OFFSET_READ_DATA];
            }
        }

        /// <summary>
        /// Runs on the read thread for every completed read. Reports arriving while no command is
        /// pending, or shorter than 10 bytes, are dropped; otherwise the status is recorded and the
        /// pending command completes whether it was accepted or not.
        /// </summary>
        private void ParseReadData(byte[] data, uint dataSize) {
            DebugLog.TraceDbg(string.Format("({0}:{1})", className, MethodBase.GetCurrentMethod().Name));

            if (waitCmdRsp == true && dataSize > OFFSET_READ_ITEMID) {
                DebugLog.TraceDbg(string.Format("Received response {0,0:X2} {1,0:X2} {2,0:X2}", data[OFFSET_READ_MESSAGE], data[OFFSET_READ_COMMAND], data[OFFSET_READ_ITEMID]));
                byte message = data[OFFSET_READ_MESSAGE];
                if (message == MESSAGE_COMMAND_ACCEPTED && data[OFFSET_READ_COMMAND] == COMMAND_READ_RECORDER_ITEM) {
                    ParseReadResponseData(data, dataSize);
                }
                // cmdRspMsg and any parsed data are stored before waitCmdRsp is cleared, because
                // WaitCommandResponse reads cmdRspMsg, and its caller reads templateDevice, as
                // soon as the flag goes false.
                cmdRspMsg = message;
                waitCmdRsp = false;
            }
        }

        /// <summary>
        /// Loops reading 256-byte input reports from the first HID handle and passing each to
        /// ParseReadData until stopReadThread is set or a read fails; the stop flag is passed by
        /// reference to hidController.Read. After an error the loop exits but readThread stays
        /// non-null, so StartReadThread will not start another until StopReadThread clears it.
        /// </summary>
        private void ReadThread() {
            string SubName = string.Format("({0}:{1})", className, MethodBase.GetCurrentMethod().Name);
            DebugLog.TraceDbg(string.Format("{0} start", SubName));

            IntPtr hHid = HIDController.INVALID_HANDLE_VALUE;

            if (hHidList.Count <= 0) {
                DebugLog.TraceErr(string.Format("{0} No hHid", SubName));
                return;
            }

            hHid = hHidList[0];

            while (stopReadThread == false) {
                uint bufSize = 256;
                byte[] data = new byte[bufSize];
                uint readSize = 0;

                DebugLog.TraceDbg(string.Format("{0} read start", SubName));
                int ret = hidController.Read(hHid, ref data, bufSize, ref readSize, ref stopReadThread);
                if (ret != (int)Win32.ERROR.SUCCESS) {
                    DebugLog.TraceErr(string.Format("{0} Failed to read", SubName));
                    if (ret == (int)Win32.ERROR.DEVICE_NOT_CONNECTED) {
                        // Only a disconnect is reported to the window; other read errors end the
                        // thread with just a log entry.
                        Win32API.PostMessage(hWindow, WM_FOOTSWITCH_REMOVED, IntPtr.Zero, IntPtr.Zero);
                    }
                    break;
                }

                DebugLog.TraceDbg(string.Format("{0} read end, {1}", SubName, readSize));
                ParseReadData(data, readSize);
                Thread.Sleep(1);
            }

            DebugLog.TraceDbg(string.Format("{0} end", SubName));
        }

        /// <summary>
        /// Shared with the read thread: stopReadThread ends its loop, waitCmdRsp marks a command
        /// awaiting its reply, and cmdRspMsg holds that reply's status byte.
        /// </summary>
        private Thread readThread = null;
        private bool stopReadThread = true;
        private bool waitCmdRsp = false;
        private byte cmdRspMsg = MESSAGE_NO_MESSAGE;
        /// <summary>
        /// Window that receives WM_FOOTSWITCH_REMOVED; set by InitializeFootSwitch.
        /// </summary>
        private IntPtr hWindow = IntPtr.Zero;
        /// <summary>
        /// Device entry inside template that replies are parsed into and writes are built from;
        /// ResetTemplate replaces it together with template.
        /// </summary>
        private TemplateDevice templateDevice;

        /// <summary>
        /// Starts at most one read thread; the stop flag is cleared before Start so the loop runs.
        /// Returns true in every case, including when a thread already exists.
        /// </summary>
        private bool StartReadThread() {
            DebugLog.TraceDbg(string.Format("({0}:{1})", className, MethodBase.GetCurrentMethod().Name));

            if (readThread == null) {
                readThread = new Thread(new ThreadStart(ReadThread));
                stopReadThread = false;
                readThread.Start();
            }
            return true;
        }

        /// <summary>
        /// Sets the stop flag and blocks in Join until ReadThread returns, then clears readThread
        /// so a later StartReadThread can create a new one.
        /// </summary>
        private void StopReadThread() {
            DebugLog.TraceDbg(string.Format("({0}:{1})", className, MethodBase.GetCurrentMethod().Name));

            if (readThread != null) {
                stopReadThread = true;
                readThread.Join();
                readThread = null;
            }
        }

        /// <summary>
        /// Sends one report to the first handle. waitCmdRsp is raised before the write so a reply
        /// that arrives before Write returns is not dropped by ParseReadData; on a failed write the
        /// flag is lowered again so no stale wait remains.
        /// </summary>
        private bool WriteCommandData(byte[] data, uint dataSize, long timeout) {
            string SubName = string.Format("({0}:{1})", className, MethodBase.GetCurrentMethod().Name);
            DebugLog.TraceDbg(SubName);

            IntPtr hHid = HIDController.INVALID_HANDLE_VALUE;

            if (hHidList.Count <= 0) {
                DebugLog.TraceErr(string.Format("{0} No hHid", SubName));
                return false;
            }

            hHid = hHidList[0];

            waitCmdRsp = true;

            DebugLog.TraceDbg(string.Format("{0} write start", SubName));
            if (hidController.Write(hHid, ref data, dataSize, timeout) == false) {
                DebugLog.TraceErr(string.Format("{0} Failed to write", SubName));
                waitCmdRsp = false;
                return false;
            }
            DebugLog.TraceDbg(string.Format("{0} write end", SubName));
            return true;
        }

        /// <summary>
        /// Polls waitCmdRsp without sleeping for up to timeout milliseconds. Returns false on
        /// timeout or when the reply status is anything but MESSAGE_COMMAND_ACCEPTED, such as
        /// MESSAGE_COMMAND_IGNORED.
        /// </summary>
        private bool WaitCommandResponse(long timeout) {
            string SubName = string.Format("({0}:{1})", className, MethodBase.GetCurrentMethod().Name);
            DebugLog.TraceDbg(SubName);

            Stopwatch stopwatch = Stopwatch.StartNew();
            while (stopwatch.ElapsedMilliseconds < timeout) {
                if (waitCmdRsp == false) {
                    DebugLog.TraceErr(string.Format("{0} received response", SubName));
                    break;
                }
            }

            if (waitCmdRsp == true) {
                DebugLog.TraceErr(string.Format("{0} timeout", SubName));
                return false;
            }

            if (cmdRspMsg != MESSAGE_COMMAND_ACCEPTED) {
                DebugLog.TraceErr(string.Format("{0} Not accepted", SubName));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds a 64-byte read request, allowing 500 ms for the write and another 500 ms for the
        /// reply. The reply is decoded on the read thread, so on true the result is already in
        /// serialId or templateDevice. Optional data, leading length byte included, is copied from
        /// byte 11; null or empty data leaves those bytes zero.
        /// </summary>
        private bool ReadRecorderItem(byte itemId, byte[] data, uint dataSize) {
            string SubName = string.Format("({0}:{1})", className, MethodBase.GetCurrentMethod().Name);
            DebugLog.TraceDbg(SubName);

            uint writeReportDataSize = 64;
            byte[] writeReportData = new byte[writeReportDataSize];
            writeReportData[OFFSET_WRITE_COMMAND] = COMMAND_READ_RECORDER_ITEM;
            writeReportData[OFFSET_WRITE_ITEMID] = itemId;
            if (data != null && data.Length > 0 && dataSize > 0) {
                System.Array.Copy(data, 0, writeReportData, OFFSET_WRITE_TRANSFER_LENGTH, dataSize);
            }

            if (WriteCommandData(writeReportData, writeReportDataSize, 500) == false) {
                DebugLog.TraceErr(string.Format("{0} Failed to write command data", SubName));
                return false;
            }
            if (WaitCommandResponse(500) == false) {
                DebugLog.TraceErr(string.Format("{0} Failed to wait command response", SubName));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Same sequence as ReadRecorderItem with the write command; data must be at most 53 bytes,
        /// the room left in the 64-byte report after offset 11.
        /// </summary>
        private bool WriteRecorderItem(byte itemId, byte[] data, uint dataSize) {
            string SubName = string.Format("({0}:{1})", className, MethodBase.GetCurrentMethod().Name);
            DebugLog.TraceDbg(SubName);

            uint writeReportDataSize = 64;
            byte[] writeReportData = new byte[writeReportDataSize];
            writeReportData[OFFSET_WRITE_COMMAND] = COMMAND_WRITE_RECORDER_ITEM;
            writeReportData[OFFSET_WRITE_ITEMID] = itemId;
            if (data != null && data.Length > 0 && dataSize > 0) {
                System.Array.Copy(data, 0, writeReportData, OFFSET_WRITE_TRANSFER_LENGTH, dataSize);
            }

            if (WriteCommandData(writeReportData, writeReportDataSize, 500) == false) {
                DebugLog.TraceErr(string.Format("{0} Failed to write command data", SubName));
                return false;
            }
            if (WaitCommandResponse(500) == false) {
                DebugLog.TraceErr(string.Format("{0} Failed to wait command response", SubName));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Sends the mode byte in the item ID slot and returns as soon as the write succeeds,
        /// without waiting for a reply.
        /// </summary>
        private bool RecorderModeChange(byte mode) {
            string SubName = string.Format("({0}:{1})", className, MethodBase.GetCurrentMethod().Name);
            DebugLog.TraceDbg(SubName);

            uint writeReportDataSize = 64;
            byte[] writeReportData = new byte[writeReportDataSize];
            writeReportData[OFFSET_WRITE_COMMAND] = COMMAND_RECORDER_MODE_CHANGE;
            writeReportData[OFFSET_WRITE_ITEMID] = mode;

            if (WriteCommandData(writeReportData, writeReportDataSize, 500) == false) {
                DebugLog.TraceErr(string.Format("{0} Failed to write command data", SubName));
                return false;
            }

            // Not response

            return true;
        }

        /// <summary>
        /// Sends only the command byte, with no item ID or payload, and waits for it to be
        /// accepted.
        /// </summary>
        private bool RestoreDefault() {
            string SubName = string.Format("({0}:{1})", className, MethodBase.GetCurrentMethod().Name);
            DebugLog.TraceDbg(SubName);

            uint writeReportDataSize = 64;
            byte[] writeReportData = new byte[writeReportDataSize];
            writeReportData[OFFSET_WRITE_COMMAND] = COMMAND_RESTORE_DEFAULT;

            if (WriteCommandData(writeReportData, writeReportDataSize, 500) == false) {
                DebugLog.TraceErr(string.Format("{0} Failed to write command data", SubName));
                return false;
            }
            if (WaitCommandResponse(500) == false) {
                DebugLog.TraceErr(string.Format("{0} Failed to wait command response", SubName));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Requests one pedal's shortcut with a two-byte payload placed at the transfer length
        /// offset; pedalId is sent as given, and the RS28H id translation is applied when the reply
        /// is parsed.
        /// </summary>
        private bool ReadShortCutKey(byte pedalId) {
            DebugLog.TraceDbg(string.Format("({0}:{1})", className, MethodBase.GetCurrentMethod().Name));
            var data = new byte[2];
            data[0] = 1;    // Read Item(shortcut key) No.
            data[1] = pedalId;
            return ReadRecorderItem(ITEMID_SHORTCUT_KEY, data, (uint)data.Length);
        }

        /// <summary>
        /// Encodes one pedal's shortcut from templateDevice and writes it; fails without sending
        /// anything if the template has no button with this id.
        /// </summary>
        private bool WriteShortCutKey(byte pedalId) {
            string SubName = string.Format("({0}:{1})", className, MethodBase.GetCurrentMethod().Name);
            DebugLog.TraceDbg(SubName);

            TemplateButton templateButton = null;
            for (int i = 0; i < templateDevice.buttonList.Count; i++) {
                if (templateDevice.buttonList[i].id == pedalId) {
                    templateButton = templateDevice.buttonList[i];
                    break;
                }
            }
            if (templateButton == null) {
                DebugLog.TraceErr(string.Format("{0} Invalid pedal id {1}", SubName, pedalId));
                return false;
            }

            // Inverse of the RS28H mapping in ParseReadResponseData: template 0 goes to device 1,
            // 1 to 2 and 2 to 0.
            if (footSwitchType == FootSwitchType.RS28H) {
                if (pedalId == FS_ID_LEFT) {
                    pedalId = FS_ID_RIGHT;
                }
                else if (pedalId == FS_ID_RIGHT) {
                    pedalId = FS_ID_CENTER;
                }
                else if (pedalId == FS_ID_CENTER) {
                    pedalId = FS_ID_LEFT;
                }
            }

            // 12-byte payload copied to report bytes 11 to 22: length 11, pedal id, page, type,
            // modifiers, byte 5 reserved and left zero, then six key code slots at 6 to 11. A
            // consumer shortcut with two codes fills slots 6 and 7 and leaves the rest zero; codes
            // beyond six are not sent.
            uint writeDataSize = 12;
            byte[] writeData = new byte[writeDataSize];

            writeData[0] = (byte)(writeDataSize - 1);
            writeData[1] = pedalId;
            writeData[2] = templateButton.shortCut.page;
            writeData[3] = templateButton.shortCut.type;
            writeData[4] = templateButton.shortCut.modifierKeys;
            int index = 6;
            for (int i = 0; i < MAX_NUMOFKEYCODE; i++) {
                if (i < templateButton.shortCut.keyCodeList.Count) {
                    writeData[index] = templateButton.shortCut.keyCodeList[i];
                }
                index++;
            }

            return WriteRecorderItem(ITEMID_SHORTCUT_KEY, writeData, writeDataSize);
        }

        /// <summary>
        /// Bits combined by SetHidKeyboardMode; 0x08 | 0x10 gives 0x18.
        /// </summary>
        public const byte USBMODE_HID_VENDOR = 0x08;
        public const byte USBMODE_HID_KEYBOARD = 0x10;

        /// <summary>
        /// Pedal ids as used in the template; FS_ID_TOP is read and written only for RS31H and
        /// RS31N.
        /// </summary>
        public const byte FS_ID_LEFT = 0;
        public const byte FS_ID_RIGHT = 1;
        public const byte FS_ID_CENTER = 2;
        public const byte FS_ID_TOP = 3;

        /// <summary>
        /// The page selects how key codes are parsed: six keyboard codes or two consumer bytes.
        /// </summary>
        public const byte FS_PAGE_KEYBOARD = 7;
        public const byte FS_PAGE_CONSUMER = 12;

        public const byte FS_ST_TYPE0 = 0;
        public const byte FS_ST_TYPE1 = 1;
        public const byte FS_ST_TYPE2 = 2;

        /// <summary>
        /// One bit per modifier, combined with OR; left Ctrl plus left Shift is 0x03.
        /// </summary>
        public const byte MODIFIERKEYS_LEFTCTRL = (1 << 0);
        public const byte MODIFIERKEYS_LEFTSHIFT = (1 << 1);
        public const byte MODIFIERKEYS_LEFTALT = (1 << 2);
        public const byte MODIFIERKEYS_LEFTGUI = (1 << 3);
        public const byte MODIFIERKEYS_RIGHTCTRL = (1 << 4);
        public const byte MODIFIERKEYS_RIGHTSHIFT = (1 << 5);
        public const byte MODIFIERKEYS_RIGHTALT = (1 << 6);
        public const byte MODIFIERKEYS_RIGHTGUI = (1 << 7);

        /// <summary>
        /// Number of key code slots carried for the keyboard page in both reads and writes.
        /// </summary>
        public const int MAX_NUMOFKEYCODE = 6;

        /// <summary>
        /// Decides product ID, vendor lookup order, RS28H pedal remapping and whether the top pedal
        /// is handled.
        /// </summary>
        public FootSwitchType footSwitchType;
        public string deviceName = string.Empty;
        /// <summary>
        /// Filled by a serial ID reply; cleared by ResetDeviceSettings.
        /// </summary>
        public string serialId = string.Empty;
        public Template template = new Template();

        /// <summary>
        /// Derives product ID and device name from the type and sets up an empty template; no
        /// device is opened here.
        /// </summary>
        public FootSwitch(FootSwitchType footSwitchType) {
            this.footSwitchType = footSwitchType;
            productId = GetProductId(footSwitchType);
            deviceName = GetDeviceName(footSwitchType);
            ResetTemplate();
        }
        /// <summary>
        /// Opens the HID handles and starts the read thread; must succeed before any read or write
        /// command. The window handle is stored only after opening succeeds, and if the thread
        /// fails to start the handles are closed again.
        /// </summary>
        public bool InitializeFootSwitch(IntPtr hWindow) {
            string SubName = string.Format("({0}:{1})", className, MethodBase.GetCurrentMethod().Name);
            DebugLog.TraceDbg(SubName);

            if (OpenFootSwitch() == false) {
                DebugLog.TraceErr(string.Format("{0} Failed to open foot switch", SubName));
                return false;
            }

            this.hWindow = hWindow;

            if (StartReadThread() == false) {
                DebugLog.TraceErr(string.Format("{0} Failed to start read thread", SubName));
                CloseFootSwitch();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns true at once if handles are already held, so calling it twice does not open a
        /// second set.
        /// </summary>
        public bool OpenFootSwitch() {
            string SubName = string.Format("({0}:{1})", className, MethodBase.GetCurrentMethod().Name);
            DebugLog.TraceDbg(SubName);

            if (this.hHidList.Count > 0) {
                return true;
            }

            List<IntPtr> hHidList = null;

            // Minoza and OBVOZA devices use different vendor IDs; the product ID identifies the model.
            UInt16 vendorId = OBVOZA_VENDORID;

            // H models use the Minoza vendor ID and N models the OBVOZA one. RS27_28 and RS31
            // try OBVOZA first and fall back to Minoza, so the lookup below runs again only
            // when that first try found nothing.
            switch (footSwitchType) {
                case FootSwitchType.RS27_28:
                case FootSwitchType.RS31:
                    vendorId = OBVOZA_VENDORID;
                    hHidList = hidController.CreateHidHandleList(vendorId, productId);
                    // backward compatibility
                    if (hHidList == null || hHidList.Count <= 0) {
                        vendorId = MINOZA_VENDORID;
                    }
                    break;
                case FootSwitchType.RS27H:
                case FootSwitchType.RS28H:
                case FootSwitchType.RS31H:
                    vendorId = MINOZA_VENDORID;
                    break;
                case FootSwitchType.RS27N:
                case FootSwitchType.RS28N:
                case FootSwitchType.RS31N:
                    vendorId = OBVOZA_VENDORID;
                    break;
            }

            // A type not covered by the switch reaches this lookup with the vendor ID set at its
            // declaration.
            if (hHidList == null || hHidList.Count <= 0) {
                hHidList = hidController.CreateHidHandleList(vendorId, productId);
                if (hHidList == null || hHidList.Count <= 0) {
                    DebugLog.TraceErr(string.Format("{0} Failed to create HID handle", SubName));
                    return false;
                }
            }

            // The field is replaced only on success, so a failed open leaves this instance without
            // handles.
            this.hHidList = hHidList;

            return true;
        }

        /// <summary>
        /// Stops the read thread before closing handles so it does not keep reading a closed
        /// handle. With no handles it returns at once and does not touch the thread.
        /// </summary>
        public void CloseFootSwitch() {
            DebugLog.TraceDbg(string.Format("({0}:{1})", className, MethodBase.GetCurrentMethod().Name));

            if (hHidList.Count <= 0) {
                return;
            }

            StopReadThread();
            foreach (var hHid in hHidList) {
                hidController.CloseHidHandle(hHid);
            }
            hHidList.Clear();
        }

        /// <summary>
        /// Drops the handle the read thread uses: the thread is stopped first, the first handle
        /// closed, and a new thread started on the next handle if any remain.
        /// </summary>
        public void RemoveFirstHidHandle() {
            DebugLog.TraceDbg(string.Format("({0}:{1})", className, MethodBase.GetCurrentMethod().Name));

            if (hHidList.Count <= 0) {
                return;
            }

            StopReadThread();

            hidController.CloseHidHandle(hHidList[0]);
            hHidList.RemoveAt(0);

            if (hHidList.Count > 0) {
                StartReadThread();
            }
        }

        /// <summary>
        /// Closes every handle except the first; the read thread keeps running, since it uses only
        /// index 0.
        /// </summary>
        public void RemoveOtherHidHandle() {
            DebugLog.TraceDbg(string.Format("({0}:{1})", className, MethodBase.GetCurrentMethod().Name));

            while (hHidList.Count > 1) {
                hidController.CloseHidHandle(hHidList[1]);
                hHidList.RemoveAt(1);
            }
        }

        public int GetHidListCount() {
            return hHidList.Count;
        }

        public bool ReadRecorderSerialId() {
            DebugLog.TraceDbg(string.Format("({0}:{1})", className, MethodBase.GetCurrentMethod().Name));

            return ReadRecorderItem(ITEMID_RECORDER_SERIAL_ID, null, 0);
        }

        /// <summary>
        /// Reads pedals in the order left, right, center and, for RS31H and RS31N only, top; stops
        /// at the first failure, leaving the buttons already read in the template.
        /// </summary>
        public bool ReadShortCutKey() {
            string SubName = string.Format("({0}:{1})", className, MethodBase.GetCurrentMethod().Name);
            DebugLog.TraceDbg(SubName);

            byte pedalId = FS_ID_LEFT;
            if (ReadShortCutKey(pedalId) == false) {
                DebugLog.TraceErr(string.Format("{0} Failed to read SHORTCUT KEY {1}", SubName, pedalId));
                return false;
            }

            pedalId = FS_ID_RIGHT;
            if (ReadShortCutKey(pedalId) == false) {
                DebugLog.TraceErr(string.Format("{0} Failed to read SHORTCUT KEY {1}", SubName, pedalId));
                return false;
            }

            pedalId = FS_ID_CENTER;
            if (ReadShortCutKey(pedalId) == false) {
                DebugLog.TraceErr(string.Format("{0} Failed to read SHORTCUT KEY {1}", SubName, pedalId));
                return false;
            }

            pedalId = FS_ID_TOP;
            if (footSwitchType == FootSwitchType.RS31H || footSwitchType == FootSwitchType.RS31N) {
                if (ReadShortCutKey(pedalId) == false) {
                    DebugLog.TraceErr(string.Format("{0} Failed to read SHORTCUT KEY {1}", SubName, pedalId));
                    return false;
                }
            }
            return true;
        }

        public bool ReadDefaultUsbMode() {
            DebugLog.TraceDbg(string.Format("({0}:{1})", className, MethodBase.GetCurrentMethod().Name));

            return ReadRecorderItem(ITEMID_DEFAULT_USB_MODE, null, 0);
        }

        /// <summary>
        /// Writes pedals in the same order as reading; each pedal written must already exist in the
        /// template, otherwise the sequence stops there.
        /// </summary>
        public bool WriteShortCutKey() {
            string SubName = string.Format("({0}:{1})", className, MethodBase.GetCurrentMethod().Name);
            DebugLog.TraceDbg(SubName);

            byte pedalId = FS_ID_LEFT;
            if (WriteShortCutKey(pedalId) == false) {
                DebugLog.TraceErr(string.Format("{0} Failed to write SHORTCUT KEY {1}", SubName, pedalId));
                return false;
            }

            pedalId = FS_ID_RIGHT;
            if (WriteShortCutKey(pedalId) == false) {
                DebugLog.TraceErr(string.Format("{0} Failed to write SHORTCUT KEY {1}", SubName, pedalId));
                return false;
            }

            pedalId = FS_ID_CENTER;
            if (WriteShortCutKey(pedalId) == false) {
                DebugLog.TraceErr(string.Format("{0} Failed to write SHORTCUT KEY {1}", SubName, pedalId));
                return false;
            }

            pedalId = FS_ID_TOP;
            if (footSwitchType == FootSwitchType.RS31H || footSwitchType == FootSwitchType.RS31N) {
                if (WriteShortCutKey(pedalId) == false) {
                    DebugLog.TraceErr(string.Format("{0} Failed to write SHORTCUT KEY {1}", SubName, pedalId));
                    return false;
                }
            }
            return true;
        }

        public bool WriteDefaultUsbMode() {
            DebugLog.TraceDbg(string.Format("({0}:{1})", className, MethodBase.GetCurrentMethod().Name));

            // Two-byte payload placed at offset 11: a 1 in the transfer length slot, then the mode
            // byte from the template.
            var data = new byte[2];
            data[0] = 1;    // Read Item No.
            data[1] = templateDevice.defaultUsbMode;
            return WriteRecorderItem(ITEMID_DEFAULT_USB_MODE, data, (uint)data.Length);
        }

        /// <summary>
        /// The mode change is not acknowledged, so true means only that the report was written.
        /// </summary>
        public bool SetHidKeyboardMode() {
            DebugLog.TraceDbg(string.Format("({0}:{1})", className, MethodBase.GetCurrentMethod().Name));

            return RecorderModeChange(USBMODE_HID_VENDOR | USBMODE_HID_KEYBOARD);
        }

        public bool RestoreDefaultSettings() {
            DebugLog.TraceDbg(string.Format("({0}:{1})", className, MethodBase.GetCurrentMethod().Name));

            return RestoreDefault();
        }

        /// <summary>
        /// Rebuilds the template from the device: clears earlier state, names the device, then
        /// reads serial ID, shortcuts and default USB mode in turn. A failure stops the sequence
        /// and leaves the template partly filled.
        /// </summary>
        public bool ResetDeviceSettings() {
            string SubName = string.Format("({0}:{1})", className, MethodBase.GetCurrentMethod().Name);
            DebugLog.TraceDbg(SubName);

            ResetTemplate();
            serialId = string.Empty;

            // Template
            templateDevice.name = deviceName;

            if (ReadRecorderSerialId() == false) {
                DebugLog.TraceErr(string.Format("{0} Failed to read RECORDER SERIAL ID", SubName));
                return false;
            }

            if (ReadShortCutKey() == false) {
                DebugLog.TraceErr(string.Format("{0} Failed to read SHORTCUT KEY", SubName));
                return false;
            }

            if (ReadDefaultUsbMode() == false) {
                DebugLog.TraceErr(string.Format("{0} Failed to read DEFAULT USB MODE", SubName));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Exact, case-sensitive match against the three names; N models get the same names from
        /// GetDeviceName, so they pass too, while RS27_28 and RS31 have an empty name and fail.
        /// </summary>
        public static bool IsSupportedDeviceName(string deviceName) {
            if (deviceName != DEVICENAME_RS27H && deviceName != DEVICENAME_RS28H && deviceName != DEVICENAME_RS31H) {
                return false;
            }
            return true;
        }
    }
}
