using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using System.Xml;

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
            // Plain integer arguments bind to the uint overload, so these values are scan codes.
            // Only values typed as Keys take the virtual-key overload.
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
            AddKeyboardKeyInfo(0x2B, 0x32);      // ]
            AddKeyboardKeyInfo(0x27, 0x33);      // ;
            AddKeyboardKeyInfo(0x28, 0x34);      // :
            AddKeyboardKeyInfo(0x29, 0x35);      // 半角/全角
            // The cast selects the Keys overload, so 0xF4 is taken as a virtual key, not a scan
            // code. This second entry lets that virtual key resolve to usage 0x35 too. GetKeyInfo
            // with byte 0x35 still returns the earlier scan-code entry, because lookups stop at
            // the first match.
            AddKeyboardKeyInfo((Keys)0xF4, 0x35);      // 半角/全角
            AddKeyboardKeyInfo(0x33, 0x36);      // ,
            AddKeyboardKeyInfo(0x34, 0x37);      // .
            AddKeyboardKeyInfo(0x35, 0x38);      // /
            AddKeyboardKeyInfo(0x3A, 0x39);      // CapsLock
            // Same pattern for usage 0x39: virtual key 0xF2 gets its own entry, while the byte
            // lookup still returns the scan-code entry above.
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
            // Entries given as Keys get scan code 0, so GetKeyInfo(uint) never returns them. Only
            // GetKeyInfo(Keys) and the usage lookups can find them.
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
            // With Keys.None the overload returns without adding anything. Usage 0x58 therefore
            // has no entry, and GetKeyInfo((byte)0x58) returns null.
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
            AddKeyboardKeyInfo(Keys.LShiftKey, 0xE1);      // 左Shiftキー
            AddKeyboardKeyInfo(Keys.LMenu, 0xE2);      // 左Altキー
            AddKeyboardKeyInfo(Keys.LWin, 0xE3);      // 左Windowsキー
            AddKeyboardKeyInfo(Keys.RControlKey, 0xE4);      // 右Ctrlキー
            AddKeyboardKeyInfo(Keys.RShiftKey, 0xE5);      // 右Shiftキー
            AddKeyboardKeyInfo(Keys.RMenu, 0xE6);      // 右Altキー
            AddKeyboardKeyInfo(Keys.RWin, 0xE7);      // 右Windowsキー

            // 拡張キーボードのショートカットキーをリストに追加
            AddConsumerKeyInfo(Keys.None, 0x6F);      // Brightness Increment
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
            // Usages above 0xFF need both stored bytes; 0x152 is kept as 0x52, 0x01.
            AddConsumerKeyInfo(Keys.None, 0x152);      // Bass Increment
            AddConsumerKeyInfo(Keys.None, 0x153);      // Bass Decrement
            AddConsumerKeyInfo(Keys.None, 0x154);      // Treble Increment
            AddConsumerKeyInfo(Keys.None, 0x155);      // Treble Decrement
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
            // Left and right modifiers share one name, so the displayed name does not tell the
            // sides apart.
            AddKeyNameInfo(Keys.LControlKey, Localize.GetString("IDS_SpecialKey_Ctrl"));
            AddKeyNameInfo(Keys.LShiftKey, Localize.GetString("IDS_SpecialKey_Shift"));
            AddKeyNameInfo(Keys.LMenu, Localize.GetString("IDS_SpecialKey_Alt"));
            AddKeyNameInfo(Keys.LWin, Localize.GetString("IDS_SpecialKey_Windows"));
            AddKeyNameInfo(Keys.RControlKey, Localize.GetString("IDS_SpecialKey_Ctrl"));
            AddKeyNameInfo(Keys.RShiftKey, Localize.GetString("IDS_SpecialKey_Shift"));
            AddKeyNameInfo(Keys.RMenu, Localize.GetString("IDS_SpecialKey_Alt"));
            AddKeyNameInfo(Keys.RWin, Localize.GetString("IDS_SpecialKey_Windows"));
            // Virtual keys 0xF0 and 0xF2 both show the Caps name. 0xF3 and 0xF4 below likewise
            // share one name.
            AddKeyNameInfo((Keys)0xF0, Localize.GetString("IDS_SpecialKey_Caps"));
            AddKeyNameInfo((Keys)0xF2, Localize.GetString("IDS_SpecialKey_Caps"));
            AddKeyNameInfo((Keys)0xF3, "半角/全角");
            AddKeyNameInfo((Keys)0xF4, "半角/全角");
            // Names for Keys.None are discarded by AddKeyNameInfo, although Localize.GetString has
            // already been called for them.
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
            // Scan code 0 is left unmapped, so the entry keeps virtual key Keys.None and
            // GetKeyInfo(uint) skips it.
            if (scanCode != 0)
            {
                // Map type 3 turns a scan code into a virtual key that tells left and right keys
                // apart. It uses the keyboard layout of the calling thread, and the result is
                // fixed when the list is built, so a later layout change is not reflected.
                virtualKey = MapVirtualKeyEx(scanCode, 3, GetKeyboardLayout(0));
            }

            // 構成要素を設定
            keyInfo = new KeyInfo();
            keyInfo.scanCode = scanCode;
            // A scan code with no mapping gives 0, which becomes Keys.None; GetKeyInfo(Keys) never
            // matches such an entry.
            keyInfo.winKey = (Keys)virtualKey;
            // Keyboard-page entries carry exactly one usage byte, and GetKeyInfo(byte) reads only
            // usageIds[0].
            keyInfo.usagePage = 0x07;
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
                return;
            }

            // 構成要素を設定
            keyInfo = new KeyInfo();
            keyInfo.scanCode = 0;
            keyInfo.winKey = winKey;
            keyInfo.usagePage = 0x07;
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
            keyInfo.usagePage = 0x0C;
            // Consumer usages are stored as two bytes, low byte first. For example, 0x18A becomes
            // [0x8A, 0x01] and 0xE9 becomes [0xE9, 0x00]. GetKeyInfo(short) compares the bytes in
            // the same order.
            keyInfo.usageIds.Add((byte)((usageId & 0xFF)));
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
            // Lookups are linear and return the first match in insertion order. On a miss the loop
            // leaves no equal to Count, while targetKeyInfo still holds the last entry. The index
            // test below, not targetKeyInfo, decides the miss.
            for (; no < keyInfoList.Count; no++)
            {
                targetKeyInfo = keyInfoList[no];
                // Only keyboard-page entries are considered, so a consumer usage with the same low
                // byte is never returned here.
                if ((targetKeyInfo.usagePage == 0x07)
                 && (targetKeyInfo.usageIds.Count > 0) && (usageId == targetKeyInfo.usageIds[0]))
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
        public KeyInfo GetKeyInfo(short usageId)
        {
            KeyInfo targetKeyInfo = null;

            // 指定されたキー情報取得
            int no = 0;
            for (; no < keyInfoList.Count; no++)
            {
                targetKeyInfo = keyInfoList[no];
                // Both bytes must match: (short)0x18A matches only the entry holding [0x8A, 0x01].
                // Count > 1 guards the read of usageIds[1].
                if ((targetKeyInfo.usagePage == 0x0C)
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
                // Entries with scan code 0 are excluded, so GetKeyInfo(0u) always returns null.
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
                // Entries with Keys.None are excluded, so GetKeyInfo(Keys.None) always returns
                // null.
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
        /// Returns a stored name if there is one. Otherwise it asks the current layout for the
        /// character the key produces, caches it uppercased, and returns it. When the layout yields
        /// no character the result is an empty string, which is not cached, so the layout is asked
        /// again on every such call.
        /// </summary>
        public string GetKeyName(Keys winKey)
        {
            KeyNameInfo targetKeyNameInfo = null;
            int no = 0;
            for (; no < keyNameInfoList.Count; no++)
            {
                targetKeyNameInfo = keyNameInfoList[no];
                if (winKey == targetKeyNameInfo.winKey)
                {
                    break;
                }
            }

            if (no >= keyNameInfoList.Count)
            {
                StringBuilder uniCode = new StringBuilder();
                // No key is marked as held in this state, so the character is the one produced
                // without Shift or other modifiers.
                byte[] btKeyState = new byte[256];
                // Map type 0 converts the virtual key to the scan code that ToUnicodeEx also
                // expects.
                uint scanCode = MapVirtualKey((uint)winKey, 0);
                // At most 5 characters are written. A positive result is the character count. Zero
                // means no character and a negative value means a dead key; both end as no name.
                int ret = ToUnicodeEx((uint)winKey, scanCode, btKeyState, uniCode, 5, 0, GetKeyboardLayout(0));
                if (ret > 0)
                {
                    string keyName = uniCode.ToString();
                    // ToUpper follows the current culture.
                    keyName = keyName.ToUpper();
                    DebugLog.TraceDbg(String.Format("add keyNameInfo, 0x{0:X2}, 0x{1:X2}, {2}", (uint)winKey, scanCode, keyName));

                    // Cached so the next call for this key finds it in the list without calling
                    // ToUnicodeEx.
                    AddKeyNameInfo(winKey, keyName);
                    return keyName;
                }
                else
                {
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
            // The single instance is built by the static field initializer. The key list and the
            // localized names are fixed from then on, since CreateKeyInfoList is only called from
            // the private constructor.
            return instance;
        }

        #region 非公開メンバ
        private static readonly string className = "ShortCutKeyList";

        // ロケール情報取得
        [DllImport("user32.dll", EntryPoint = "GetKeyboardLayout")]
        private static extern IntPtr GetKeyboardLayout(uint idThread);

        [DllImport("user32.dll", EntryPoint = "MapVirtualKeyEx")]
        private static extern uint MapVirtualKeyEx(uint uCode, uint uMapType, IntPtr dwhkl);

        [DllImport("user32.dll", EntryPoint = "MapVirtualKey")]
        private static extern uint MapVirtualKey(uint uCode, uint uMapType);

        [DllImport("user32.dll", EntryPoint = "ToUnicodeEx")]
        private static extern int ToUnicodeEx(uint wVirtKey, uint wScanCode, Byte[] lpKeyState, [Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pwszBuff, int cchBuff, uint wFlags, IntPtr dwhkl);

        private List<KeyInfo> keyInfoList = new List<KeyInfo>();
        /// <summary>
        /// This list grows at run time when GetKeyName caches a name; keyInfoList only changes in
        /// CreateKeyInfoList.
        /// </summary>
        private List<KeyNameInfo> keyNameInfoList = new List<KeyNameInfo>();

        // ショートカットリスト:単一インスタンス
        private static ShortCutKeyList instance = new ShortCutKeyList();
        #endregion
    }

    // 再利用ショートカットキー
    class TemplateShortCut
    {
        // HIDキーボードページ、HIDコンシューマページ
        public byte page = 0x07;

        // 押下したタイミングで検出(01)、離したタイミングで検出(02)
        public byte type = 0;

        // 修飾キー
        public byte modifierKeys = 0;

        // キー情報
        public List<byte> keyCodeList = new List<byte>();

        // 引数受領のコピーコンストラクタ
        public void CopyTemplateShortCut(TemplateShortCut srcTemplateShortCut)
        {
            // srcTemplateShortCut must not be null. The codes are copied one by one so this
            // instance keeps its own list.
            this.page = srcTemplateShortCut.page;
            this.type = srcTemplateShortCut.type;
            this.modifierKeys = srcTemplateShortCut.modifierKeys;
            // Cleared first so codes from the previous value do not remain.
            this.keyCodeList.Clear();
            foreach (byte keyCode in srcTemplateShortCut.keyCodeList)
            {
                this.keyCodeList.Add(keyCode);
            }
        }

        // 比較
        public bool EqualTemplateShortCut(TemplateShortCut templateShortCut)
        {
            // ページ：相違
            if (this.page != templateShortCut.page)
            {
                return false;
            }

            // タイプ：相違
            if (this.type != templateShortCut.type)
            {
                return false;
            }

            // 修飾キー：相違
            if (this.modifierKeys != templateShortCut.modifierKeys)
            {
                return false;
            }
            
            // キーコードリスト数：相違
            if(this.keyCodeList.Count != templateShortCut.keyCodeList.Count)
            {
                return false;
            }

            // キーコードリストの一致確認
            foreach (byte keyCode in templateShortCut.keyCodeList)
            {
                // Only count and membership are checked, so order does not matter: [0x04, 0x05]
                // equals [0x05, 0x04]. With repeated codes, [0x04, 0x04, 0x05] also equals [0x04,
                // 0x05, 0x05].
                if (!this.keyCodeList.Contains(keyCode))
                {
                    return false;
                }
            }

            return true;
        }

        // ショートカットキーのクリア
        public void ClearTemplateShortCut()
        {
            // Restores the same values as the field initializers, so a cleared shortcut compares
            // equal to a new one.
            this.page = 0x07;
            this.type = 0;
            this.modifierKeys = 0;
            this.keyCodeList.Clear();
        }

        // ショートカットキー情報の有無確認
        public bool ContainShortCutInfo()
        {
            // Page and type are ignored here; a shortcut holding only modifiers still counts as
            // set.
            return (this.modifierKeys != 0) || (this.keyCodeList.Count > 0);
        }
    }

    // 再利用ボタン
    class TemplateButton
    {
        // HIDボタンID
        public byte id = 0;

        // ショートカットキー情報
        public TemplateShortCut shortCut = new TemplateShortCut();

        // 引数受領のコピーコンストラクタ
        public void CopyTemplateButton(TemplateButton srcTemplateButton)
        {
            // The shortcut is copied into this button's own object rather than shared, so later
            // changes to the source do not reach this button.
            this.id = srcTemplateButton.id;
            this.shortCut.CopyTemplateShortCut(srcTemplateButton.shortCut);
        }

        // 比較
        public bool EqualTemplateButton(TemplateButton srcTemplateButton)
        {
            // ID：相違
            if (this.id != srcTemplateButton.id)
            {
                // Buttons are equal only when both the id and the whole shortcut, including page
                // and type, match.
                return false;
            }

            // ショートカットキー：相違
            if (!this.shortCut.EqualTemplateShortCut(srcTemplateButton.shortCut))
            {
                return false;
            }

            return true;
        }
    }

    // 再利用デバイス
    class TemplateDevice
    {
        // デバイス名称
        public string name = string.Empty;

        // デフォルトUSBモード : キーボード(0x18)、ベンダー(0x08)
        public byte defaultUsbMode = 0;

        // ボタン情報
        public List<TemplateButton> buttonList = new List<TemplateButton>();

        // ボタンIDでソート
        public void SortTemplateButtonList()
        {
            buttonList.Sort((a, b) => a.id.CompareTo(b.id));
        }

        // 引数受領のコピーコンストラクタ
        public void CopyTemplateDevice(TemplateDevice srcTemplateDevice)
        {
            this.name = srcTemplateDevice.name;
            this.defaultUsbMode = srcTemplateDevice.defaultUsbMode;
            this.buttonList.Clear();
            foreach (TemplateButton srcTemplateButton in srcTemplateDevice.buttonList)
            {
                TemplateButton templateButton = new TemplateButton();
                templateButton.CopyTemplateButton(srcTemplateButton);
                this.buttonList.Add(templateButton);
            }
        }

        // 比較
        public bool EqualTemplateDevice(TemplateDevice templateDevice)
        {
            // 名称、デフォルトUSBモード、ボタン数：相違
            if (this.name != templateDevice.name || this.defaultUsbMode != templateDevice.defaultUsbMode
             || this.buttonList.Count != templateDevice.buttonList.Count)
            {
                return false;
            }

            // Both lists are kept sorted by id, so buttons are compared position by position.
            for (int i = 0; i < this.buttonList.Count; i++)
            {
                if (!this.buttonList[i].EqualTemplateButton(templateDevice.buttonList[i]))
                {
                    return false;
                }
            }

            return true;
        }
    }

    // テンプレート
    class Template
    {
        private static readonly string className = "Template";

        // The default template has no file; this is its title.
        public static readonly string DEFAULT_TITLE = "Default";

        // テンプレートファイル XML タグ情報
        private static readonly string ELEMENT_FTSWTOOL = "FTSWTool";
        private static readonly string ELEMENT_TEMPLATE = "Template";
        private static readonly string ELEMENT_CURRENTDEVICE = "CurrentDevice";
        private static readonly string ELEMENT_DEVICE = "Device";
        private static readonly string ELEMENT_BUTTON = "Button";
        private static readonly string ELEMENT_KEYCODE = "KeyCode";

        // テンプレートファイル XML 属性情報
        private static readonly string ATTRIBUTE_VERSION = "version";
        private static readonly string ATTRIBUTE_NAME = "name";
        private static readonly string ATTRIBUTE_DEFAULTUSBMODE = "defaultUsbMode";
        private static readonly string ATTRIBUTE_ID = "id";
        private static readonly string ATTRIBUTE_PAGE = "page";
        private static readonly string ATTRIBUTE_TYPE = "type";
        private static readonly string ATTRIBUTE_MODIFIERKEYS = "modifierKeys";

        private static readonly string currentVersion = "1.0.0.0";

        // テンプレートファイルパス
        public string filePath = string.Empty;

        // デフォルトテンプレート
        public bool isDefault = false;

        // 作成時のデバイス名称
        public string currentDevice = string.Empty;

        // デバイス情報
        public List<TemplateDevice> deviceList = new List<TemplateDevice>();

        // タイトルの取得
        public string GetTitle()
        {
            if (isDefault)
            {
                return DEFAULT_TITLE;
            }
            return Path.GetFileNameWithoutExtension(filePath);
        }

        // 引数受領のコピーコンストラクタ
        public void CopyTemplate(Template srcTemplate)
        {
            this.filePath = srcTemplate.filePath;
            this.isDefault = srcTemplate.isDefault;
            this.currentDevice = srcTemplate.currentDevice;
            this.deviceList.Clear();
            foreach (TemplateDevice srcTemplateDevice in srcTemplate.deviceList)
            {
                TemplateDevice templateDevice = new TemplateDevice();
                templateDevice.CopyTemplateDevice(srcTemplateDevice);
                this.deviceList.Add(templateDevice);
            }
        }

        // 比較 : デバイス、モード、ボタンが同じか
        public bool EqualTemplate(Template template)
        {
            if (this.deviceList.Count != template.deviceList.Count)
            {
                return false;
            }

            foreach (TemplateDevice templateDevice in this.deviceList)
            {
                TemplateDevice otherTemplateDevice = template.GetTemplateDevice(templateDevice.name);
                if (otherTemplateDevice == null || !templateDevice.EqualTemplateDevice(otherTemplateDevice))
                {
                    return false;
                }
            }

            return true;
        }

        // デバイス情報の取得
        public TemplateDevice GetTemplateDevice(string name)
        {
            foreach (TemplateDevice templateDevice in deviceList)
            {
                if (templateDevice.name == name)
                {
                    return templateDevice;
                }
            }
            return null;
        }

        // テンプレートファイルの読込
        public bool LoadTemplate()
        {
            string myMethod = String.Format("({0}:{1})", className, MethodBase.GetCurrentMethod().Name);
            DebugLog.TraceDbg(String.Format("{0} {1}", myMethod, filePath));

            if (!File.Exists(filePath))
            {
                DebugLog.TraceErr(String.Format("{0} Not exist {1}", myMethod, filePath));
                return false;
            }

            try
            {
                using (FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    return LoadTemplate(fileStream);
                }
            }
            catch (IOException e)
            {
                DebugLog.TraceErr(String.Format("{0} IOException, {1}", myMethod, e.ToString()));
                return false;
            }
        }

        // テンプレートの読込 : ストリームから
        public bool LoadTemplate(Stream stream)
        {
            string myMethod = String.Format("({0}:{1})", className, MethodBase.GetCurrentMethod().Name);

            XmlTextReader xmlTextReader = new XmlTextReader(stream);
            xmlTextReader.DtdProcessing = DtdProcessing.Prohibit;

            bool isTemplate = false;
            bool isCurrentDevice = false;
            bool isKeyCode = false;
            string readCurrentDevice = string.Empty;
            List<TemplateDevice> readDeviceList = new List<TemplateDevice>();
            TemplateDevice templateDevice = null;
            TemplateButton templateButton = null;

            try
            {
                while (xmlTextReader.Read())
                {
                    //　開始タグの場合
                    if (xmlTextReader.NodeType == XmlNodeType.Element)
                    {
                        string elementName = xmlTextReader.Name;
                        bool isEmptyElement = xmlTextReader.IsEmptyElement;
                        if (elementName == ELEMENT_TEMPLATE)
                        {
                            isTemplate = true;
                        }
                        else if (isTemplate && elementName == ELEMENT_CURRENTDEVICE)
                        {
                            isCurrentDevice = !isEmptyElement;
                        }
                        else if (isTemplate && elementName == ELEMENT_DEVICE)
                        {
                            templateDevice = new TemplateDevice();
                            templateDevice.name = xmlTextReader.GetAttribute(ATTRIBUTE_NAME) ?? string.Empty;
                            templateDevice.defaultUsbMode = byte.Parse(xmlTextReader.GetAttribute(ATTRIBUTE_DEFAULTUSBMODE));
                            readDeviceList.Add(templateDevice);
                        }
                        else if (templateDevice != null && elementName == ELEMENT_BUTTON)
                        {
                            templateButton = new TemplateButton();
                            templateButton.id = byte.Parse(xmlTextReader.GetAttribute(ATTRIBUTE_ID));
                            templateButton.shortCut.page = byte.Parse(xmlTextReader.GetAttribute(ATTRIBUTE_PAGE));
                            templateButton.shortCut.type = byte.Parse(xmlTextReader.GetAttribute(ATTRIBUTE_TYPE));
                            templateButton.shortCut.modifierKeys = byte.Parse(xmlTextReader.GetAttribute(ATTRIBUTE_MODIFIERKEYS));
                            templateDevice.buttonList.Add(templateButton);
                        }
                        else if (templateButton != null && elementName == ELEMENT_KEYCODE)
                        {
                            isKeyCode = !isEmptyElement;
                        }
                    }
                    //　テキストノードの場合
                    else if (xmlTextReader.NodeType == XmlNodeType.Text)
                    {
                        if (isCurrentDevice)
                        {
                            readCurrentDevice = xmlTextReader.Value;
                        }
                        if (isKeyCode)
                        {
                            templateButton.shortCut.keyCodeList.Add(byte.Parse(xmlTextReader.Value));
                        }
                    }
                    //　終了タグの場合
                    else if (xmlTextReader.NodeType == XmlNodeType.EndElement)
                    {
                        if (xmlTextReader.Name == ELEMENT_CURRENTDEVICE)
                        {
                            isCurrentDevice = false;
                        }
                        else if (xmlTextReader.Name == ELEMENT_KEYCODE)
                        {
                            isKeyCode = false;
                        }
                        else if (xmlTextReader.Name == ELEMENT_BUTTON)
                        {
                            templateButton = null;
                        }
                        else if (xmlTextReader.Name == ELEMENT_DEVICE)
                        {
                            templateDevice.SortTemplateButtonList();
                            templateDevice = null;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // XmlException for broken XML; FormatException, OverflowException or
                // ArgumentNullException for a missing or bad number.
                DebugLog.TraceErr(String.Format("{0} {1}", myMethod, e.ToString()));
                return false;
            }
            finally
            {
                xmlTextReader.Close();
            }

            if (!isTemplate)
            {
                DebugLog.TraceErr(String.Format("{0} Not a template", myMethod));
                return false;
            }

            this.currentDevice = readCurrentDevice;
            this.deviceList = readDeviceList;
            return true;
        }

        // テンプレートファイルの保存
        public bool SaveTemplate()
        {
            string myMethod = String.Format("({0}:{1})", className, MethodBase.GetCurrentMethod().Name);
            DebugLog.TraceDbg(String.Format("{0} {1}", myMethod, filePath));

            StringWriter stringWriter = new StringWriter();
            XmlTextWriter wr = new XmlTextWriter(stringWriter);
            wr.Formatting = Formatting.Indented;

            try
            {
                wr.WriteProcessingInstruction("xml", "version='1.0' encoding='utf-8'");

                // <FTSWTool><Template version="1.0.0.0">
                wr.WriteStartElement(ELEMENT_FTSWTOOL);
                wr.WriteStartElement(ELEMENT_TEMPLATE);
                wr.WriteAttributeString(ATTRIBUTE_VERSION, currentVersion);

                wr.WriteStartElement(ELEMENT_CURRENTDEVICE);
                wr.WriteString(currentDevice);
                wr.WriteEndElement();

                foreach (TemplateDevice templateDevice in deviceList)
                {
                    // <Device name="RS28H" defaultUsbMode="24">
                    wr.WriteStartElement(ELEMENT_DEVICE);
                    wr.WriteAttributeString(ATTRIBUTE_NAME, templateDevice.name);
                    wr.WriteAttributeString(ATTRIBUTE_DEFAULTUSBMODE, templateDevice.defaultUsbMode.ToString());
                    foreach (TemplateButton templateButton in templateDevice.buttonList)
                    {
                        // <Button id="0" page="7" type="1" modifierKeys="0"><KeyCode>4</KeyCode></Button>
                        wr.WriteStartElement(ELEMENT_BUTTON);
                        wr.WriteAttributeString(ATTRIBUTE_ID, templateButton.id.ToString());
                        wr.WriteAttributeString(ATTRIBUTE_PAGE, templateButton.shortCut.page.ToString());
                        wr.WriteAttributeString(ATTRIBUTE_TYPE, templateButton.shortCut.type.ToString());
                        wr.WriteAttributeString(ATTRIBUTE_MODIFIERKEYS, templateButton.shortCut.modifierKeys.ToString());
                        foreach (byte keyCode in templateButton.shortCut.keyCodeList)
                        {
                            wr.WriteElementString(ELEMENT_KEYCODE, keyCode.ToString());
                        }
                        wr.WriteEndElement();
                    }
                    wr.WriteEndElement();
                }

                // </Template></FTSWTool>
                wr.WriteEndElement();
                wr.WriteEndElement();
            }
            finally
            {
                wr.Close();
            }

            try
            {
                File.WriteAllText(filePath, stringWriter.ToString());
            }
            catch (Exception e)
            {
                DebugLog.TraceErr(String.Format("{0} Exception, {1}", myMethod, e.ToString()));
                return false;
            }

            return true;
        }
    }

    // テンプレートリスト
    class TemplateList
    {
        private static readonly string className = "TemplateList";

        // テンプレートフォルダ名称
        private readonly string TEMPLATE_DIRNAME = "Template";

        // テンプレートファイル拡張子
        private readonly string TEMPLATE_EXTENSION = ".xml";

        // デフォルトテンプレート
        private Template defaultTemplate = null;

        // 保存済みテンプレート : タイトル順
        private List<Template> templateList = new List<Template>();

        // テンプレートリストの初期化
        public bool Initialize()
        {
            string myMethod = String.Format("({0}:{1})", className, MethodBase.GetCurrentMethod().Name);
            DebugLog.TraceDbg(myMethod);

            defaultTemplate = null;
            templateList.Clear();

            string templateDirPath = GetTemplateDirPath();
            try
            {
                if (!Directory.Exists(templateDirPath))
                {
                    Directory.CreateDirectory(templateDirPath);
                }
            }
            catch (Exception e)
            {
                DebugLog.TraceErr(String.Format("{0} Exception, {1}", myMethod, e.ToString()));
                return false;
            }

            // デフォルトテンプレートの読込
            Template template = new Template();
            if (!template.LoadTemplate(new MemoryStream(Properties.Resources.DefaultTemplate)))
            {
                DebugLog.TraceErr(String.Format("{0} Failed to load default template", myMethod));
                return false;
            }
            template.isDefault = true;
            defaultTemplate = template;

            // 保存済みテンプレートの読込 : 読めないファイルは読み飛ばす
            foreach (string filePath in Directory.GetFiles(templateDirPath, "*" + TEMPLATE_EXTENSION))
            {
                template = new Template();
                template.filePath = filePath;
                if (!template.LoadTemplate())
                {
                    DebugLog.TraceErr(String.Format("{0} Skip {1}", myMethod, filePath));
                    continue;
                }
                templateList.Add(template);
            }
            SortTemplateList();

            return true;
        }

        public Template GetDefaultTemplate()
        {
            return defaultTemplate;
        }

        // タイトルでテンプレートを取得 : なければ null
        public Template GetTemplate(string title)
        {
            if (defaultTemplate != null && defaultTemplate.GetTitle() == title)
            {
                return defaultTemplate;
            }
            return templateList.Find(template => template.GetTitle() == title);
        }

        // デバイスのテンプレートタイトル一覧 : デフォルトが先頭
        public List<string> GetTemplateTitleList(string deviceName)
        {
            List<string> titleList = new List<string>();
            if (defaultTemplate != null)
            {
                titleList.Add(defaultTemplate.GetTitle());
            }
            foreach (Template template in templateList)
            {
                if (template.currentDevice == deviceName)
                {
                    titleList.Add(template.GetTitle());
                }
            }
            return titleList;
        }

        public string GetTemplateDirPath()
        {
            return Path.Combine(Application.StartupPath, TEMPLATE_DIRNAME);
        }

        // 保存済みテンプレートにタイトルがあるか
        public bool ContainTemplateTitle(string title)
        {
            return templateList.Exists(template => template.GetTitle() == title);
        }

        // 使用できないタイトルか
        public bool DisableSetTemplateTitle(string title)
        {
            if (title.Length <= 0)
            {
                return true;
            }
            if (title == Template.DEFAULT_TITLE || title == Localize.GetString("IDS_Curret_Device"))
            {
                return true;
            }
            if (title.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                return true;
            }
            return false;
        }

        // テンプレートの追加 : <フォルダ>/<タイトル>.xml に保存
        public bool AddTemplate(Template template, string title)
        {
            string myMethod = String.Format("({0}:{1})", className, MethodBase.GetCurrentMethod().Name);
            DebugLog.TraceDbg(String.Format("{0} {1}", myMethod, title));

            Template newTemplate = new Template();
            newTemplate.CopyTemplate(template);
            newTemplate.isDefault = false;
            newTemplate.filePath = Path.Combine(GetTemplateDirPath(), title + TEMPLATE_EXTENSION);
            if (!newTemplate.SaveTemplate())
            {
                DebugLog.TraceErr(String.Format("{0} Failed to save template", myMethod));
                return false;
            }

            templateList.Add(newTemplate);
            SortTemplateList();
            return true;
        }

        // 作業中テンプレートで同じタイトルのテンプレートを上書き
        public bool OverWriteTemplate(Template template)
        {
            string myMethod = String.Format("({0}:{1})", className, MethodBase.GetCurrentMethod().Name);
            DebugLog.TraceDbg(myMethod);

            Template savedTemplate = GetTemplate(template.GetTitle());
            if (savedTemplate == null || savedTemplate.isDefault)
            {
                DebugLog.TraceErr(String.Format("{0} Not found template {1}", myMethod, template.GetTitle()));
                return false;
            }

            Template newTemplate = new Template();
            newTemplate.CopyTemplate(template);
            newTemplate.filePath = savedTemplate.filePath;
            if (!newTemplate.SaveTemplate())
            {
                DebugLog.TraceErr(String.Format("{0} Failed to save template", myMethod));
                return false;
            }

            savedTemplate.CopyTemplate(newTemplate);
            return true;
        }

        // テンプレートの削除 : ファイルとリスト
        public bool RemoveTemplate(string title)
        {
            string myMethod = String.Format("({0}:{1})", className, MethodBase.GetCurrentMethod().Name);
            DebugLog.TraceDbg(String.Format("{0} {1}", myMethod, title));

            Template template = GetTemplate(title);
            if (template == null || template.isDefault)
            {
                return false;
            }

            try
            {
                File.Delete(template.filePath);
            }
            catch (Exception e)
            {
                DebugLog.TraceErr(String.Format("{0} Exception, {1}", myMethod, e.ToString()));
                return false;
            }

            templateList.Remove(template);
            return true;
        }

        private void SortTemplateList()
        {
            templateList.Sort((a, b) => String.Compare(a.GetTitle(), b.GetTitle(), StringComparison.CurrentCultureIgnoreCase));
        }
    }
}
