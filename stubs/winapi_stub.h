/*
 * winapi_stub.h - internal header of the Linux stand-in for the Windows API functions that
 * FTSWTool imports from user32.dll, kernel32.dll, hid.dll and setupapi.dll, and for the
 * foot-switch pedal itself (files in $FTSW_PEDAL_DIR). Only the functions marked EXPORT are
 * visible outside the library; the rest is shared between the stub's source files.
 */
#ifndef WINAPI_STUB_H
#define WINAPI_STUB_H

#include <stddef.h>
#include <stdint.h>
#include <pthread.h>
#include <uchar.h>

#define EXPORT __attribute__((visibility("default")))

/* Windows types, x86_64 sizes. */
typedef int BOOL;
typedef uint32_t DWORD;
typedef uint16_t WORD;
typedef uint16_t USHORT;
typedef uint32_t UINT;
typedef intptr_t LONG_PTR;
typedef uintptr_t ULONG_PTR;
typedef LONG_PTR LRESULT;
typedef ULONG_PTR WPARAM;
typedef LONG_PTR LPARAM;
typedef void *HANDLE;
typedef void *HWND;
typedef void *HHOOK;
typedef void *HMODULE;
typedef void *HKL;
typedef void *HDEVINFO;
typedef char16_t WCHAR;

#define TRUE 1
#define FALSE 0
#define INVALID_HANDLE_VALUE ((HANDLE)(intptr_t)-1)
#define INFINITE 0xFFFFFFFFu

/* Win32 error codes (what Marshal.GetLastWin32Error sees through errno). */
#define ERROR_SUCCESS 0
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_ACCESS_DENIED 5
#define ERROR_INVALID_HANDLE 6
#define ERROR_NOT_ENOUGH_MEMORY 8
#define ERROR_INVALID_DATA 13
#define ERROR_NOT_SUPPORTED 50
#define ERROR_INVALID_PARAMETER 87
#define ERROR_INSUFFICIENT_BUFFER 122
#define ERROR_MOD_NOT_FOUND 126
#define ERROR_ALREADY_EXISTS 183
#define ERROR_NO_MORE_ITEMS 259
#define ERROR_OPERATION_ABORTED 995
#define ERROR_IO_INCOMPLETE 996
#define ERROR_IO_PENDING 997
#define ERROR_DEVICE_NOT_CONNECTED 1167
#define ERROR_INVALID_WINDOW_HANDLE 1400
#define ERROR_INVALID_HOOK_HANDLE 1404
#define ERROR_INVALID_HOOK_FILTER 1426
#define ERROR_INVALID_FILTER_PROC 1427
#define ERROR_GLOBAL_ONLY_HOOK 1429
#define ERROR_INVALID_USER_BUFFER 1784

/* NTSTATUS values kept in OVERLAPPED.Internal, as Windows does. */
#define STATUS_SUCCESS 0x00000000u
#define STATUS_PENDING 0x00000103u
#define STATUS_DEVICE_NOT_CONNECTED 0xC000009Du
#define STATUS_CANCELLED 0xC0000120u
#define STATUS_INVALID_BUFFER_SIZE 0xC0000206u

typedef struct {
    uint32_t Data1;
    uint16_t Data2;
    uint16_t Data3;
    uint8_t Data4[8];
} GUID;

/* Same layout as System.Threading.NativeOverlapped on x86_64 (32 bytes). */
typedef struct {
    ULONG_PTR Internal;
    ULONG_PTR InternalHigh;
    DWORD Offset;
    DWORD OffsetHigh;
    HANDLE hEvent;
} OVERLAPPED;

/* ---- handle table (handles.c) ---- */
enum obj_kind { OBJ_EVENT = 1, OBJ_MUTEX, OBJ_FILE, OBJ_DEVINFO, OBJ_HOOK, OBJ_NOTIFY };

struct obj {
    struct obj *next;
    uintptr_t handle;
    enum obj_kind kind;
    int refs;
    void (*destroy)(struct obj *);
};

/* Registers o (refs = 1, owned by the table) and returns its handle. */
HANDLE obj_register(struct obj *o, enum obj_kind kind, void (*destroy)(struct obj *));
/* Looks a handle up, adding a reference; NULL when unknown or of another kind (kind 0: any). */
struct obj *obj_get(HANDLE h, enum obj_kind kind);
void obj_put(struct obj *o);
/* Removes the handle from the table and drops the table's reference. FALSE if unknown. */
BOOL obj_close(HANDLE h, enum obj_kind kind);

/* Events (also signalled by the pedal's I/O completion). */
void event_set(HANDLE h);
void event_reset(HANDLE h);

/* UTF-16 <-> UTF-8. The results are malloc'ed. */
char *utf16_to_utf8(const WCHAR *s);
WCHAR *utf8_to_utf16(const char *s, size_t *units);

/* errno helpers: every SetLastError function ends through these. */
#define RETURN_ERR(code, value) do { errno = (code); return (value); } while (0)
#define RETURN_OK(value) do { errno = 0; return (value); } while (0)

/* ---- the pedal (pedal.c) ---- */
/* Absolute path of $FTSW_PEDAL_DIR, or NULL (no pedals). malloc'ed. */
char *pedal_dir(void);
/* True when name is VVVV_PPPP or VVVV_PPPP_anything; fills the ids. */
int pedal_parse_name(const char *name, uint16_t *vendor, uint16_t *product);

/* ---- user32 (x11.c) ---- */
BOOL post_message(HWND hwnd, UINT msg, WPARAM wparam, LPARAM lparam, int *error);

/* ---- keys (keys.c) ---- */
struct key {
    uint8_t xkeycode;   /* X keycode under evdev */
    uint8_t scan;       /* set-1 scan code without the E0 prefix */
    uint8_t extended;   /* E0 prefix: LLKHF_EXTENDED in the hook, 0xE0xx for MapVirtualKeyEx */
    uint8_t vk;         /* virtual key, left/right told apart */
    uint8_t numvk;      /* keypad keys: the VK with NumLock on */
    char16_t ch;        /* US layout: character without Shift (0: none) */
    char16_t shift_ch;  /* with Shift */
};
const struct key *key_by_xkeycode(unsigned xkeycode);
extern const struct key key_table[];
extern const size_t key_count;

#endif
