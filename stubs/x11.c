/*
 * x11.c - part of the Linux stand-in for the Windows API functions that FTSWTool imports
 * (user32, kernel32, hid, setupapi) and for the foot-switch pedal. This file: the user32 calls
 * that need the X server ($DISPLAY) - PostMessage, GetAsyncKeyState and the low-level keyboard
 * hook (SetWindowsHookEx, UnhookWindowsHookEx, CallNextHookEx).
 *
 * PostMessage sends what Mono's X11 Windows.Forms driver takes for a posted message: a
 * ClientMessage, format 32, type _SWF_PostMessageAtom, window = hWnd, data.l = {hWnd, msg,
 * wParam, lParam}; the driver hands it to the form's WndProc.
 */
#define _GNU_SOURCE
#include <errno.h>
#include <poll.h>
#include <stdlib.h>
#include <string.h>
#include <X11/XKBlib.h>
#include <X11/Xlib.h>
#include <X11/extensions/XInput2.h>

#include "winapi_stub.h"

/* ------------------------------------------------------------------ our X connections */

/* One connection for PostMessage and GetAsyncKeyState, used under x_lock; each hook has its
 * own, used by its thread only. */
static pthread_mutex_t x_lock = PTHREAD_MUTEX_INITIALIZER;
static Display *x_dpy;
static int x_open_failed;
static Atom post_atom;
static int x_error; /* last X error on x_dpy, read after XSync under x_lock */

#define MAX_OWN_DISPLAYS 16
static Display *own_displays[MAX_OWN_DISPLAYS];
static XErrorHandler prev_error_handler; /* atomic */

__attribute__((constructor)) static void x11_init(void)
{
    XInitThreads();
}

/* Errors on our own connections are recorded (e.g. BadWindow for a stale hWnd) instead of
 * ending the process; errors on anyone else's (Mono's) go to the handler that was there. */
static int on_x_error(Display *d, XErrorEvent *e)
{
    XErrorHandler prev = __atomic_load_n(&prev_error_handler, __ATOMIC_ACQUIRE);
    for (int i = 0; i < MAX_OWN_DISPLAYS; i++) {
        if (__atomic_load_n(&own_displays[i], __ATOMIC_ACQUIRE) == d) {
            if (d == x_dpy)
                x_error = e->error_code;
            return 0;
        }
    }
    return prev ? prev(d, e) : 0;
}

/* Puts on_x_error first in line again: Mono's Forms driver sets its own handler when it starts,
 * possibly after us; that one becomes the handler on_x_error passes other errors on to. */
static void ensure_handler(void)
{
    XErrorHandler cur = XSetErrorHandler(on_x_error);
    if (cur != on_x_error)
        __atomic_store_n(&prev_error_handler, cur, __ATOMIC_RELEASE);
}

static Display *open_own_display(void)
{
    Display *d = XOpenDisplay(NULL);
    if (!d)
        return NULL;
    ensure_handler();
    for (int i = 0; i < MAX_OWN_DISPLAYS; i++) {
        Display *expected = NULL;
        if (__atomic_compare_exchange_n(&own_displays[i], &expected, d, 0, __ATOMIC_ACQ_REL, __ATOMIC_ACQUIRE))
            return d;
    }
    XCloseDisplay(d); /* too many hooks at once */
    return NULL;
}

static void close_own_display(Display *d)
{
    XCloseDisplay(d);
    for (int i = 0; i < MAX_OWN_DISPLAYS; i++) {
        Display *expected = d;
        if (__atomic_compare_exchange_n(&own_displays[i], &expected, NULL, 0, __ATOMIC_ACQ_REL, __ATOMIC_ACQUIRE))
            break;
    }
}

/* Called with x_lock held. NULL when there is no X server. */
static Display *shared_display(void)
{
    if (!x_dpy && !x_open_failed) {
        x_dpy = open_own_display();
        if (x_dpy)
            post_atom = XInternAtom(x_dpy, "_SWF_PostMessageAtom", False);
        else
            x_open_failed = 1;
    }
    return x_dpy;
}

/* ------------------------------------------------------------------ PostMessage */

BOOL post_message(HWND hwnd, UINT msg, WPARAM wparam, LPARAM lparam, int *error)
{
    XEvent ev;
    Display *d;
    int err;
    if (!hwnd) {
        *error = ERROR_INVALID_WINDOW_HANDLE; /* no thread message queues here */
        return FALSE;
    }
    pthread_mutex_lock(&x_lock);
    d = shared_display();
    if (!d) {
        pthread_mutex_unlock(&x_lock);
        *error = ERROR_INVALID_WINDOW_HANDLE; /* no X server: no windows */
        return FALSE;
    }
    memset(&ev, 0, sizeof ev);
    ev.xclient.type = ClientMessage;
    ev.xclient.display = d;
    ev.xclient.window = (Window)(uintptr_t)hwnd;
    ev.xclient.message_type = post_atom;
    ev.xclient.format = 32;
    ev.xclient.data.l[0] = (long)(uintptr_t)hwnd;
    ev.xclient.data.l[1] = (long)msg;
    ev.xclient.data.l[2] = (long)wparam;
    ev.xclient.data.l[3] = (long)lparam;
    ensure_handler();
    x_error = 0;
    XSendEvent(d, (Window)(uintptr_t)hwnd, False, NoEventMask, &ev);
    XSync(d, False); /* flushes, and a BadWindow shows up in x_error */
    err = x_error;
    pthread_mutex_unlock(&x_lock);
    if (err) {
        *error = ERROR_INVALID_WINDOW_HANDLE;
        return FALSE;
    }
    return TRUE;
}

EXPORT BOOL PostMessageW(HWND hwnd, UINT msg, WPARAM wparam, LPARAM lparam)
{
    int error = 0;
    if (!post_message(hwnd, msg, wparam, lparam, &error))
        RETURN_ERR(error, FALSE);
    RETURN_OK(TRUE);
}

/* ------------------------------------------------------------------ GetAsyncKeyState */

static int vk_matches(const struct key *k, int vk)
{
    switch (vk) {
    case 0x10: return k->vk == 0xA0 || k->vk == 0xA1; /* VK_SHIFT */
    case 0x11: return k->vk == 0xA2 || k->vk == 0xA3; /* VK_CONTROL */
    case 0x12: return k->vk == 0xA4 || k->vk == 0xA5; /* VK_MENU */
    default: return k->vk == vk || (k->numvk && k->numvk == vk);
    }
}

/* 0x8000 (a negative short) while the key is down; 0 when up or without an X server. */
EXPORT short GetAsyncKeyState(int vk)
{
    int down = 0;
    pthread_mutex_lock(&x_lock);
    Display *d = shared_display();
    if (d && (vk == 0x01 || vk == 0x02 || vk == 0x04)) { /* mouse buttons */
        Window root, child;
        int rx, ry, wx, wy;
        unsigned int mask = 0;
        XQueryPointer(d, DefaultRootWindow(d), &root, &child, &rx, &ry, &wx, &wy, &mask);
        down = (vk == 0x01 && (mask & Button1Mask)) || (vk == 0x02 && (mask & Button3Mask)) ||
               (vk == 0x04 && (mask & Button2Mask));
    } else if (d) {
        char keys[32];
        XQueryKeymap(d, keys);
        for (size_t i = 0; i < key_count && !down; i++) {
            unsigned kc = key_table[i].xkeycode;
            if (vk_matches(&key_table[i], vk) && (keys[kc / 8] & (1 << (kc % 8))))
                down = 1;
        }
    }
    pthread_mutex_unlock(&x_lock);
    return down ? (short)0x8000 : 0;
}

/* ------------------------------------------------------------------ low-level keyboard hook */

#define WH_KEYBOARD_LL 13
#define HC_ACTION 0
#define WM_KEYDOWN 0x0100
#define WM_KEYUP 0x0101
#define LLKHF_EXTENDED 0x01
#define LLKHF_ALTDOWN 0x20
#define LLKHF_UP 0x80

typedef struct {
    DWORD vkCode;
    DWORD scanCode;
    DWORD flags;
    DWORD time;
    ULONG_PTR dwExtraInfo;
} KBDLLHOOKSTRUCT;

_Static_assert(sizeof(KBDLLHOOKSTRUCT) == 24, "KBDLLHOOKSTRUCT layout");

typedef LRESULT (*HOOKPROC)(int code, WPARAM wparam, LPARAM lparam);

struct hook {
    struct obj obj;
    HOOKPROC proc;
    Display *dpy;
    int xi_opcode;
    Atom numlock_atom;
    int alt_down;
    pthread_t thread;
    int stop;         /* atomic */
    int self_destroy; /* unhooked from inside the hook procedure */
};

static void hook_dispatch(struct hook *h, XIRawEvent *re)
{
    const struct key *k = key_by_xkeycode((unsigned)re->detail);
    int up = re->evtype == XI_RawKeyRelease;
    KBDLLHOOKSTRUCT s;
    if (!k)
        return; /* no Windows key for this X keycode */
    memset(&s, 0, sizeof s);
    s.vkCode = k->vk;
    if (k->numvk) { /* keypad: the digit VKs while NumLock is on */
        Bool on = False;
        if (XkbGetNamedIndicator(h->dpy, h->numlock_atom, NULL, &on, NULL, NULL) && on)
            s.vkCode = k->numvk;
    }
    if (k->vk == 0xA4 || k->vk == 0xA5)
        h->alt_down = !up;
    s.scanCode = k->scan;
    s.flags = (k->extended || k->vk == 0x90 /* NumLock */ ? LLKHF_EXTENDED : 0) |
              (h->alt_down ? LLKHF_ALTDOWN : 0) | (up ? LLKHF_UP : 0);
    s.time = (DWORD)re->time;
    /* Under X a key can't be swallowed: the hook sees a copy of each key (XInput2 raw events)
     * while the focused window gets the key anyway, so the procedure's result is ignored. */
    h->proc(HC_ACTION, up ? WM_KEYUP : WM_KEYDOWN, (LPARAM)&s);
}

static void *hook_thread(void *arg)
{
    struct hook *h = arg;
    struct pollfd pfd = {ConnectionNumber(h->dpy), POLLIN, 0};
    while (!__atomic_load_n(&h->stop, __ATOMIC_ACQUIRE)) {
        while (!__atomic_load_n(&h->stop, __ATOMIC_ACQUIRE) && XPending(h->dpy)) {
            XEvent ev;
            XNextEvent(h->dpy, &ev);
            XGenericEventCookie *c = &ev.xcookie;
            if (c->type == GenericEvent && c->extension == h->xi_opcode && XGetEventData(h->dpy, c)) {
                if (c->evtype == XI_RawKeyPress || c->evtype == XI_RawKeyRelease)
                    hook_dispatch(h, c->data);
                XFreeEventData(h->dpy, c);
            }
        }
        poll(&pfd, 1, 50);
    }
    if (__atomic_load_n(&h->self_destroy, __ATOMIC_ACQUIRE)) {
        pthread_detach(pthread_self());
        close_own_display(h->dpy);
        free(h);
    }
    return NULL;
}

static void hook_destroy(struct obj *o)
{
    struct hook *h = (struct hook *)o;
    if (pthread_equal(pthread_self(), h->thread)) {
        /* UnhookWindowsHookEx from the hook procedure: the thread ends itself on return. */
        __atomic_store_n(&h->self_destroy, 1, __ATOMIC_RELEASE);
        __atomic_store_n(&h->stop, 1, __ATOMIC_RELEASE);
        return;
    }
    __atomic_store_n(&h->stop, 1, __ATOMIC_RELEASE);
    pthread_join(h->thread, NULL); /* after this the procedure is never called again */
    close_own_display(h->dpy);
    free(h);
}

/* WH_KEYBOARD_LL only: a thread reads XInput2 raw key events from the root window and calls
 * proc(HC_ACTION, WM_KEYDOWN/WM_KEYUP, &KBDLLHOOKSTRUCT) for each. */
EXPORT HHOOK SetWindowsHookExW(int id, HOOKPROC proc, HMODULE module, DWORD thread_id)
{
    int event, error, major = 2, minor = 0;
    unsigned char mask_bits[XIMaskLen(XI_LASTEVENT)];
    XIEventMask mask;
    struct hook *h;
    (void)module;
    if (id != WH_KEYBOARD_LL)
        RETURN_ERR(ERROR_INVALID_HOOK_FILTER, NULL);
    if (!proc)
        RETURN_ERR(ERROR_INVALID_FILTER_PROC, NULL);
    if (thread_id != 0)
        RETURN_ERR(ERROR_GLOBAL_ONLY_HOOK, NULL);
    h = calloc(1, sizeof *h);
    if (!h)
        RETURN_ERR(ERROR_NOT_ENOUGH_MEMORY, NULL);
    h->proc = proc;
    h->dpy = open_own_display();
    if (!h->dpy) {
        free(h);
        RETURN_ERR(ERROR_NOT_SUPPORTED, NULL); /* no X server */
    }
    if (!XQueryExtension(h->dpy, "XInputExtension", &h->xi_opcode, &event, &error) ||
        XIQueryVersion(h->dpy, &major, &minor) != Success) {
        close_own_display(h->dpy);
        free(h);
        RETURN_ERR(ERROR_NOT_SUPPORTED, NULL); /* no XInput2 */
    }
    memset(mask_bits, 0, sizeof mask_bits);
    XISetMask(mask_bits, XI_RawKeyPress);
    XISetMask(mask_bits, XI_RawKeyRelease);
    mask.deviceid = XIAllMasterDevices;
    mask.mask_len = sizeof mask_bits;
    mask.mask = mask_bits;
    XISelectEvents(h->dpy, DefaultRootWindow(h->dpy), &mask, 1);
    h->numlock_atom = XInternAtom(h->dpy, "Num Lock", False);
    XSync(h->dpy, False);
    if (pthread_create(&h->thread, NULL, hook_thread, h) != 0) {
        close_own_display(h->dpy);
        free(h);
        RETURN_ERR(ERROR_NOT_ENOUGH_MEMORY, NULL);
    }
    HHOOK hh = obj_register(&h->obj, OBJ_HOOK, hook_destroy);
    RETURN_OK(hh);
}

/* Stops the hook's thread; once this returns the procedure is not called again. */
EXPORT BOOL UnhookWindowsHookEx(HHOOK hook)
{
    if (!obj_close(hook, OBJ_HOOK))
        RETURN_ERR(ERROR_INVALID_HOOK_HANDLE, FALSE);
    RETURN_OK(TRUE);
}

/* There is no chain to pass the key on to (and nothing to swallow under X). */
EXPORT LRESULT CallNextHookEx(HHOOK hook, int code, WPARAM wparam, LPARAM lparam)
{
    (void)hook; (void)code; (void)wparam; (void)lparam;
    return 0;
}
