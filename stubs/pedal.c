/*
 * pedal.c - part of the Linux stand-in for the Windows API functions that FTSWTool imports
 * (user32, kernel32, hid, setupapi) and for the foot-switch pedal. This file: the stand-in
 * pedal and the calls that reach it - HID enumeration (HidD_GetHidGuid, HidD_GetAttributes,
 * SetupDiGetClassDevs, SetupDiEnumDeviceInterfaces, SetupDiGetDeviceInterfaceDetail,
 * SetupDiDestroyDeviceInfoList) and kernel32 file I/O on pedal handles (CreateFile, ReadFile,
 * WriteFile, GetOverlappedResult, CancelIo; CloseHandle is in handles.c).
 *
 * A connected pedal is a file in the folder named by $FTSW_PEDAL_DIR (no variable or no folder:
 * no pedals). Its name is VVVV_PPPP or VVVV_PPPP_anything, vendor and product id in hex
 * (07b4_0293 is an RS28H). Its contents are its stored settings, one key=value a line:
 *     serial=ABC123                          (absent: the file's name)
 *     usbmode=0x18
 *     button0=07 01 00 3a 00 00 00 00 00     (page type modifiers key1..key6, hex)
 * Lines starting with '#' are comments. An empty file, or a missing key, means factory
 * settings: usbmode 0x18, button N: page 07, type 01, no modifiers, key 0x3A+N (F1..F4).
 * Buttons 0-2 (product 0x0294, RS31H/N: 0-3); others are answered "ignored". Writes rewrite
 * the whole file in place, in the form above (comments are not kept). Deleting the file
 * unplugs the pedal: writes fail and pending or new reads fail with ERROR_DEVICE_NOT_CONNECTED.
 *
 * On the wire every report is 65 bytes, report ID 0 then the 64-byte body. Request body: [0]
 * command, [1] item, data from [11] (length) / [12]. Answer body: [4] 0x01 accepted or 0x02
 * ignored, [8] command, [9] item, data from [10]. Answers go to every open handle of the pedal,
 * as a HID device's input reports do (at most 32 queued per handle, oldest dropped).
 */
#define _GNU_SOURCE
#include <ctype.h>
#include <dirent.h>
#include <errno.h>
#include <fcntl.h>
#include <limits.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <time.h>
#include <unistd.h>

#include "winapi_stub.h"

#define REPORT_SIZE 65 /* report ID + 64-byte body */
#define BODY_SIZE 64
#define QUEUE_MAX 32
#define POLL_MS 50

#define OPEN_EXISTING 3
#define FILE_FLAG_OVERLAPPED 0x40000000u
#define DIGCF_ALLCLASSES 0x00000004u
#define DIGCF_DEVICEINTERFACE 0x00000010u
#define SPINT_ACTIVE 0x00000001u

static const GUID hid_guid = {0x4D1E55B2, 0xF16F, 0x11CF, {0x88, 0xCB, 0x00, 0x11, 0x11, 0x00, 0x00, 0x30}};
static const GUID hidclass_guid = {0x745A17A0, 0x74D3, 0x11D0, {0xB6, 0xFE, 0x00, 0xA0, 0xC9, 0x0F, 0x57, 0xDA}};

/* ------------------------------------------------------------------ the pedal folder */

char *pedal_dir(void)
{
    const char *d = getenv("FTSW_PEDAL_DIR");
    struct stat st;
    if (!d || !*d || stat(d, &st) != 0 || !S_ISDIR(st.st_mode))
        return NULL;
    return realpath(d, NULL);
}

int pedal_parse_name(const char *name, uint16_t *vendor, uint16_t *product)
{
    for (int i = 0; i < 9; i++) {
        if (i == 4 ? name[i] != '_' : !isxdigit((unsigned char)name[i]))
            return 0;
    }
    if (name[9] != 0 && name[9] != '_')
        return 0;
    if (vendor)
        *vendor = (uint16_t)strtoul(name, NULL, 16);
    if (product)
        *product = (uint16_t)strtoul(name + 5, NULL, 16);
    return 1;
}

static int is_pedal_file(const char *path)
{
    struct stat st;
    return stat(path, &st) == 0 && S_ISREG(st.st_mode);
}

/* ------------------------------------------------------------------ stored settings */

struct settings {
    char serial[BODY_SIZE];
    int serial_set; /* written back only if the file had it */
    uint8_t usbmode;
    uint8_t button[4][9]; /* page, type, modifiers, key1..key6 */
};

static int button_count(uint16_t product)
{
    return product == 0x0294 ? 4 : 3; /* RS31H has TOP too; RS27H/RS28H three pedals */
}

static void factory_settings(struct settings *s)
{
    s->usbmode = 0x18;
    memset(s->button, 0, sizeof s->button);
    for (int n = 0; n < 4; n++) {
        s->button[n][0] = 0x07;
        s->button[n][1] = 0x01;
        s->button[n][3] = (uint8_t)(0x3A + n);
    }
}

static char *trim(char *s)
{
    char *e;
    while (isspace((unsigned char)*s))
        s++;
    e = s + strlen(s);
    while (e > s && isspace((unsigned char)e[-1]))
        *--e = 0;
    return s;
}

/* 0 on success, else a Win32 error (the file is gone: the pedal is unplugged). */
static int load_settings(const char *path, const char *name, struct settings *s)
{
    char line[512];
    FILE *f = fopen(path, "r");
    memset(s, 0, sizeof *s);
    factory_settings(s);
    snprintf(s->serial, sizeof s->serial, "%s", name);
    if (!f)
        return ERROR_DEVICE_NOT_CONNECTED;
    while (fgets(line, sizeof line, f)) {
        char *key = trim(line), *val = strchr(key, '=');
        if (*key == '#' || !val)
            continue;
        *val++ = 0;
        key = trim(key);
        val = trim(val);
        if (!strcmp(key, "serial")) {
            snprintf(s->serial, BODY_SIZE - 11 + 1, "%s", val); /* 53 bytes fit in an answer */
            s->serial_set = 1;
        } else if (!strcmp(key, "usbmode")) {
            s->usbmode = (uint8_t)strtoul(val, NULL, 16);
        } else if (!strncmp(key, "button", 6) && key[6] >= '0' && key[6] <= '3' && !key[7]) {
            uint8_t *b = s->button[key[6] - '0'];
            char *p = val, *end;
            memset(b, 0, 9);
            for (int i = 0; i < 9; i++) {
                while (*p == ' ' || *p == '\t' || *p == ',')
                    p++;
                if (!*p)
                    break;
                b[i] = (uint8_t)strtoul(p, &end, 16);
                if (end == p)
                    break;
                p = end;
            }
        }
    }
    fclose(f);
    return 0;
}

/* Rewrites the file in place (same inode, no O_CREAT: a deleted pedal stays deleted). */
static int save_settings(const char *path, const char *name, uint16_t product, const struct settings *s)
{
    int fd = open(path, O_WRONLY | O_TRUNC | O_CLOEXEC);
    FILE *f;
    if (fd < 0)
        return ERROR_DEVICE_NOT_CONNECTED;
    f = fdopen(fd, "w");
    fprintf(f, "# FTSWTool stand-in pedal %s: stored settings (empty file = factory settings)\n", name);
    if (s->serial_set)
        fprintf(f, "serial=%s\n", s->serial);
    fprintf(f, "usbmode=0x%02x\n", s->usbmode);
    for (int n = 0; n < button_count(product); n++) {
        fprintf(f, "button%d=", n);
        for (int i = 0; i < 9; i++)
            fprintf(f, i ? " %02x" : "%02x", s->button[n][i]);
        fputc('\n', f);
    }
    return fclose(f) == 0 ? 0 : ERROR_DEVICE_NOT_CONNECTED;
}

/*
 * Handles one output report body. Fills answer (64-byte body) and *has_answer.
 * Returns 0, or ERROR_DEVICE_NOT_CONNECTED when the pedal's file is gone.
 */
static int pedal_command(const char *path, const char *name, uint16_t product,
                         const uint8_t *req, uint8_t *answer, int *has_answer)
{
    struct settings s;
    int err = load_settings(path, name, &s), nbuttons = button_count(product), b;
    uint8_t cmd = req[0], item = req[1];
    if (err)
        return err;
    memset(answer, 0, BODY_SIZE);
    answer[4] = 0x02; /* ignored, unless accepted below */
    answer[8] = cmd;
    answer[9] = item;
    *has_answer = 1;

    switch (cmd) {
    case 0xE0: /* read a recorder item */
        if (item == 0x06) {
            size_t len = strlen(s.serial);
            answer[10] = (uint8_t)len;
            memcpy(answer + 11, s.serial, len);
            answer[4] = 0x01;
        } else if (item == 0x17 && (b = req[12]) < nbuttons) {
            answer[10] = (uint8_t)b;
            answer[11] = s.button[b][0];
            answer[12] = s.button[b][1];
            answer[13] = s.button[b][2];
            answer[14] = 0; /* reserved */
            memcpy(answer + 15, &s.button[b][3], 6);
            answer[4] = 0x01;
        } else if (item == 0x18) {
            answer[10] = s.usbmode;
            answer[4] = 0x01;
        }
        break;
    case 0xE1: /* write a recorder item */
        if (item == 0x17 && (b = req[12]) < nbuttons) {
            s.button[b][0] = req[13];
            s.button[b][1] = req[14];
            s.button[b][2] = req[15];
            memcpy(&s.button[b][3], req + 17, 6); /* req[16] is reserved */
            if ((err = save_settings(path, name, product, &s)))
                return err;
            answer[4] = 0x01;
        } else if (item == 0x18) {
            s.usbmode = req[12];
            if ((err = save_settings(path, name, product, &s)))
                return err;
            answer[4] = 0x01;
        }
        break;
    case 0xE2: /* mode change: the pedal does not answer */
        *has_answer = 0;
        break;
    case 0xE3: /* restore factory settings, serial kept */
        factory_settings(&s);
        if ((err = save_settings(path, name, product, &s)))
            return err;
        answer[4] = 0x01;
        break;
    }
    return 0;
}

/* ------------------------------------------------------------------ open pedal handles */

struct op { /* a pending overlapped read */
    struct op *next;
    uint8_t *buf;
    DWORD len;
    OVERLAPPED *ov;
};

struct pedal {
    struct obj obj;
    struct pedal *next_open;
    char *path; /* canonical */
    char *name; /* base name */
    uint16_t vendor, product;
    int overlapped;
    pthread_mutex_t lock;
    pthread_cond_t cond;
    uint8_t queue[QUEUE_MAX][REPORT_SIZE];
    int qhead, qcount;
    struct op *pending; /* FIFO */
    int gone, stop;
    int has_worker;
    pthread_t worker;
};

/* Guards the list of open handles and the pedal files' contents. Taken before pedal.lock. */
static pthread_mutex_t pedals_lock = PTHREAD_MUTEX_INITIALIZER;
static struct pedal *open_pedals;

static int ntstatus_to_error(ULONG_PTR st)
{
    switch ((uint32_t)st) {
    case STATUS_SUCCESS: return ERROR_SUCCESS;
    case STATUS_PENDING: return ERROR_IO_INCOMPLETE;
    case STATUS_CANCELLED: return ERROR_OPERATION_ABORTED;
    case STATUS_DEVICE_NOT_CONNECTED: return ERROR_DEVICE_NOT_CONNECTED;
    case STATUS_INVALID_BUFFER_SIZE: return ERROR_INVALID_USER_BUFFER;
    default: return ERROR_INVALID_PARAMETER;
    }
}

/* Finishes an overlapped operation: result into the OVERLAPPED, then its event. After this the
 * caller may free ov at any moment, so ov is not read again. Called with p->lock held. */
static void complete_ov(struct pedal *p, OVERLAPPED *ov, uint32_t status, DWORD bytes)
{
    HANDLE ev = (HANDLE)((uintptr_t)ov->hEvent & ~(uintptr_t)1); /* low bit: no completion port */
    ov->InternalHigh = bytes;
    __atomic_store_n(&ov->Internal, (ULONG_PTR)status, __ATOMIC_RELEASE);
    if (ev)
        event_set(ev);
    pthread_cond_broadcast(&p->cond); /* GetOverlappedResult waiting on the handle itself */
}

static int pedal_gone(struct pedal *p)
{
    if (!p->gone && !is_pedal_file(p->path))
        p->gone = 1;
    return p->gone;
}

/* Called with p->lock held. */
static void pop_report(struct pedal *p, uint8_t *buf)
{
    memcpy(buf, p->queue[p->qhead], REPORT_SIZE);
    p->qhead = (p->qhead + 1) % QUEUE_MAX;
    p->qcount--;
}

/* Completes what can be completed: queued answers, or failure once unplugged. p->lock held. */
static void serve_pending(struct pedal *p)
{
    struct op *o;
    if (p->pending && pedal_gone(p)) {
        while ((o = p->pending)) {
            p->pending = o->next;
            complete_ov(p, o->ov, STATUS_DEVICE_NOT_CONNECTED, 0);
            free(o);
        }
    }
    while ((o = p->pending) && p->qcount > 0) {
        p->pending = o->next;
        pop_report(p, o->buf);
        complete_ov(p, o->ov, STATUS_SUCCESS, REPORT_SIZE);
        free(o);
    }
}

static void cancel_pending(struct pedal *p)
{
    struct op *o;
    while ((o = p->pending)) {
        p->pending = o->next;
        complete_ov(p, o->ov, STATUS_CANCELLED, 0);
        free(o);
    }
}

static void timed_wait(struct pedal *p, int ms)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    ts.tv_nsec += (long)ms * 1000000L;
    if (ts.tv_nsec >= 1000000000L) {
        ts.tv_sec++;
        ts.tv_nsec -= 1000000000L;
    }
    pthread_cond_timedwait(&p->cond, &p->lock, &ts);
}

/* Completes pending reads in the background; polls the file every 50 ms while a read waits. */
static void *pedal_worker(void *arg)
{
    struct pedal *p = arg;
    pthread_mutex_lock(&p->lock);
    while (!p->stop) {
        serve_pending(p);
        timed_wait(p, POLL_MS);
    }
    pthread_mutex_unlock(&p->lock);
    return NULL;
}

static void pedal_destroy(struct obj *o)
{
    struct pedal *p = (struct pedal *)o, **pp;
    pthread_mutex_lock(&pedals_lock);
    for (pp = &open_pedals; *pp; pp = &(*pp)->next_open) {
        if (*pp == p) {
            *pp = p->next_open;
            break;
        }
    }
    pthread_mutex_unlock(&pedals_lock);
    pthread_mutex_lock(&p->lock);
    p->stop = 1;
    cancel_pending(p); /* closing a handle aborts its I/O */
    pthread_cond_broadcast(&p->cond);
    pthread_mutex_unlock(&p->lock);
    if (p->has_worker)
        pthread_join(p->worker, NULL);
    pthread_cond_destroy(&p->cond);
    pthread_mutex_destroy(&p->lock);
    free(p->path);
    free(p->name);
    free(p);
}

/* ------------------------------------------------------------------ kernel32 file I/O */

EXPORT HANDLE CreateFileW(const WCHAR *file_name, DWORD access, DWORD share, void *security,
                          DWORD disposition, DWORD flags, HANDLE template_file)
{
    (void)access; (void)share; (void)security; (void)template_file;
    if (!file_name)
        RETURN_ERR(ERROR_INVALID_PARAMETER, INVALID_HANDLE_VALUE);
    char *path = utf16_to_utf8(file_name);
    const char *base = strrchr(path, '/') ? strrchr(path, '/') + 1 : path;
    uint16_t vendor, product;
    if (!is_pedal_file(path)) {
        free(path);
        RETURN_ERR(ERROR_FILE_NOT_FOUND, INVALID_HANDLE_VALUE);
    }
    if (!pedal_parse_name(base, &vendor, &product)) {
        free(path); /* only pedals are devices here */
        RETURN_ERR(ERROR_ACCESS_DENIED, INVALID_HANDLE_VALUE);
    }
    if (disposition != OPEN_EXISTING) {
        free(path);
        RETURN_ERR(ERROR_INVALID_PARAMETER, INVALID_HANDLE_VALUE);
    }

    struct pedal *p = calloc(1, sizeof *p);
    pthread_condattr_t ca;
    p->path = realpath(path, NULL);
    p->name = strdup(base);
    free(path);
    if (!p->path) {
        free(p->name);
        free(p);
        RETURN_ERR(ERROR_FILE_NOT_FOUND, INVALID_HANDLE_VALUE);
    }
    p->vendor = vendor;
    p->product = product;
    p->overlapped = (flags & FILE_FLAG_OVERLAPPED) != 0;
    pthread_mutex_init(&p->lock, NULL);
    pthread_condattr_init(&ca);
    pthread_condattr_setclock(&ca, CLOCK_MONOTONIC);
    pthread_cond_init(&p->cond, &ca);
    pthread_condattr_destroy(&ca);
    if (p->overlapped) {
        if (pthread_create(&p->worker, NULL, pedal_worker, p) != 0) {
            free(p->path);
            free(p->name);
            free(p);
            RETURN_ERR(ERROR_NOT_ENOUGH_MEMORY, INVALID_HANDLE_VALUE);
        }
        p->has_worker = 1;
    }
    pthread_mutex_lock(&pedals_lock);
    p->next_open = open_pedals;
    open_pedals = p;
    pthread_mutex_unlock(&pedals_lock);
    HANDLE h = obj_register(&p->obj, OBJ_FILE, pedal_destroy);
    RETURN_OK(h);
}

EXPORT BOOL ReadFile(HANDLE h, void *buffer, DWORD to_read, DWORD *read, OVERLAPPED *ov)
{
    struct pedal *p = (struct pedal *)obj_get(h, OBJ_FILE);
    int err = 0;
    if (read)
        *read = 0;
    if (!p)
        RETURN_ERR(ERROR_INVALID_HANDLE, FALSE);
    if (p->overlapped && !ov) {
        obj_put(&p->obj);
        RETURN_ERR(ERROR_INVALID_PARAMETER, FALSE);
    }
    if (to_read < REPORT_SIZE || !buffer) {
        obj_put(&p->obj);
        RETURN_ERR(ERROR_INVALID_USER_BUFFER, FALSE);
    }
    if (ov) {
        HANDLE ev = (HANDLE)((uintptr_t)ov->hEvent & ~(uintptr_t)1);
        if (ev)
            event_reset(ev); /* as ReadFile does when it starts an overlapped read */
    }

    pthread_mutex_lock(&p->lock);
    if (pedal_gone(p)) {
        err = ERROR_DEVICE_NOT_CONNECTED;
    } else if (!p->overlapped) {
        /* Synchronous handle: block until an answer is queued or the pedal is unplugged. */
        while (!p->qcount && !pedal_gone(p) && !p->stop)
            timed_wait(p, POLL_MS);
        if (p->qcount) {
            pop_report(p, buffer);
            if (read)
                *read = REPORT_SIZE;
        } else {
            err = p->gone ? ERROR_DEVICE_NOT_CONNECTED : ERROR_OPERATION_ABORTED;
        }
    } else if (p->qcount && !p->pending) {
        /* An answer is already there: done at once, as Windows may do. */
        pop_report(p, buffer);
        if (read)
            *read = REPORT_SIZE;
        complete_ov(p, ov, STATUS_SUCCESS, REPORT_SIZE);
    } else {
        struct op *o = calloc(1, sizeof *o), **pp;
        o->buf = buffer;
        o->len = to_read;
        o->ov = ov;
        ov->InternalHigh = 0;
        __atomic_store_n(&ov->Internal, (ULONG_PTR)STATUS_PENDING, __ATOMIC_RELEASE);
        for (pp = &p->pending; *pp; pp = &(*pp)->next)
            ;
        *pp = o;
        pthread_cond_broadcast(&p->cond);
        err = ERROR_IO_PENDING;
    }
    pthread_mutex_unlock(&p->lock);
    obj_put(&p->obj);
    if (err)
        RETURN_ERR(err, FALSE);
    RETURN_OK(TRUE);
}

/* The pedal handles the report at once, so an overlapped write completes immediately. */
EXPORT BOOL WriteFile(HANDLE h, const void *buffer, DWORD to_write, DWORD *written, OVERLAPPED *ov)
{
    struct pedal *p = (struct pedal *)obj_get(h, OBJ_FILE), *q;
    const uint8_t *report = buffer;
    uint8_t answer[REPORT_SIZE];
    int has_answer = 0, err;
    if (written)
        *written = 0;
    if (!p)
        RETURN_ERR(ERROR_INVALID_HANDLE, FALSE);
    if (p->overlapped && !ov) {
        obj_put(&p->obj);
        RETURN_ERR(ERROR_INVALID_PARAMETER, FALSE);
    }
    if (to_write != REPORT_SIZE || !buffer) {
        obj_put(&p->obj);
        RETURN_ERR(ERROR_INVALID_USER_BUFFER, FALSE);
    }
    if (report[0] != 0) { /* the pedal has no numbered reports */
        obj_put(&p->obj);
        RETURN_ERR(ERROR_INVALID_PARAMETER, FALSE);
    }

    pthread_mutex_lock(&pedals_lock);
    pthread_mutex_lock(&p->lock);
    err = pedal_gone(p) ? ERROR_DEVICE_NOT_CONNECTED : 0;
    pthread_mutex_unlock(&p->lock);
    if (!err)
        err = pedal_command(p->path, p->name, p->product, report + 1, answer + 1, &has_answer);
    if (!err && has_answer) {
        answer[0] = 0;
        for (q = open_pedals; q; q = q->next_open) {
            if (strcmp(q->path, p->path))
                continue;
            pthread_mutex_lock(&q->lock);
            if (q->qcount == QUEUE_MAX) { /* full: the oldest report is lost */
                q->qhead = (q->qhead + 1) % QUEUE_MAX;
                q->qcount--;
            }
            memcpy(q->queue[(q->qhead + q->qcount) % QUEUE_MAX], answer, REPORT_SIZE);
            q->qcount++;
            if (q->has_worker)
                serve_pending(q);
            pthread_cond_broadcast(&q->cond);
            pthread_mutex_unlock(&q->lock);
        }
    }
    pthread_mutex_unlock(&pedals_lock);

    if (err) {
        pthread_mutex_lock(&p->lock);
        p->gone = 1;
        pthread_mutex_unlock(&p->lock);
        obj_put(&p->obj);
        RETURN_ERR(err, FALSE);
    }
    if (written)
        *written = to_write;
    if (ov) {
        pthread_mutex_lock(&p->lock);
        complete_ov(p, ov, STATUS_SUCCESS, to_write);
        pthread_mutex_unlock(&p->lock);
    }
    obj_put(&p->obj);
    RETURN_OK(TRUE);
}

EXPORT BOOL GetOverlappedResult(HANDLE h, OVERLAPPED *ov, DWORD *transferred, BOOL wait)
{
    struct pedal *p = (struct pedal *)obj_get(h, OBJ_FILE);
    ULONG_PTR st;
    if (!p)
        RETURN_ERR(ERROR_INVALID_HANDLE, FALSE);
    if (!ov) {
        obj_put(&p->obj);
        RETURN_ERR(ERROR_INVALID_PARAMETER, FALSE);
    }
    st = __atomic_load_n(&ov->Internal, __ATOMIC_ACQUIRE);
    if (st == STATUS_PENDING && wait) {
        HANDLE ev = (HANDLE)((uintptr_t)ov->hEvent & ~(uintptr_t)1);
        if (ev) {
            extern DWORD WaitForSingleObject(HANDLE, DWORD);
            while ((st = __atomic_load_n(&ov->Internal, __ATOMIC_ACQUIRE)) == STATUS_PENDING)
                if (WaitForSingleObject(ev, POLL_MS) == 0xFFFFFFFFu)
                    break;
        } else {
            pthread_mutex_lock(&p->lock);
            while ((st = __atomic_load_n(&ov->Internal, __ATOMIC_ACQUIRE)) == STATUS_PENDING)
                timed_wait(p, POLL_MS);
            pthread_mutex_unlock(&p->lock);
        }
    }
    obj_put(&p->obj);
    if (transferred)
        *transferred = (DWORD)ov->InternalHigh;
    if (st == STATUS_PENDING)
        RETURN_ERR(ERROR_IO_INCOMPLETE, FALSE);
    if (st != STATUS_SUCCESS)
        RETURN_ERR(ntstatus_to_error(st), FALSE);
    RETURN_OK(TRUE);
}

/*
 * Cancels every pending read of the handle (Windows' CancelIo only cancels the calling thread's
 * requests; FTSWTool cancels from the thread that read). Each completes with
 * ERROR_OPERATION_ABORTED before this returns; afterwards the stub never touches their buffers
 * or OVERLAPPEDs again, so the caller may free them at once.
 */
EXPORT BOOL CancelIo(HANDLE h)
{
    struct pedal *p = (struct pedal *)obj_get(h, OBJ_FILE);
    if (!p)
        RETURN_ERR(ERROR_INVALID_HANDLE, FALSE);
    pthread_mutex_lock(&p->lock);
    cancel_pending(p);
    pthread_mutex_unlock(&p->lock);
    obj_put(&p->obj);
    RETURN_OK(TRUE);
}

/* ------------------------------------------------------------------ hid.dll */

typedef struct {
    DWORD Size;
    USHORT VendorID;
    USHORT ProductID;
    USHORT VersionNumber;
} HIDD_ATTRIBUTES;

EXPORT void HidD_GetHidGuid(GUID *guid)
{
    if (guid)
        *guid = hid_guid;
}

EXPORT BOOL HidD_GetAttributes(HANDLE h, HIDD_ATTRIBUTES *attributes)
{
    struct pedal *p = (struct pedal *)obj_get(h, OBJ_FILE);
    int gone;
    if (!p)
        RETURN_ERR(ERROR_INVALID_HANDLE, FALSE);
    if (!attributes) {
        obj_put(&p->obj);
        RETURN_ERR(ERROR_INVALID_PARAMETER, FALSE);
    }
    pthread_mutex_lock(&p->lock);
    gone = pedal_gone(p);
    pthread_mutex_unlock(&p->lock);
    if (gone) {
        obj_put(&p->obj);
        RETURN_ERR(ERROR_DEVICE_NOT_CONNECTED, FALSE);
    }
    attributes->Size = sizeof *attributes;
    attributes->VendorID = p->vendor;
    attributes->ProductID = p->product;
    attributes->VersionNumber = 0x0100; /* bcdDevice 1.00; not kept in the pedal file */
    obj_put(&p->obj);
    RETURN_OK(TRUE);
}

/* ------------------------------------------------------------------ setupapi.dll */

typedef struct { /* 32 bytes on x86_64 */
    DWORD cbSize;
    GUID InterfaceClassGuid;
    DWORD Flags;
    ULONG_PTR Reserved; /* here: index + 1 of the interface in its set */
} SP_DEVICE_INTERFACE_DATA;

typedef struct { /* 32 bytes on x86_64 */
    DWORD cbSize;
    GUID ClassGuid;
    DWORD DevInst;
    ULONG_PTR Reserved;
} SP_DEVINFO_DATA;

_Static_assert(sizeof(OVERLAPPED) == 32, "NativeOverlapped layout");
_Static_assert(sizeof(HIDD_ATTRIBUTES) == 12, "HIDD_ATTRIBUTES layout");
_Static_assert(sizeof(SP_DEVICE_INTERFACE_DATA) == 32, "SP_DEVICE_INTERFACE_DATA layout");
_Static_assert(sizeof(SP_DEVINFO_DATA) == 32, "SP_DEVINFO_DATA layout");

#define DETAIL_DATA_CBSIZE 8 /* sizeof(SP_DEVICE_INTERFACE_DETAIL_DATA_W) on x86_64 */
#define DETAIL_PATH_OFFSET 4

struct devinfo {
    struct obj obj;
    size_t count;
    char **paths; /* full paths of the pedals present when the set was made */
};

static void devinfo_destroy(struct obj *o)
{
    struct devinfo *d = (struct devinfo *)o;
    for (size_t i = 0; i < d->count; i++)
        free(d->paths[i]);
    free(d->paths);
    free(d);
}

static int cmp_str(const void *a, const void *b)
{
    return strcmp(*(char *const *)a, *(char *const *)b);
}

/*
 * A snapshot of the pedal folder: HID device interfaces, so only for DIGCF_DEVICEINTERFACE with
 * the HID interface GUID (or DIGCF_ALLCLASSES); any other class gives an empty set. The
 * enumerator filter is not used (all pedals are HID devices). DIGCF_PRESENT: files are present.
 */
EXPORT HDEVINFO SetupDiGetClassDevsW(const GUID *class_guid, const WCHAR *enumerator, HWND parent, DWORD flags)
{
    struct devinfo *d;
    (void)enumerator;
    (void)parent;
    if (!class_guid && !(flags & DIGCF_ALLCLASSES))
        RETURN_ERR(ERROR_INVALID_PARAMETER, INVALID_HANDLE_VALUE);
    d = calloc(1, sizeof *d);
    if (!d)
        RETURN_ERR(ERROR_NOT_ENOUGH_MEMORY, INVALID_HANDLE_VALUE);
    int match = (flags & DIGCF_DEVICEINTERFACE) &&
                ((flags & DIGCF_ALLCLASSES) || !memcmp(class_guid, &hid_guid, sizeof(GUID)));
    char *dir = match ? pedal_dir() : NULL;
    DIR *dh = dir ? opendir(dir) : NULL;
    if (dh) {
        struct dirent *e;
        size_t cap = 0;
        while ((e = readdir(dh))) {
            if (!pedal_parse_name(e->d_name, NULL, NULL))
                continue;
            size_t len = strlen(dir) + strlen(e->d_name) + 2;
            char *path = malloc(len);
            snprintf(path, len, "%s/%s", dir, e->d_name);
            if (!is_pedal_file(path)) {
                free(path);
                continue;
            }
            if (d->count == cap) {
                cap = cap ? cap * 2 : 8;
                d->paths = realloc(d->paths, cap * sizeof *d->paths);
            }
            d->paths[d->count++] = path;
        }
        closedir(dh);
        if (d->count)
            qsort(d->paths, d->count, sizeof *d->paths, cmp_str);
    }
    free(dir);
    HDEVINFO h = obj_register(&d->obj, OBJ_DEVINFO, devinfo_destroy);
    RETURN_OK(h);
}

EXPORT BOOL SetupDiEnumDeviceInterfaces(HDEVINFO set, SP_DEVINFO_DATA *devinfo_data, const GUID *guid,
                                        DWORD index, SP_DEVICE_INTERFACE_DATA *data)
{
    struct devinfo *d = (struct devinfo *)obj_get(set, OBJ_DEVINFO);
    size_t count;
    if (!d)
        RETURN_ERR(ERROR_INVALID_HANDLE, FALSE);
    count = d->count;
    obj_put(&d->obj);
    if (!guid || !data || devinfo_data) /* no SP_DEVINFO_DATA is ever handed out to filter by */
        RETURN_ERR(ERROR_INVALID_PARAMETER, FALSE);
    if (data->cbSize != sizeof *data)
        RETURN_ERR(ERROR_INVALID_USER_BUFFER, FALSE);
    if (memcmp(guid, &hid_guid, sizeof(GUID)) || index >= count)
        RETURN_ERR(ERROR_NO_MORE_ITEMS, FALSE);
    data->InterfaceClassGuid = hid_guid;
    data->Flags = SPINT_ACTIVE;
    data->Reserved = (ULONG_PTR)index + 1;
    RETURN_OK(TRUE);
}

/* SP_DEVICE_INTERFACE_DETAIL_DATA_W: cbSize (8), then the UTF-16 path at offset 4. */
EXPORT BOOL SetupDiGetDeviceInterfaceDetailW(HDEVINFO set, SP_DEVICE_INTERFACE_DATA *data, void *detail,
                                             DWORD detail_size, DWORD *required, SP_DEVINFO_DATA *devinfo_data)
{
    struct devinfo *d = (struct devinfo *)obj_get(set, OBJ_DEVINFO);
    WCHAR *path;
    size_t units;
    DWORD need;
    if (!d)
        RETURN_ERR(ERROR_INVALID_HANDLE, FALSE);
    if (!data || data->cbSize != sizeof *data || data->Reserved == 0 || data->Reserved > d->count) {
        obj_put(&d->obj);
        RETURN_ERR(ERROR_INVALID_PARAMETER, FALSE);
    }
    size_t index = data->Reserved - 1;
    path = utf8_to_utf16(d->paths[index], &units);
    obj_put(&d->obj);
    need = (DWORD)(DETAIL_PATH_OFFSET + (units + 1) * sizeof(WCHAR));
    if (required)
        *required = need;
    if ((!detail && detail_size) || (detail && *(DWORD *)detail != DETAIL_DATA_CBSIZE)) {
        free(path);
        RETURN_ERR(ERROR_INVALID_USER_BUFFER, FALSE);
    }
    if (detail_size < need) {
        free(path);
        RETURN_ERR(ERROR_INSUFFICIENT_BUFFER, FALSE);
    }
    memcpy((char *)detail + DETAIL_PATH_OFFSET, path, (units + 1) * sizeof(WCHAR));
    free(path);
    if (devinfo_data) {
        if (devinfo_data->cbSize != sizeof *devinfo_data)
            RETURN_ERR(ERROR_INVALID_USER_BUFFER, FALSE);
        devinfo_data->ClassGuid = hidclass_guid;
        devinfo_data->DevInst = (DWORD)index + 1;
        devinfo_data->Reserved = (ULONG_PTR)index + 1;
    }
    RETURN_OK(TRUE);
}

EXPORT BOOL SetupDiDestroyDeviceInfoList(HDEVINFO set)
{
    if (!obj_close(set, OBJ_DEVINFO))
        RETURN_ERR(ERROR_INVALID_HANDLE, FALSE);
    RETURN_OK(TRUE);
}
