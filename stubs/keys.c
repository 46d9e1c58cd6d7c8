/*
 * keys.c - part of the Linux stand-in for the Windows API functions that FTSWTool imports
 * (user32, kernel32, hid, setupapi) and for the foot-switch pedal. This file: the one US
 * keyboard layout table (X keycode under evdev, set-1 scan code, Windows virtual key,
 * characters) and the user32 calls served from it alone: GetKeyboardLayout, MapVirtualKey,
 * MapVirtualKeyEx, ToUnicodeEx. The keyboard hook and GetAsyncKeyState (x11.c) use the same
 * table.
 */
#include <errno.h>
#include <linux/input-event-codes.h>
#include <string.h>

#include "winapi_stub.h"

/* X keycode of a Linux input key under the evdev rules: +8. For the main block the Linux code
 * is the set-1 scan code, so X keycode = scan + 8. */
#define XK(k) (KEY_##k + 8)

/* Virtual keys that need a name here. */
enum {
    VK_BACK = 0x08, VK_TAB = 0x09, VK_CLEAR = 0x0C, VK_RETURN = 0x0D, VK_SHIFT = 0x10,
    VK_CONTROL = 0x11, VK_MENU = 0x12, VK_PAUSE = 0x13, VK_CAPITAL = 0x14, VK_ESCAPE = 0x1B,
    VK_SPACE = 0x20, VK_PRIOR = 0x21, VK_NEXT = 0x22, VK_END = 0x23, VK_HOME = 0x24,
    VK_LEFT = 0x25, VK_UP = 0x26, VK_RIGHT = 0x27, VK_DOWN = 0x28, VK_SNAPSHOT = 0x2C,
    VK_INSERT = 0x2D, VK_DELETE = 0x2E, VK_LWIN = 0x5B, VK_RWIN = 0x5C, VK_APPS = 0x5D,
    VK_NUMPAD0 = 0x60, VK_MULTIPLY = 0x6A, VK_ADD = 0x6B, VK_SUBTRACT = 0x6D, VK_DECIMAL = 0x6E,
    VK_DIVIDE = 0x6F, VK_F1 = 0x70, VK_F11 = 0x7A, VK_F12 = 0x7B, VK_F13 = 0x7C, VK_NUMLOCK = 0x90,
    VK_SCROLL = 0x91, VK_LSHIFT = 0xA0, VK_RSHIFT = 0xA1, VK_LCONTROL = 0xA2, VK_RCONTROL = 0xA3,
    VK_LMENU = 0xA4, VK_RMENU = 0xA5, VK_BROWSER_BACK = 0xA6, VK_BROWSER_FORWARD = 0xA7,
    VK_BROWSER_REFRESH = 0xA8, VK_BROWSER_STOP = 0xA9, VK_BROWSER_SEARCH = 0xAA,
    VK_BROWSER_FAVORITES = 0xAB, VK_BROWSER_HOME = 0xAC, VK_VOLUME_MUTE = 0xAD,
    VK_VOLUME_DOWN = 0xAE, VK_VOLUME_UP = 0xAF, VK_MEDIA_NEXT_TRACK = 0xB0,
    VK_MEDIA_PREV_TRACK = 0xB1, VK_MEDIA_STOP = 0xB2, VK_MEDIA_PLAY_PAUSE = 0xB3,
    VK_LAUNCH_MAIL = 0xB4, VK_LAUNCH_MEDIA_SELECT = 0xB5, VK_LAUNCH_APP1 = 0xB6,
    VK_LAUNCH_APP2 = 0xB7, VK_OEM_1 = 0xBA, VK_OEM_PLUS = 0xBB, VK_OEM_COMMA = 0xBC,
    VK_OEM_MINUS = 0xBD, VK_OEM_PERIOD = 0xBE, VK_OEM_2 = 0xBF, VK_OEM_3 = 0xC0,
    VK_ABNT_C1 = 0xC1, VK_OEM_4 = 0xDB, VK_OEM_5 = 0xDC, VK_OEM_6 = 0xDD, VK_OEM_7 = 0xDE,
    VK_OEM_102 = 0xE2,
};

#define LETTER(k, scan) {XK(k), scan, 0, #k[0], 0, #k[0] - 'A' + 'a', #k[0]}

/*
 * Order matters for the reverse look-ups, which take the first match: main block, then the
 * extended keys (so VK_HOME etc. map to the navigation cluster's E0 scan codes), then the keypad
 * (whose base VKs are the navigation ones, as in Windows: NumLock on gives numvk).
 */
const struct key key_table[] = {
    /* xkeycode, scan, extended, vk, numvk, char, shifted char */
    {XK(ESC), 0x01, 0, VK_ESCAPE, 0, 0x1B, 0x1B},
    {XK(1), 0x02, 0, '1', 0, '1', '!'},
    {XK(2), 0x03, 0, '2', 0, '2', '@'},
    {XK(3), 0x04, 0, '3', 0, '3', '#'},
    {XK(4), 0x05, 0, '4', 0, '4', '$'},
    {XK(5), 0x06, 0, '5', 0, '5', '%'},
    {XK(6), 0x07, 0, '6', 0, '6', '^'},
    {XK(7), 0x08, 0, '7', 0, '7', '&'},
    {XK(8), 0x09, 0, '8', 0, '8', '*'},
    {XK(9), 0x0A, 0, '9', 0, '9', '('},
    {XK(0), 0x0B, 0, '0', 0, '0', ')'},
    {XK(MINUS), 0x0C, 0, VK_OEM_MINUS, 0, '-', '_'},
    {XK(EQUAL), 0x0D, 0, VK_OEM_PLUS, 0, '=', '+'},
    {XK(BACKSPACE), 0x0E, 0, VK_BACK, 0, 0x08, 0x08},
    {XK(TAB), 0x0F, 0, VK_TAB, 0, '\t', '\t'},
    LETTER(Q, 0x10), LETTER(W, 0x11), LETTER(E, 0x12), LETTER(R, 0x13), LETTER(T, 0x14),
    LETTER(Y, 0x15), LETTER(U, 0x16), LETTER(I, 0x17), LETTER(O, 0x18), LETTER(P, 0x19),
    {XK(LEFTBRACE), 0x1A, 0, VK_OEM_4, 0, '[', '{'},
    {XK(RIGHTBRACE), 0x1B, 0, VK_OEM_6, 0, ']', '}'},
    {XK(ENTER), 0x1C, 0, VK_RETURN, 0, '\r', '\r'},
    {XK(LEFTCTRL), 0x1D, 0, VK_LCONTROL, 0, 0, 0},
    LETTER(A, 0x1E), LETTER(S, 0x1F), LETTER(D, 0x20), LETTER(F, 0x21), LETTER(G, 0x22),
    LETTER(H, 0x23), LETTER(J, 0x24), LETTER(K, 0x25), LETTER(L, 0x26),
    {XK(SEMICOLON), 0x27, 0, VK_OEM_1, 0, ';', ':'},
    {XK(APOSTROPHE), 0x28, 0, VK_OEM_7, 0, '\'', '"'},
    {XK(GRAVE), 0x29, 0, VK_OEM_3, 0, '`', '~'},
    {XK(LEFTSHIFT), 0x2A, 0, VK_LSHIFT, 0, 0, 0},
    {XK(BACKSLASH), 0x2B, 0, VK_OEM_5, 0, '\\', '|'},
    LETTER(Z, 0x2C), LETTER(X, 0x2D), LETTER(C, 0x2E), LETTER(V, 0x2F), LETTER(B, 0x30),
    LETTER(N, 0x31), LETTER(M, 0x32),
    {XK(COMMA), 0x33, 0, VK_OEM_COMMA, 0, ',', '<'},
    {XK(DOT), 0x34, 0, VK_OEM_PERIOD, 0, '.', '>'},
    {XK(SLASH), 0x35, 0, VK_OEM_2, 0, '/', '?'},
    {XK(RIGHTSHIFT), 0x36, 0, VK_RSHIFT, 0, 0, 0},
    {XK(KPASTERISK), 0x37, 0, VK_MULTIPLY, 0, '*', '*'},
    {XK(LEFTALT), 0x38, 0, VK_LMENU, 0, 0, 0},
    {XK(SPACE), 0x39, 0, VK_SPACE, 0, ' ', ' '},
    {XK(CAPSLOCK), 0x3A, 0, VK_CAPITAL, 0, 0, 0},
    {XK(F1), 0x3B, 0, VK_F1 + 0, 0, 0, 0},
    {XK(F2), 0x3C, 0, VK_F1 + 1, 0, 0, 0},
    {XK(F3), 0x3D, 0, VK_F1 + 2, 0, 0, 0},
    {XK(F4), 0x3E, 0, VK_F1 + 3, 0, 0, 0},
    {XK(F5), 0x3F, 0, VK_F1 + 4, 0, 0, 0},
    {XK(F6), 0x40, 0, VK_F1 + 5, 0, 0, 0},
    {XK(F7), 0x41, 0, VK_F1 + 6, 0, 0, 0},
    {XK(F8), 0x42, 0, VK_F1 + 7, 0, 0, 0},
    {XK(F9), 0x43, 0, VK_F1 + 8, 0, 0, 0},
    {XK(F10), 0x44, 0, VK_F1 + 9, 0, 0, 0},
    /* NumLock is flagged extended in the hook (see x11.c) but maps from plain 0x45, and comes
     * before Pause, which shares the scan code. */
    {XK(NUMLOCK), 0x45, 0, VK_NUMLOCK, 0, 0, 0},
    {XK(SCROLLLOCK), 0x46, 0, VK_SCROLL, 0, 0, 0},
    {XK(KPMINUS), 0x4A, 0, VK_SUBTRACT, 0, '-', '-'},
    {XK(KPPLUS), 0x4E, 0, VK_ADD, 0, '+', '+'},
    {XK(102ND), 0x56, 0, VK_OEM_102, 0, '\\', '|'},
    {XK(F11), 0x57, 0, VK_F11, 0, 0, 0},
    {XK(F12), 0x58, 0, VK_F12, 0, 0, 0},
    {XK(F13), 0x64, 0, VK_F13 + 0, 0, 0, 0},
    {XK(F14), 0x65, 0, VK_F13 + 1, 0, 0, 0},
    {XK(F15), 0x66, 0, VK_F13 + 2, 0, 0, 0},
    {XK(F16), 0x67, 0, VK_F13 + 3, 0, 0, 0},
    {XK(F17), 0x68, 0, VK_F13 + 4, 0, 0, 0},
    {XK(F18), 0x69, 0, VK_F13 + 5, 0, 0, 0},
    {XK(F19), 0x6A, 0, VK_F13 + 6, 0, 0, 0},
    {XK(F20), 0x6B, 0, VK_F13 + 7, 0, 0, 0},
    {XK(F21), 0x6C, 0, VK_F13 + 8, 0, 0, 0},
    {XK(F22), 0x6D, 0, VK_F13 + 9, 0, 0, 0},
    {XK(F23), 0x6E, 0, VK_F13 + 10, 0, 0, 0},
    {XK(RO), 0x73, 0, VK_ABNT_C1, 0, 0, 0},
    {XK(F24), 0x76, 0, VK_F13 + 11, 0, 0, 0},
    /* KEY_YEN (scan 0x7D) has no key on the US layout: left out. */

    /* Extended (E0) keys. */
    {XK(KPENTER), 0x1C, 1, VK_RETURN, 0, '\r', '\r'},
    {XK(RIGHTCTRL), 0x1D, 1, VK_RCONTROL, 0, 0, 0},
    {XK(KPSLASH), 0x35, 1, VK_DIVIDE, 0, '/', '/'},
    {XK(SYSRQ), 0x37, 1, VK_SNAPSHOT, 0, 0, 0},
    {XK(RIGHTALT), 0x38, 1, VK_RMENU, 0, 0, 0},
    {XK(HOME), 0x47, 1, VK_HOME, 0, 0, 0},
    {XK(UP), 0x48, 1, VK_UP, 0, 0, 0},
    {XK(PAGEUP), 0x49, 1, VK_PRIOR, 0, 0, 0},
    {XK(LEFT), 0x4B, 1, VK_LEFT, 0, 0, 0},
    {XK(RIGHT), 0x4D, 1, VK_RIGHT, 0, 0, 0},
    {XK(END), 0x4F, 1, VK_END, 0, 0, 0},
    {XK(DOWN), 0x50, 1, VK_DOWN, 0, 0, 0},
    {XK(PAGEDOWN), 0x51, 1, VK_NEXT, 0, 0, 0},
    {XK(INSERT), 0x52, 1, VK_INSERT, 0, 0, 0},
    {XK(DELETE), 0x53, 1, VK_DELETE, 0, 0, 0},
    {XK(LEFTMETA), 0x5B, 1, VK_LWIN, 0, 0, 0},
    {XK(RIGHTMETA), 0x5C, 1, VK_RWIN, 0, 0, 0},
    {XK(COMPOSE), 0x5D, 1, VK_APPS, 0, 0, 0},
    {XK(MUTE), 0x20, 1, VK_VOLUME_MUTE, 0, 0, 0},
    {XK(VOLUMEDOWN), 0x2E, 1, VK_VOLUME_DOWN, 0, 0, 0},
    {XK(VOLUMEUP), 0x30, 1, VK_VOLUME_UP, 0, 0, 0},
    {XK(NEXTSONG), 0x19, 1, VK_MEDIA_NEXT_TRACK, 0, 0, 0},
    {XK(PREVIOUSSONG), 0x10, 1, VK_MEDIA_PREV_TRACK, 0, 0, 0},
    {XK(STOPCD), 0x24, 1, VK_MEDIA_STOP, 0, 0, 0},
    {XK(PLAYPAUSE), 0x22, 1, VK_MEDIA_PLAY_PAUSE, 0, 0, 0},
    {XK(MAIL), 0x6C, 1, VK_LAUNCH_MAIL, 0, 0, 0},
    {XK(MEDIA), 0x6D, 1, VK_LAUNCH_MEDIA_SELECT, 0, 0, 0},
    {XK(COMPUTER), 0x6B, 1, VK_LAUNCH_APP1, 0, 0, 0},
    {XK(CALC), 0x21, 1, VK_LAUNCH_APP2, 0, 0, 0},
    {XK(SEARCH), 0x65, 1, VK_BROWSER_SEARCH, 0, 0, 0},
    {XK(HOMEPAGE), 0x32, 1, VK_BROWSER_HOME, 0, 0, 0},
    {XK(BACK), 0x6A, 1, VK_BROWSER_BACK, 0, 0, 0},
    {XK(FORWARD), 0x69, 1, VK_BROWSER_FORWARD, 0, 0, 0},
    {XK(STOP), 0x68, 1, VK_BROWSER_STOP, 0, 0, 0},
    {XK(REFRESH), 0x67, 1, VK_BROWSER_REFRESH, 0, 0, 0},
    {XK(BOOKMARKS), 0x66, 1, VK_BROWSER_FAVORITES, 0, 0, 0},

    /* Pause: scan 0x45 in the hook, like NumLock; listed after it. */
    {XK(PAUSE), 0x45, 0, VK_PAUSE, 0, 0, 0},

    /* Keypad: base VK without NumLock, numvk and the character with NumLock. */
    {XK(KP7), 0x47, 0, VK_HOME, VK_NUMPAD0 + 7, '7', '7'},
    {XK(KP8), 0x48, 0, VK_UP, VK_NUMPAD0 + 8, '8', '8'},
    {XK(KP9), 0x49, 0, VK_PRIOR, VK_NUMPAD0 + 9, '9', '9'},
    {XK(KP4), 0x4B, 0, VK_LEFT, VK_NUMPAD0 + 4, '4', '4'},
    {XK(KP5), 0x4C, 0, VK_CLEAR, VK_NUMPAD0 + 5, '5', '5'},
    {XK(KP6), 0x4D, 0, VK_RIGHT, VK_NUMPAD0 + 6, '6', '6'},
    {XK(KP1), 0x4F, 0, VK_END, VK_NUMPAD0 + 1, '1', '1'},
    {XK(KP2), 0x50, 0, VK_DOWN, VK_NUMPAD0 + 2, '2', '2'},
    {XK(KP3), 0x51, 0, VK_NEXT, VK_NUMPAD0 + 3, '3', '3'},
    {XK(KP0), 0x52, 0, VK_INSERT, VK_NUMPAD0 + 0, '0', '0'},
    {XK(KPDOT), 0x53, 0, VK_DELETE, VK_DECIMAL, '.', '.'},
};
const size_t key_count = sizeof key_table / sizeof key_table[0];

const struct key *key_by_xkeycode(unsigned xkeycode)
{
    for (size_t i = 0; i < key_count; i++)
        if (key_table[i].xkeycode == xkeycode)
            return &key_table[i];
    return NULL;
}

static const struct key *key_by_scan(UINT code)
{
    unsigned prefix = (code >> 8) & 0xFF, scan = code & 0xFF;
    int extended = prefix == 0xE0 || prefix == 0xE1;
    for (size_t i = 0; i < key_count; i++)
        if (key_table[i].scan == scan && key_table[i].extended == extended)
            return &key_table[i];
    return NULL;
}

/* Generic VKs (Shift, Ctrl, Alt) stand for the left key. */
static const struct key *key_by_vk(UINT vk)
{
    if (vk == VK_SHIFT) vk = VK_LSHIFT;
    else if (vk == VK_CONTROL) vk = VK_LCONTROL;
    else if (vk == VK_MENU) vk = VK_LMENU;
    for (size_t i = 0; i < key_count; i++)
        if (key_table[i].vk == vk || key_table[i].numvk == vk)
            return &key_table[i];
    return NULL;
}

static UINT generic_vk(UINT vk)
{
    switch (vk) {
    case VK_LSHIFT: case VK_RSHIFT: return VK_SHIFT;
    case VK_LCONTROL: case VK_RCONTROL: return VK_CONTROL;
    case VK_LMENU: case VK_RMENU: return VK_MENU;
    default: return vk;
    }
}

/* The character of vk with the given modifiers (0: none). */
static WCHAR key_char(UINT vk, int shift, int caps, int ctrl, int alt)
{
    const struct key *k = NULL;
    for (size_t i = 0; i < key_count && !k; i++) {
        if (key_table[i].numvk == vk || (key_table[i].vk == vk && !key_table[i].numvk))
            k = &key_table[i];
    }
    if (!k || !k->ch)
        return 0;
    int letter = vk >= 'A' && vk <= 'Z';
    if (ctrl && alt)
        return 0; /* AltGr: nothing on the US layout */
    if (ctrl) {
        if (letter) return (WCHAR)(vk - 'A' + 1);
        switch (vk) {
        case VK_OEM_4: return 0x1B;
        case VK_OEM_5: case VK_OEM_102: return 0x1C;
        case VK_OEM_6: return 0x1D;
        case '6': return shift ? 0x1E : 0;
        case VK_OEM_MINUS: return shift ? 0x1F : 0;
        case VK_BACK: return 0x7F;
        case VK_RETURN: return 0x0A;
        case VK_SPACE: case VK_ESCAPE: return k->ch;
        default: return 0;
        }
    }
    if (letter)
        return (shift != caps) ? k->shift_ch : k->ch;
    return shift ? k->shift_ch : k->ch;
}

EXPORT HKL GetKeyboardLayout(DWORD thread)
{
    (void)thread;
    return (HKL)(uintptr_t)0x04090409; /* en-US */
}

/* Map types: 0 VK->scan, 1 scan->VK, 2 VK->char, 3 scan->VK (left/right), 4 VK->scan (E0xx). */
EXPORT UINT MapVirtualKeyEx(UINT code, UINT map_type, HKL layout)
{
    const struct key *k;
    (void)layout; /* one layout: US */
    switch (map_type) {
    case 0:
    case 4:
        k = key_by_vk(code);
        if (!k)
            return 0;
        return (map_type == 4 && k->extended) ? 0xE000u | k->scan : k->scan;
    case 1:
    case 3:
        k = key_by_scan(code);
        if (!k)
            return 0;
        return map_type == 1 ? generic_vk(k->vk) : k->vk;
    case 2: {
        WCHAR c = key_char(code, 0, 0, 0, 0);
        return (c >= 'a' && c <= 'z') ? (UINT)(c - 'a' + 'A') : c; /* letters come uppercase */
    }
    default:
        return 0;
    }
}

EXPORT UINT MapVirtualKey(UINT code, UINT map_type)
{
    return MapVirtualKeyEx(code, map_type, GetKeyboardLayout(0));
}

/*
 * The character(s) vk gives with the key state (256 bytes, 0x80 = down, 0x01 = toggled) on the
 * US layout: letters lowercase without Shift/CapsLock, digits, punctuation, control characters
 * with Ctrl. Returns the count written (0: none); no dead keys on this layout.
 */
EXPORT int ToUnicodeEx(UINT vk, UINT scan, const uint8_t *state, WCHAR *buf, int cch, UINT flags, HKL layout)
{
    (void)scan; (void)flags; (void)layout;
#define DOWN(v) (state && (state[v] & 0x80))
    int shift = DOWN(VK_SHIFT) || DOWN(VK_LSHIFT) || DOWN(VK_RSHIFT);
    int ctrl = DOWN(VK_CONTROL) || DOWN(VK_LCONTROL) || DOWN(VK_RCONTROL);
    int alt = DOWN(VK_MENU) || DOWN(VK_LMENU) || DOWN(VK_RMENU);
    int caps = state && (state[VK_CAPITAL] & 0x01);
#undef DOWN
    WCHAR c = key_char(vk & 0xFF, shift, caps, ctrl, alt);
    if (!c || !buf || cch < 1)
        return 0;
    buf[0] = c;
    if (cch > 1)
        buf[1] = 0;
    return 1;
}
