namespace FTSWTool
{
    /// <summary>
    /// Window messages, HID usage pages and the modifier bits of a shortcut. The modifier bits
    /// are the same as FootSwitch.MODIFIERKEYS_*.
    /// </summary>
    static class Common
    {
        /// <summary>
        /// Windows message numbers. WM_DEVICECHANGE with DBT_DEVICEARRIVAL in wParam signals that a
        /// device has arrived.
        /// </summary>
        public const int WM_DEVICECHANGE = 0x0219;
        public const int DBT_DEVICEARRIVAL = 0x8000;
        public const int WM_KEYDOWN = 0x0100;
        public const int WM_KEYUP = 0x0101;

        /// <summary>
        /// HID usage pages stored in TemplateShortCut.page: 0x07 for keyboard keys, 0x0C for
        /// consumer controls.
        /// </summary>
        public const byte USAGEPAGE_KBD = 0x07;
        public const byte USAGEPAGE_CONSUMER = 0x0C;

        /// <summary>
        /// Taken straight from FootSwitch, so a shortcut's modifier byte means the same bits here
        /// and on the device. Combine them with OR.
        /// </summary>
        public const byte SHORTCUT_MODIFIER_CTRL_LEFT = FootSwitch.MODIFIERKEYS_LEFTCTRL;
        public const byte SHORTCUT_MODIFIER_SHIFT_LEFT = FootSwitch.MODIFIERKEYS_LEFTSHIFT;
        public const byte SHORTCUT_MODIFIER_ALT_LEFT = FootSwitch.MODIFIERKEYS_LEFTALT;
        public const byte SHORTCUT_MODIFIER_WIN_LEFT = FootSwitch.MODIFIERKEYS_LEFTGUI;
        public const byte SHORTCUT_MODIFIER_CTRL_RIGHT = FootSwitch.MODIFIERKEYS_RIGHTCTRL;
        public const byte SHORTCUT_MODIFIER_SHIFT_RIGHT = FootSwitch.MODIFIERKEYS_RIGHTSHIFT;
        public const byte SHORTCUT_MODIFIER_ALT_RIGHT = FootSwitch.MODIFIERKEYS_RIGHTALT;
        public const byte SHORTCUT_MODIFIER_WIN_RIGHT = FootSwitch.MODIFIERKEYS_RIGHTGUI;
    }
}
