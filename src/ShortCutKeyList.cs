/*
 * Builds one in-memory table of keys, each with a scan code, a Windows Forms Keys value and a
 * keyboard-page or consumer-page usage ID, plus a second table of display names keyed by Keys. The
 * private constructor fills both tables once, and the static field at the end creates the only
 * instance, handed out by GetInstance. The GetKeyInfo overloads search the key table linearly, and
 * the argument's type picks the field that is compared. GetKeyName reads the name table and, on a
 * miss, asks Windows which character the key produces, caching any result it gets. In both tables
 * the first matching entry wins, so the order of the Add calls matters.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace FTSWTool
{
    // ショートカットキーリスト
    class ShortCutKeyList
    {
        // ショートカットキーリストの生成
        private void CreateKeyInfoList()
        {
            // 引数と戻り値の情報をデバッグ出力
            DebugLog.TraceDbg(String.Format("({0}:{1})", className, MethodBase.GetCurrentMethod().Name));

            // ショートカットキーリストのクリア
            keyInfoList.Clear();

            // キーボードのショートカットキーをリストに追加 : 文字キー
            AddKeyboardKeyInfo(0x1E, 0x04);      // A
            // The letter rows pass numeric literals. As int constants these convert to uint but
            // not to Keys, so they bind to the scan-code overload, which later translates each one
            // through the active keyboard layout. The second argument becomes the single
            // keyboard-page usage byte that GetKeyInfo(byte) compares.
            AddKeyboardKeyInfo(0x30, 0x05);      // B
            AddKeyboardKeyInfo(0x2E, 0x06);      // C
            AddKeyboardKeyInfo(0x20, 0x07);      // D
            AddKeyboardKeyInfo(0x12, 0x08);      // E
            AddKeyboardKeyInfo(0x21, 0x09);      // F
            AddKeyboardKeyInfo(0x22, 0x0A);      // G
            AddKeyboardKeyInfo(0x23, 0x0B);      // H
            AddKeyboardKeyInfo(0x17, 0x0C);      // I
            AddKeyboardKeyInfo(0x24, 0x0D);      // J
            AddKeyboardKeyInfo(0x25, 0x0E);      // K
            AddKeyboardKeyInfo(0x26, 0x0F);      // L
            AddKeyboardKeyInfo(0x32, 0x10);      // M
            AddKeyboardKeyInfo(0x31, 0x11);      // N
            AddKeyboardKeyInfo(0x18, 0x12);      // O
            AddKeyboardKeyInfo(0x19, 0x13);      // P
            AddKeyboardKeyInfo(0x10, 0x14);      // Q
            AddKeyboardKeyInfo(0x13, 0x15);      // R
            AddKeyboardKeyInfo(0x1F, 0x16);      // S
            AddKeyboardKeyInfo(0x14, 0x17);      // T
            AddKeyboardKeyInfo(0x16, 0x18);      // U
            AddKeyboardKeyInfo(0x2F, 0x19);      // V
            AddKeyboardKeyInfo(0x11, 0x1A);      // W
            AddKeyboardKeyInfo(0x2D, 0x1B);      // X
            AddKeyboardKeyInfo(0x15, 0x1C);      // Y
            AddKeyboardKeyInfo(0x2C, 0x1D);      // Z

            // キーボードのショートカットキーをリストに追加 : 数字キー
            AddKeyboardKeyInfo(0x02, 0x1E);      // 1
            // Number-row entries take the same scan-code path, and their usage bytes run on from
            // the letters: the entry labelled 1 stores 0x1E and the entry labelled 0 stores 0x27.
            AddKeyboardKeyInfo(0x03, 0x1F);      // 2
            AddKeyboardKeyInfo(0x04, 0x20);      // 3
            AddKeyboardKeyInfo(0x05, 0x21);      // 4
            AddKeyboardKeyInfo(0x06, 0x22);      // 5
            AddKeyboardKeyInfo(0x07, 0x23);      // 6
            AddKeyboardKeyInfo(0x08, 0x24);      // 7
            AddKeyboardKeyInfo(0x09, 0x25);      // 8
            AddKeyboardKeyInfo(0x0A, 0x26);      // 9
            AddKeyboardKeyInfo(0x0B, 0x27);      // 0

            // キーボードのショートカットキーをリストに追加 : 特殊キー(1)
            AddKeyboardKeyInfo(0x1C, 0x28);      // Enter
            AddKeyboardKeyInfo(0x01, 0x29);      // Escape
            AddKeyboardKeyInfo(0x0E, 0x2A);      // BackSpace
            AddKeyboardKeyInfo(0x0F, 0x2B);      // Tab
            AddKeyboardKeyInfo(0x39, 0x2C);      // Spaceキー
            AddKeyboardKeyInfo(0x0C, 0x2D);      // -
            AddKeyboardKeyInfo(0x0D, 0x2E);      // ^
            AddKeyboardKeyInfo(0x1A, 0x2F);      // @
            AddKeyboardKeyInfo(0x1B, 0x30);      // [
            AddKeyboardKeyInfo(0x2B, 0x31);      // ]
            // This scan code repeats the one on the line above. GetKeyInfo(uint) scans in list
            // order, so a lookup of 0x2B returns the entry with usage 0x31, while GetKeyInfo(byte)
            // can still reach each entry by its own usage byte.
            AddKeyboardKeyInfo(0x2B, 0x32);      // ]
            AddKeyboardKeyInfo(0x27, 0x33);      // ;
            AddKeyboardKeyInfo(0x28, 0x34);      // :
            AddKeyboardKeyInfo(0x29, 0x35);      // 半角/全角
            // A Keys value cast from a number selects the winform overload, which adds a second
            // entry sharing usage 0x35 with the scan-code entry above. GetKeyInfo(byte) returns
            // the earlier of the two, so this entry is reached only through GetKeyInfo(Keys).
            AddKeyboardKeyInfo((Keys)0xF4, 0x35);      // 半角/全角
            AddKeyboardKeyInfo(0x33, 0x36);      // ,
            AddKeyboardKeyInfo(0x34, 0x37);      // .
            AddKeyboardKeyInfo(0x35, 0x38);      // /
            AddKeyboardKeyInfo(0x3A, 0x39);      // CapsLock
            // Same pattern as above: a cast Keys value adds a second entry with usage 0x39, after
            // the scan-code entry that GetKeyInfo(byte) finds first.
            AddKeyboardKeyInfo((Keys)0xF2, 0x39);      // CapsLock
            AddKeyboardKeyInfo(0x3B, 0x3A);      // F1
            AddKeyboardKeyInfo(0x3C, 0x3B);      // F2
            AddKeyboardKeyInfo(0x3D, 0x3C);      // F3
            AddKeyboardKeyInfo(0x3E, 0x3D);      // F4
            AddKeyboardKeyInfo(0x3F, 0x3E);      // F5
            AddKeyboardKeyInfo(0x40, 0x3F);      // F6
            AddKeyboardKeyInfo(0x41, 0x40);      // F7
            AddKeyboardKeyInfo(0x42, 0x41);      // F8
            AddKeyboardKeyInfo(0x43, 0x42);      // F9
            AddKeyboardKeyInfo(0x44, 0x43);      // F10
            AddKeyboardKeyInfo(0x57, 0x44);      // F11
            AddKeyboardKeyInfo(0x58, 0x45);      // F12
            // Keys passed as enum members produce entries with scanCode 0. GetKeyInfo(uint)
            // ignores zero scan codes, so such keys are found only by Keys value or usage byte.
            AddKeyboardKeyInfo(Keys.Snapshot, 0x46);      // PrintScreen / SysRq
            AddKeyboardKeyInfo(0x46, 0x47);      // ScrollLock
            AddKeyboardKeyInfo(Keys.Pause, 0x48);      // Pause
            AddKeyboardKeyInfo(Keys.Insert, 0x49);      // Insert
            AddKeyboardKeyInfo(Keys.Home, 0x4A);      // Home
            AddKeyboardKeyInfo(Keys.Prior, 0x4B);      // PageUp
            AddKeyboardKeyInfo(Keys.Delete, 0x4C);      // Delete
            AddKeyboardKeyInfo(Keys.End, 0x4D);      // End
            AddKeyboardKeyInfo(Keys.Next, 0x4E);      // PageDown
            AddKeyboardKeyInfo(Keys.Right, 0x4F);      // →
            AddKeyboardKeyInfo(Keys.Left, 0x50);      // ←
            AddKeyboardKeyInfo(Keys.Down, 0x51);      // ↓
            AddKeyboardKeyInfo(Keys.Up, 0x52);      // ↑
            AddKeyboardKeyInfo(0x45, 0x53);      // NumLock
            AddKeyboardKeyInfo(Keys.Divide, 0x54);      // Keypad /
            AddKeyboardKeyInfo(0x37, 0x55);      // Keypad *
            AddKeyboardKeyInfo(0x4A, 0x56);      // Keypad -
            AddKeyboardKeyInfo(0x4E, 0x57);      // Keypad +
            // Keys.None makes AddKeyboardKeyInfo return without storing anything. No entry holds
            // usage 0x58, so GetKeyInfo((byte)0x58) returns null.
            AddKeyboardKeyInfo(Keys.None, 0x58);      // Keypad Enter
            AddKeyboardKeyInfo(Keys.NumPad1, 0x59);      // NumPad 1
            AddKeyboardKeyInfo(Keys.NumPad2, 0x5A);      // NumPad 2
            AddKeyboardKeyInfo(Keys.NumPad3, 0x5B);      // NumPad 3
            AddKeyboardKeyInfo(Keys.NumPad4, 0x5C);      // NumPad 4
            AddKeyboardKeyInfo(Keys.NumPad5, 0x5D);      // NumPad 5
            AddKeyboardKeyInfo(Keys.NumPad6, 0x5E);      // NumPad 6
            AddKeyboardKeyInfo(Keys.NumPad7, 0x5F);      // NumPad 7
            AddKeyboardKeyInfo(Keys.NumPad8, 0x60);      // NumPad 8
            AddKeyboardKeyInfo(Keys.NumPad9, 0x61);      // NumPad 9
            AddKeyboardKeyInfo(Keys.NumPad0, 0x62);      // NumPad 0
            AddKeyboardKeyInfo(Keys.Decimal, 0x63);      // Keypad .
            AddKeyboardKeyInfo(0x56, 0x64);      //　\
            AddKeyboardKeyInfo(Keys.Apps, 0x65);      // Application
            AddKeyboardKeyInfo(0x73, 0x87);      // JPNキーボード 空 / JPNキーボード ＼＿
            AddKeyboardKeyInfo(0x7D, 0x89);      // International-3

            // キーボードのショートカットキーをリストに追加 : 特殊キー(2)
            AddKeyboardKeyInfo(Keys.LControlKey, 0xE0);      // 左Ctrlキー
            // Modifiers are stored under their left/right-specific Keys members. A lookup with
            // Keys.ShiftKey, Keys.ControlKey or Keys.Menu therefore finds none of these entries.
            AddKeyboardKeyInfo(Keys.LShiftKey, 0xE1);      // 左Shiftキー
            AddKeyboardKeyInfo(Keys.LMenu, 0xE2);      // 左Altキー
            AddKeyboardKeyInfo(Keys.LWin, 0xE3);      // 左Windowsキー
            AddKeyboardKeyInfo(Keys.RControlKey, 0xE4);      // 右Ctrlキー
            AddKeyboardKeyInfo(Keys.RShiftKey, 0xE5);      // 右Shiftキー
            AddKeyboardKeyInfo(Keys.RMenu, 0xE6);      // 右Altキー
            AddKeyboardKeyInfo(Keys.RWin, 0xE7);      // 右Windowsキー

            // 拡張キーボードのショートカットキーをリストに追加
            AddConsumerKeyInfo(Keys.None, 0x6F);      // Brightness Increment
            // Consumer entries whose Keys value is None are dropped inside AddConsumerKeyInfo, so
            // only rows with a real Keys member reach the list. The usage values go past one byte,
            // hence the short parameter.
            AddConsumerKeyInfo(Keys.None, 0x70);      // Brightness Decrement
            AddConsumerKeyInfo(Keys.MediaNextTrack, 0xB5);      // Scan Next Track
            AddConsumerKeyInfo(Keys.MediaPreviousTrack, 0xB6);      // Scan Previous Track
            AddConsumerKeyInfo(Keys.MediaStop, 0xB7);      // Stop
            AddConsumerKeyInfo(Keys.None, 0xB8);      // Eject
            AddConsumerKeyInfo(Keys.MediaPlayPause, 0xCD);      // Play / Pause
            AddConsumerKeyInfo(Keys.None, 0xE0);      // Speaker Delay
            AddConsumerKeyInfo(Keys.VolumeMute, 0xE2);      // Mute
            AddConsumerKeyInfo(Keys.None, 0xE3);      // Bass
            AddConsumerKeyInfo(Keys.None, 0xE4);      // Treble
            AddConsumerKeyInfo(Keys.None, 0xE5);      // Bass Boost
            AddConsumerKeyInfo(Keys.None, 0xE7);      // Loudness
            AddConsumerKeyInfo(Keys.VolumeUp, 0xE9);      // Volume Increment
            AddConsumerKeyInfo(Keys.VolumeDown, 0xEA);      // Volume Decrement
            AddConsumerKeyInfo(Keys.None, 0x152);      // Bass Increment
            AddConsumerKeyInfo(Keys.None, 0x153);      // Bass Decrement
            AddConsumerKeyInfo(Keys.None, 0x154);      // Treble Increment
            AddConsumerKeyInfo(Keys.None, 0x155);      // Treble Decrement
            // Two-byte usages are split when stored, so 0x183 becomes the byte pair [0x83, 0x01].
            AddConsumerKeyInfo(Keys.SelectMedia, 0x183);      // Media Select（Windows Media CenterにAssign可能）
            AddConsumerKeyInfo(Keys.LaunchMail, 0x18A);      // Mail
            AddConsumerKeyInfo(Keys.LaunchApplication2, 0x192);      // Computer
            AddConsumerKeyInfo(Keys.LaunchApplication1, 0x194);      // Local Browser
            AddConsumerKeyInfo(Keys.BrowserSearch, 0x221);      // WWW Search
            AddConsumerKeyInfo(Keys.BrowserHome, 0x223);      // WWW Home
            AddConsumerKeyInfo(Keys.BrowserBack, 0x224);      // WWW Back
            AddConsumerKeyInfo(Keys.BrowserForward, 0x225);      // WWW Forward
            AddConsumerKeyInfo(Keys.BrowserStop, 0x226);      // WWW Stop
            AddConsumerKeyInfo(Keys.BrowserRefresh, 0x227);      // WWW Refresh
            AddConsumerKeyInfo(Keys.BrowserFavorites, 0x22A);      // WWW Bookmarks

            // キーリストに文字列情報を追加 : 1文字
            AddKeyNameInfo(Keys.Return, Localize.GetString("IDS_SpecialKey_Enter"));
            // Some names are literal strings and do not pass through Localize.
            AddKeyNameInfo(Keys.Escape, "Escape");
            AddKeyNameInfo(Keys.Back, Localize.GetString("IDS_SpecialKey_BackSpace"));
            AddKeyNameInfo(Keys.Tab, Localize.GetString("IDS_SpecialKey_Tab"));
            AddKeyNameInfo(Keys.Space, "Space");
            AddKeyNameInfo(Keys.Capital, Localize.GetString("IDS_SpecialKey_Caps"));
            AddKeyNameInfo(Keys.F1, Localize.GetString("IDS_SpecialKey_F1"));
            AddKeyNameInfo(Keys.F2, Localize.GetString("IDS_SpecialKey_F2"));
            AddKeyNameInfo(Keys.F3, Localize.GetString("IDS_SpecialKey_F3"));
            AddKeyNameInfo(Keys.F4, Localize.GetString("IDS_SpecialKey_F4"));
            AddKeyNameInfo(Keys.F5, Localize.GetString("IDS_SpecialKey_F5"));
            AddKeyNameInfo(Keys.F6, Localize.GetString("IDS_SpecialKey_F6"));
            AddKeyNameInfo(Keys.F7, Localize.GetString("IDS_SpecialKey_F7"));
            AddKeyNameInfo(Keys.F8, Localize.GetString("IDS_SpecialKey_F8"));
            AddKeyNameInfo(Keys.F9, Localize.GetString("IDS_SpecialKey_F9"));
            AddKeyNameInfo(Keys.F10, Localize.GetString("IDS_SpecialKey_F10"));
            AddKeyNameInfo(Keys.F11, Localize.GetString("IDS_SpecialKey_F11"));
            AddKeyNameInfo(Keys.F12, Localize.GetString("IDS_SpecialKey_F12"));
            AddKeyNameInfo(Keys.Snapshot, Localize.GetString("IDS_SpecialKey_PrintScreen"));
            AddKeyNameInfo(Keys.Scroll, Localize.GetString("IDS_SpecialKey_ScrollLock"));
            AddKeyNameInfo(Keys.Pause, Localize.GetString("IDS_SpecialKey_Pause"));
            AddKeyNameInfo(Keys.Insert, Localize.GetString("IDS_SpecialKey_Insert"));
            AddKeyNameInfo(Keys.Home, Localize.GetString("IDS_SpecialKey_Home"));
            AddKeyNameInfo(Keys.Prior, Localize.GetString("IDS_SpecialKey_PageUp"));
            AddKeyNameInfo(Keys.Delete, Localize.GetString("IDS_SpecialKey_Delete"));
            AddKeyNameInfo(Keys.End, Localize.GetString("IDS_SpecialKey_End"));
            AddKeyNameInfo(Keys.Next, Localize.GetString("IDS_SpecialKey_PageDown"));
            AddKeyNameInfo(Keys.Right, Localize.GetString("IDS_SpecialKey_AllowRight"));
            AddKeyNameInfo(Keys.Left, Localize.GetString("IDS_SpecialKey_AllowLeft"));
            AddKeyNameInfo(Keys.Down, Localize.GetString("IDS_SpecialKey_AllowDown"));
            AddKeyNameInfo(Keys.Up, Localize.GetString("IDS_SpecialKey_AllowUp"));
            AddKeyNameInfo(Keys.NumLock, "NumLock");
            AddKeyNameInfo(Keys.Divide, "Keypad /");
            AddKeyNameInfo(Keys.Multiply, "Keypad *");
            AddKeyNameInfo(Keys.Subtract, "Keypad -");
            AddKeyNameInfo(Keys.Add, "Keypad +");
            AddKeyNameInfo(Keys.None, "Keypad Enter");
            AddKeyNameInfo(Keys.NumPad1, "NumPad 1");
            AddKeyNameInfo(Keys.NumPad2, "NumPad 2");
            AddKeyNameInfo(Keys.NumPad3, "NumPad 3");
            AddKeyNameInfo(Keys.NumPad4, "NumPad 4");
            AddKeyNameInfo(Keys.NumPad5, "NumPad 5");
            AddKeyNameInfo(Keys.NumPad6, "NumPad 6");
            AddKeyNameInfo(Keys.NumPad7, "NumPad 7");
            AddKeyNameInfo(Keys.NumPad8, "NumPad 8");
            AddKeyNameInfo(Keys.NumPad9, "NumPad 9");
            AddKeyNameInfo(Keys.NumPad0, "NumPad 0");
            AddKeyNameInfo(Keys.Decimal, "Keypad .");
            AddKeyNameInfo(Keys.Apps, Localize.GetString("IDS_SpecialKey_Application"));
            AddKeyNameInfo(Keys.F13, Localize.GetString("IDS_SpecialKey_F13"));
            AddKeyNameInfo(Keys.F14, Localize.GetString("IDS_SpecialKey_F14"));
            AddKeyNameInfo(Keys.F15, Localize.GetString("IDS_SpecialKey_F15"));
            // The left and right modifiers share one resource string each, so the names returned
            // by GetKeyName do not tell the sides apart.
            AddKeyNameInfo(Keys.LControlKey, Localize.GetString("IDS_SpecialKey_Ctrl"));
            AddKeyNameInfo(Keys.LShiftKey, Localize.GetString("IDS_SpecialKey_Shift"));
            AddKeyNameInfo(Keys.LMenu, Localize.GetString("IDS_SpecialKey_Alt"));
            AddKeyNameInfo(Keys.LWin, Localize.GetString("IDS_SpecialKey_Windows"));
            AddKeyNameInfo(Keys.RControlKey, Localize.GetString("IDS_SpecialKey_Ctrl"));
            AddKeyNameInfo(Keys.RShiftKey, Localize.GetString("IDS_SpecialKey_Shift"));
            AddKeyNameInfo(Keys.RMenu, Localize.GetString("IDS_SpecialKey_Alt"));
            AddKeyNameInfo(Keys.RWin, Localize.GetString("IDS_SpecialKey_Windows"));
            // Numeric Keys values get names here. Only their numeric value links them to the cast
            // entries added to the key table.
            AddKeyNameInfo((Keys)0xF0, Localize.GetString("IDS_SpecialKey_Caps"));
            AddKeyNameInfo((Keys)0xF2, Localize.GetString("IDS_SpecialKey_Caps"));
            AddKeyNameInfo((Keys)0xF3, "半角/全角");
            AddKeyNameInfo((Keys)0xF4, "半角/全角");
            // AddKeyNameInfo discards entries whose key is Keys.None. C# still evaluates the
            // Localize.GetString argument before the call, so each of those lookups runs anyway.
            AddKeyNameInfo(Keys.None, Localize.GetString("IDS_MediaKey_Brightness_Increment"));
            AddKeyNameInfo(Keys.None, Localize.GetString("IDS_MediaKey_Brightness_Decrement"));
            AddKeyNameInfo(Keys.MediaNextTrack, Localize.GetString("IDS_MediaKey_Scan_Next_Track"));
            AddKeyNameInfo(Keys.MediaPreviousTrack, Localize.GetString("IDS_MediaKey_Scan_Previous_Track"));
            AddKeyNameInfo(Keys.MediaStop, Localize.GetString("IDS_MediaKey_Stop"));
            AddKeyNameInfo(Keys.None, Localize.GetString("IDS_MediaKey_Eject"));
            AddKeyNameInfo(Keys.MediaPlayPause, Localize.GetString("IDS_MediaKey_Play_Pause"));
            AddKeyNameInfo(Keys.None, string.Empty);
            AddKeyNameInfo(Keys.VolumeMute, Localize.GetString("IDS_MediaKey_Mute"));
            AddKeyNameInfo(Keys.None, Localize.GetString("IDS_MediaKey_Bass"));
            AddKeyNameInfo(Keys.None, Localize.GetString("IDS_MediaKey_Treble"));
            AddKeyNameInfo(Keys.None, Localize.GetString("IDS_MediaKey_Bass_Boost"));
            AddKeyNameInfo(Keys.None, Localize.GetString("IDS_MediaKey_Loudness "));
            AddKeyNameInfo(Keys.VolumeUp, Localize.GetString("IDS_MediaKey_Volume_Increment"));
            AddKeyNameInfo(Keys.VolumeDown, Localize.GetString("IDS_MediaKey_Volume_Decrement"));
            AddKeyNameInfo(Keys.None, Localize.GetString("IDS_MediaKey_Bass_Increment"));
            AddKeyNameInfo(Keys.None, Localize.GetString("IDS_MediaKey_Bass_Decrement"));
            AddKeyNameInfo(Keys.None, Localize.GetString("IDS_MediaKey_Treble_Increment"));
            AddKeyNameInfo(Keys.None, Localize.GetString("IDS_MediaKey_Treble_Decrement"));
            AddKeyNameInfo(Keys.SelectMedia, Localize.GetString("IDS_MediaKey_Consumer Control Configuration"));
            AddKeyNameInfo(Keys.LaunchMail, Localize.GetString("IDS_MediaKey_Email_Reader"));
            AddKeyNameInfo(Keys.LaunchApplication2, Localize.GetString("IDS_MediaKey_Calculator"));
            AddKeyNameInfo(Keys.LaunchApplication1, Localize.GetString("IDS_MediaKey_Local_Browser"));
            AddKeyNameInfo(Keys.BrowserSearch, Localize.GetString("IDS_MediaKey_WWW_Search"));
            AddKeyNameInfo(Keys.BrowserHome, Localize.GetString("IDS_MediaKey_WWW_Home"));
            AddKeyNameInfo(Keys.BrowserBack, Localize.GetString("IDS_MediaKey_WWW_Back"));
            AddKeyNameInfo(Keys.BrowserForward, Localize.GetString("IDS_MediaKey_WWW_Forward"));
            AddKeyNameInfo(Keys.BrowserStop, Localize.GetString("IDS_MediaKey_WWW_Stop"));
            AddKeyNameInfo(Keys.BrowserRefresh, Localize.GetString("IDS_MediaKey_WWW_Refresh"));
            AddKeyNameInfo(Keys.BrowserFavorites, Localize.GetString("IDS_MediaKey_WWW_Bookmarks"));
        }

        // キーリストに情報を追加 : スキャンコードによる通常キーの追加
        private void AddKeyboardKeyInfo(uint scanCode, byte usageId)
        {
            // 構成要素の定義
            KeyInfo keyInfo;

            // スキャンコードの仮想キーコードを取得
            uint virtualKey = 0;
            // A scan code of 0 skips the translation and leaves winKey as Keys.None, which
            // GetKeyInfo(Keys) never matches.
            if (scanCode != 0)
            {
                // Map type 3 asks Windows for a virtual key that distinguishes left from right,
                // using the layout of the calling thread (argument 0). If no translation exists
                // the result is 0 and the entry gets Keys.None. This runs only in the constructor,
                // so the table reflects the layout active at that moment.
                virtualKey = MapVirtualKeyEx(scanCode, 3, GetKeyboardLayout(0));
            }

            // 構成要素を設定
            keyInfo = new KeyInfo();
            // The entry keeps both the original scan code and the translated key, so the same
            // object answers GetKeyInfo(uint), GetKeyInfo(Keys) and GetKeyInfo(byte).
            keyInfo.scanCode = scanCode;
            keyInfo.winKey = (Keys)virtualKey;
            keyInfo.usagePage = Common.USAGEPAGE_KBD;
            // Keyboard-page entries hold exactly one usage byte, which GetKeyInfo(byte) reads at
            // index 0.
            keyInfo.usageIds.Add(usageId);

            // キーリストに情報を追加
            keyInfoList.Add(keyInfo);
        }

        // キーリストに情報を追加 : winformキーによる通常キー追加
        private void AddKeyboardKeyInfo(Keys winKey, byte usageId)
        {
            KeyInfo keyInfo;

            // winformキーが存在しない場合は無視
            if (winKey == Keys.None)
            {
                // Keys.None serves as the "no key" marker throughout the class, so such rows are
                // never stored at all.
                return;
            }

            // 構成要素を設定
            keyInfo = new KeyInfo();
            // scanCode 0 marks the entry as having no scan code, and GetKeyInfo(uint) skips it.
            keyInfo.scanCode = 0;
            keyInfo.winKey = winKey;
            keyInfo.usagePage = Common.USAGEPAGE_KBD;
            keyInfo.usageIds.Add(usageId);

            // キーリストに情報を追加
            keyInfoList.Add(keyInfo);
        }

        // キーリストに情報を追加 : winformキーによる拡張キー追加
        private void AddConsumerKeyInfo(Keys winKey, short usageId)
        {
            KeyInfo keyInfo;

            // winformキーが存在しない場合は無視
            if (winKey == Keys.None)
            {
                return;
            }

            // 構成要素を設定
            keyInfo = new KeyInfo();
            keyInfo.scanCode = 0;
            keyInfo.winKey = winKey;
            keyInfo.usagePage = Common.USAGEPAGE_CONSUMER;
            // The 16-bit usage is stored low byte first, so 0xE9 becomes [0xE9, 0x00] and 0x22A
            // becomes [0x2A, 0x02]. GetKeyInfo(short) splits its argument the same way, so both
            // sides must keep this order.
            keyInfo.usageIds.Add((byte)((usageId & 0xFF)));
            // Shifting a short promotes it to int and keeps the sign, and the 0xFF mask then keeps
            // only the high byte.
            keyInfo.usageIds.Add((byte)((usageId >> 8) & 0xFF));

            // キーリストに情報を追加
            keyInfoList.Add(keyInfo);
        }

        // キー情報リストに任意文字列情報を追加
        private void AddKeyNameInfo(Keys winKey, string keyName)
        {
            KeyNameInfo keyNameInfo;

            // winformキーが存在しない場合は無視
            if (winKey == Keys.None)
            {
                return;
            }

            // 構成要素を設定
            keyNameInfo = new KeyNameInfo();
            // Nothing checks for uniqueness. A second name for the same key is appended, and
            // GetKeyName returns the first one.
            keyNameInfo.winKey = winKey;
            keyNameInfo.keyName = keyName;

            // キーリストに情報を追加
            keyNameInfoList.Add(keyNameInfo);
        }

        // 単一インスタンス設計
        private ShortCutKeyList()
        {
            // ショートカットキーリストを生成
            CreateKeyInfoList();
        }

        // ショートカットキーリストからキー情報を取得
        public KeyInfo GetKeyInfo(byte usageId)
        {
            KeyInfo targetKeyInfo = null;

            // 指定されたキー情報取得
            int no = 0;
            // The search is linear in insertion order and stops at the first match. The index is
            // declared outside the loop, so reaching Count afterwards means nothing matched.
            for (; no < keyInfoList.Count; no++)
            {
                targetKeyInfo = keyInfoList[no];
                // Only keyboard-page entries are compared, so a consumer entry whose low usage
                // byte equals the argument is never returned. The Count check keeps an empty usage
                // list from being indexed.
                if ((targetKeyInfo.usagePage == Common.USAGEPAGE_KBD)
                 && (targetKeyInfo.usageIds.Count > 0) && (usageId == targetKeyInfo.usageIds[0]))
                {
                    break;
                }
            }

            // 一致するキー情報がなかった場合は null を返却する
            if (no >= keyInfoList.Count)
            {
                // A miss returns null rather than throwing, so callers must test the result.
                return null;
            }

            // 見つかったキー情報を返却
            return targetKeyInfo;
        }

        // ショートカットキーリストからキー情報を取得
        public KeyInfo GetKeyInfo(short usageId)
        {
            KeyInfo targetKeyInfo = null;

            // 指定されたキー情報取得
            int no = 0;
            for (; no < keyInfoList.Count; no++)
            {
                targetKeyInfo = keyInfoList[no];
                // Both bytes must match. For example, usageId 0x0224 matches only the consumer
                // entry stored as [0x24, 0x02].
                if ((targetKeyInfo.usagePage == Common.USAGEPAGE_CONSUMER)
                 && (targetKeyInfo.usageIds.Count > 1) && (((usageId & 0xFF) == targetKeyInfo.usageIds[0]))
                 && (((usageId >> 8) & 0xFF) == targetKeyInfo.usageIds[1]))
                {
                    break;
                }
            }

            // 一致するキー情報がなかった場合は null を返却する
            if (no >= keyInfoList.Count)
            {
                return null;
            }

            // 見つかったキー情報を返却
            return targetKeyInfo;
        }

        // ショートカットキーリストからキー情報を取得
        public KeyInfo GetKeyInfo(uint scanCode)
        {
            KeyInfo targetKeyInfo = null;

            // 指定されたキー情報取得
            int no = 0;
            for (; no < keyInfoList.Count; no++)
            {
                targetKeyInfo = keyInfoList[no];
                // Entries without a scan code are excluded, so GetKeyInfo(0u) returns null. The
                // uint type must be explicit, because a bare literal argument resolves to the byte
                // or short overload instead.
                if ((targetKeyInfo.scanCode != 0) && (scanCode == targetKeyInfo.scanCode))
                {
                    break;
                }
            }

            // 一致するキー情報がなかった場合は null を返却する
            if (no >= keyInfoList.Count)
            {
                return null;
            }

            // 見つかったキー情報を返却
            return targetKeyInfo;
        }

        // ショートカットキーリストからキー情報を取得
        public KeyInfo GetKeyInfo(Keys winKey)
        {
            KeyInfo targetKeyInfo = null;

            // 指定されたキー情報取得
            int no = 0;
            for (; no < keyInfoList.Count; no++)
            {
                targetKeyInfo = keyInfoList[no];
                // The comparison is exact, so a value carrying modifier flags, such as Keys.A |
                // Keys.Control, matches nothing. Keys.None also returns null, even though failed
                // scan-code translations are stored with that value.
                if ((targetKeyInfo.winKey != Keys.None) && (winKey == targetKeyInfo.winKey))
                {
                    break;
                }
            }

            // 一致するキー情報がなかった場合は null を返却する
            if (no >= keyInfoList.Count)
            {
                return null;
            }

            // 見つかったキー情報を返却
            return targetKeyInfo;
        }

        /// <summary>
        /// Returns the stored name when there is one. Otherwise it translates the key to the
        /// character it types on the current layout, upper-cases it, appends it to keyNameInfoList
        /// and returns it. The result is an empty string when no character comes back.
        /// </summary>
        public string GetKeyName(Keys winKey)
        {
            KeyNameInfo targetKeyNameInfo = null;
            int no = 0;
            for (; no < keyNameInfoList.Count; no++)
            {
                targetKeyNameInfo = keyNameInfoList[no];
                // Keys.None is never stored as a name key, so GetKeyName(Keys.None) always falls
                // through to the Windows translation.
                if (winKey == targetKeyNameInfo.winKey)
                {
                    break;
                }
            }

            if (no >= keyNameInfoList.Count)
            {
                StringBuilder uniCode = new StringBuilder();
                byte[] btKeyState = new byte[256];
                // Map type 0 turns the virtual key into a scan code, because ToUnicodeEx takes
                // both values.
                uint scanCode = MapVirtualKey((uint)winKey, 0);
                // The key state array is freshly allocated, so no key is reported as pressed and
                // the unshifted character results. At most 5 characters are written. ret is the
                // count written, while 0 or a negative value means no usable character.
                int ret = ToUnicodeEx((uint)winKey, scanCode, btKeyState, uniCode, 5, 0, GetKeyboardLayout(0));
                if (ret > 0)
                {
                    string keyName = uniCode.ToString();
                    // ToUpper uses the current culture, so the letter key A yields "A" rather than
                    // "a".
                    keyName = keyName.ToUpper();
                    DebugLog.TraceDbg(String.Format("add keyNameInfo, 0x{0:X2}, 0x{1:X2}, {2}", (uint)winKey, scanCode, keyName));

                    // Caching keeps the first successful translation, even if the keyboard layout
                    // changes later.
                    AddKeyNameInfo(winKey, keyName);
                    return keyName;
                }
                else
                {
                    // Failures are not cached, so each later call for the same key repeats both
                    // Windows calls.
                    return String.Empty;
                }

            }
            else
            {
                return targetKeyNameInfo.keyName;
            }
        }

        // インスタンスの取得
        public static ShortCutKeyList GetInstance()
        {
            // The static field initializer has already built the instance, and the constructor is
            // private, so every caller shares one pair of lists.
            return instance;
        }

        #region 非公開メンバ
        /// <summary>
        /// Static initializers run in textual order, so this field is set before the instance field
        /// below runs the constructor, whose trace in CreateKeyInfoList formats it. If it were
        /// placed after that field, the trace would see null.
        /// </summary>
        private static readonly string className = "ShortCutKeyList";

        // ロケール情報取得
        [DllImport("user32.dll", EntryPoint = "GetKeyboardLayout")]
        private static extern IntPtr GetKeyboardLayout(uint idThread);

        /// <summary>
        /// Takes an explicit layout handle, whereas MapVirtualKey below uses the calling thread's
        /// current layout.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "MapVirtualKeyEx")]
        private static extern uint MapVirtualKeyEx(uint uCode, uint uMapType, IntPtr dwhkl);

        [DllImport("user32.dll", EntryPoint = "MapVirtualKey")]
        private static extern uint MapVirtualKey(uint uCode, uint uMapType);

        /// <summary>
        /// The StringBuilder receives UTF-16 characters. The length of 5 passed by GetKeyName stays
        /// below a new StringBuilder's default capacity of 16.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "ToUnicodeEx")]
        private static extern int ToUnicodeEx(uint wVirtKey, uint wScanCode, Byte[] lpKeyState, [Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pwszBuff, int cchBuff, uint wFlags, IntPtr dwhkl);

        /// <summary>
        /// Holds keyboard and consumer entries in insertion order, and that order decides which
        /// duplicate each GetKeyInfo overload returns.
        /// </summary>
        private List<KeyInfo> keyInfoList = new List<KeyInfo>();
        /// <summary>
        /// Filled by the constructor and extended at run time by GetKeyName's cache.
        /// </summary>
        private List<KeyNameInfo> keyNameInfoList = new List<KeyNameInfo>();

        // ショートカットリスト:単一インスタンス
        private static ShortCutKeyList instance = new ShortCutKeyList();
        #endregion
    }
}
