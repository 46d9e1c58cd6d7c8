/*
 * handles.c - part of the Linux stand-in for the Windows API functions that FTSWTool imports
 * (user32, kernel32, hid, setupapi) and for the foot-switch pedal. This file: the handle table,
 * kernel32 events (CreateEvent, WaitForSingleObject), the named mutex (CreateMutex, a flock on
 * a file named after it, so that a second process sees ERROR_ALREADY_EXISTS), CloseHandle,
 * GetModuleHandle, and UTF-16 helpers.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <fcntl.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/file.h>
#include <sys/stat.h>
#include <time.h>
#include <unistd.h>

#include "winapi_stub.h"

/* ------------------------------------------------------------------ handle table */

static pthread_mutex_t table_lock = PTHREAD_MUTEX_INITIALIZER;
static struct obj *table;
static uintptr_t next_handle = 0x1000; /* never 0 nor -1; values are not reused */

HANDLE obj_register(struct obj *o, enum obj_kind kind, void (*destroy)(struct obj *))
{
    pthread_mutex_lock(&table_lock);
    o->kind = kind;
    o->refs = 1;
    o->destroy = destroy;
    o->handle = next_handle;
    next_handle += 4;
    o->next = table;
    table = o;
    pthread_mutex_unlock(&table_lock);
    return (HANDLE)o->handle;
}

struct obj *obj_get(HANDLE h, enum obj_kind kind)
{
    struct obj *o;
    pthread_mutex_lock(&table_lock);
    for (o = table; o; o = o->next) {
        if (o->handle == (uintptr_t)h) {
            if (kind && o->kind != kind)
                o = NULL;
            else
                o->refs++;
            break;
        }
    }
    pthread_mutex_unlock(&table_lock);
    return o;
}

void obj_put(struct obj *o)
{
    int last;
    pthread_mutex_lock(&table_lock);
    last = (--o->refs == 0);
    pthread_mutex_unlock(&table_lock);
    if (last)
        o->destroy(o);
}

BOOL obj_close(HANDLE h, enum obj_kind kind)
{
    struct obj **pp, *o = NULL;
    pthread_mutex_lock(&table_lock);
    for (pp = &table; *pp; pp = &(*pp)->next) {
        if ((*pp)->handle == (uintptr_t)h && (!kind || (*pp)->kind == kind)) {
            o = *pp;
            *pp = o->next;
            break;
        }
    }
    pthread_mutex_unlock(&table_lock);
    if (!o)
        return FALSE;
    obj_put(o);
    return TRUE;
}

/* ------------------------------------------------------------------ events */

struct event {
    struct obj obj;
    pthread_mutex_t lock;
    pthread_cond_t cond;
    int manual_reset;
    int signaled;
};

static void event_destroy(struct obj *o)
{
    struct event *e = (struct event *)o;
    pthread_cond_destroy(&e->cond);
    pthread_mutex_destroy(&e->lock);
    free(e);
}

void event_set(HANDLE h)
{
    struct event *e = (struct event *)obj_get(h, OBJ_EVENT);
    if (!e)
        return;
    pthread_mutex_lock(&e->lock);
    e->signaled = 1;
    pthread_cond_broadcast(&e->cond);
    pthread_mutex_unlock(&e->lock);
    obj_put(&e->obj);
}

void event_reset(HANDLE h)
{
    struct event *e = (struct event *)obj_get(h, OBJ_EVENT);
    if (!e)
        return;
    pthread_mutex_lock(&e->lock);
    e->signaled = 0;
    pthread_mutex_unlock(&e->lock);
    obj_put(&e->obj);
}

/* Named events are not needed by FTSWTool: a name just creates an unnamed one. */
EXPORT HANDLE CreateEventW(void *attributes, BOOL manual_reset, BOOL initial_state, const WCHAR *name)
{
    pthread_condattr_t ca;
    struct event *e = calloc(1, sizeof *e);
    (void)attributes;
    (void)name;
    if (!e)
        RETURN_ERR(ERROR_NOT_ENOUGH_MEMORY, NULL);
    pthread_mutex_init(&e->lock, NULL);
    pthread_condattr_init(&ca);
    pthread_condattr_setclock(&ca, CLOCK_MONOTONIC);
    pthread_cond_init(&e->cond, &ca);
    pthread_condattr_destroy(&ca);
    e->manual_reset = manual_reset != 0;
    e->signaled = initial_state != 0;
    HANDLE h = obj_register(&e->obj, OBJ_EVENT, event_destroy);
    RETURN_OK(h);
}

#define WAIT_OBJECT_0 0x00000000u
#define WAIT_TIMEOUT 0x00000102u
#define WAIT_FAILED 0xFFFFFFFFu

static void deadline_after(struct timespec *ts, DWORD ms)
{
    clock_gettime(CLOCK_MONOTONIC, ts);
    ts->tv_sec += ms / 1000;
    ts->tv_nsec += (long)(ms % 1000) * 1000000L;
    if (ts->tv_nsec >= 1000000000L) {
        ts->tv_sec++;
        ts->tv_nsec -= 1000000000L;
    }
}

static DWORD event_wait(struct event *e, DWORD ms)
{
    struct timespec deadline;
    DWORD result = WAIT_OBJECT_0;
    if (ms != INFINITE)
        deadline_after(&deadline, ms);
    pthread_mutex_lock(&e->lock);
    while (!e->signaled) {
        if (ms == INFINITE) {
            pthread_cond_wait(&e->cond, &e->lock);
        } else if (pthread_cond_timedwait(&e->cond, &e->lock, &deadline) == ETIMEDOUT && !e->signaled) {
            result = WAIT_TIMEOUT;
            break;
        }
    }
    if (result == WAIT_OBJECT_0 && !e->manual_reset)
        e->signaled = 0;
    pthread_mutex_unlock(&e->lock);
    return result;
}

/* ------------------------------------------------------------------ named mutex */

struct mutex {
    struct obj obj;
    int fd;     /* the name's lock file, -1 for an unnamed mutex */
    int locked; /* this handle holds the flock, i.e. it made the name exist */
};

static void mutex_destroy(struct obj *o)
{
    struct mutex *m = (struct mutex *)o;
    if (m->fd >= 0)
        close(m->fd); /* releases the flock */
    free(m);
}

static DWORD mutex_wait(struct mutex *m, DWORD ms)
{
    struct timespec now, deadline;
    if (m->fd < 0) {
        errno = ERROR_NOT_SUPPORTED; /* only named mutexes are stood in for */
        return WAIT_FAILED;
    }
    if (m->locked)
        return WAIT_OBJECT_0;
    if (ms != INFINITE)
        deadline_after(&deadline, ms);
    for (;;) {
        if (flock(m->fd, LOCK_EX | LOCK_NB) == 0) {
            m->locked = 1;
            return WAIT_OBJECT_0;
        }
        if (ms != INFINITE) {
            clock_gettime(CLOCK_MONOTONIC, &now);
            if (now.tv_sec > deadline.tv_sec || (now.tv_sec == deadline.tv_sec && now.tv_nsec >= deadline.tv_nsec))
                return WAIT_TIMEOUT;
        }
        usleep(10000);
    }
}

/*
 * A named mutex exists while some handle holds an exclusive flock on
 * $XDG_RUNTIME_DIR/<name>.mutex (or /tmp/<name>.mutex). The creator takes the lock whatever
 * initialOwner says (the lock stands for the name's existence); a later CreateMutex, from this
 * or another process, gets a handle without the lock and ERROR_ALREADY_EXISTS. CloseHandle
 * releases it.
 */
EXPORT HANDLE CreateMutexW(void *attributes, BOOL initial_owner, const WCHAR *name)
{
    struct mutex *m;
    (void)attributes;
    (void)initial_owner;
    m = calloc(1, sizeof *m);
    if (!m)
        RETURN_ERR(ERROR_NOT_ENOUGH_MEMORY, NULL);
    m->fd = -1;
    if (!name) {
        HANDLE h = obj_register(&m->obj, OBJ_MUTEX, mutex_destroy);
        RETURN_OK(h);
    }

    char *n = utf16_to_utf8(name);
    const char *dir = getenv("XDG_RUNTIME_DIR");
    struct stat st;
    if (!dir || !*dir || stat(dir, &st) != 0 || !S_ISDIR(st.st_mode))
        dir = "/tmp";
    for (char *p = n; *p; p++)
        if (*p == '/' || *p == '\\')
            *p = '_';
    size_t len = strlen(dir) + strlen(n) + 16;
    char *path = malloc(len);
    snprintf(path, len, "%s/%s.mutex", dir, n);
    free(n);
    m->fd = open(path, O_RDONLY | O_CREAT | O_CLOEXEC, 0644);
    free(path);
    if (m->fd < 0) {
        free(m);
        RETURN_ERR(ERROR_ACCESS_DENIED, NULL);
    }
    int exists = 0;
    if (flock(m->fd, LOCK_EX | LOCK_NB) == 0)
        m->locked = 1;
    else
        exists = 1; /* EWOULDBLOCK: another handle holds the name */
    HANDLE h = obj_register(&m->obj, OBJ_MUTEX, mutex_destroy);
    if (exists)
        RETURN_ERR(ERROR_ALREADY_EXISTS, h);
    RETURN_OK(h);
}

/* ------------------------------------------------------------------ waits and close */

EXPORT DWORD WaitForSingleObject(HANDLE h, DWORD ms)
{
    struct obj *o = obj_get(h, 0);
    DWORD r;
    if (!o)
        RETURN_ERR(ERROR_INVALID_HANDLE, WAIT_FAILED);
    if (o->kind == OBJ_EVENT) {
        r = event_wait((struct event *)o, ms);
    } else if (o->kind == OBJ_MUTEX) {
        r = mutex_wait((struct mutex *)o, ms);
        if (r == WAIT_FAILED) {
            obj_put(o);
            RETURN_ERR(ERROR_NOT_SUPPORTED, WAIT_FAILED);
        }
    } else {
        obj_put(o);
        RETURN_ERR(ERROR_INVALID_HANDLE, WAIT_FAILED);
    }
    obj_put(o);
    RETURN_OK(r);
}

/* Kernel handles only: events, mutexes and pedal files (whose pending I/O it cancels). */
EXPORT BOOL CloseHandle(HANDLE h)
{
    struct obj *o = obj_get(h, 0);
    enum obj_kind kind;
    if (!o)
        RETURN_ERR(ERROR_INVALID_HANDLE, FALSE);
    kind = o->kind;
    obj_put(o);
    if (kind != OBJ_EVENT && kind != OBJ_MUTEX && kind != OBJ_FILE)
        RETURN_ERR(ERROR_INVALID_HANDLE, FALSE);
    if (!obj_close(h, kind))
        RETURN_ERR(ERROR_INVALID_HANDLE, FALSE);
    RETURN_OK(TRUE);
}

/* NULL: the program's own module. A loaded library's name: its handle. */
EXPORT HMODULE GetModuleHandleW(const WCHAR *name)
{
    void *h;
    if (!name) {
        h = dlopen(NULL, RTLD_LAZY);
        RETURN_OK(h);
    }
    char *n = utf16_to_utf8(name);
    h = dlopen(n, RTLD_LAZY | RTLD_NOLOAD);
    if (h)
        dlclose(h); /* keep the count unchanged: GetModuleHandle adds no reference */
    free(n);
    if (!h)
        RETURN_ERR(ERROR_MOD_NOT_FOUND, NULL);
    RETURN_OK(h);
}

/* ------------------------------------------------------------------ UTF-16 */

char *utf16_to_utf8(const WCHAR *s)
{
    size_t n = 0;
    while (s[n])
        n++;
    char *out = malloc(n * 3 + 1), *p = out;
    for (size_t i = 0; i < n; i++) {
        uint32_t c = s[i];
        if (c >= 0xD800 && c <= 0xDBFF && i + 1 < n && s[i + 1] >= 0xDC00 && s[i + 1] <= 0xDFFF) {
            c = 0x10000 + ((c - 0xD800) << 10) + (s[i + 1] - 0xDC00);
            i++;
        } else if (c >= 0xD800 && c <= 0xDFFF) {
            c = 0xFFFD;
        }
        if (c < 0x80) {
            *p++ = (char)c;
        } else if (c < 0x800) {
            *p++ = (char)(0xC0 | (c >> 6));
            *p++ = (char)(0x80 | (c & 0x3F));
        } else if (c < 0x10000) {
            *p++ = (char)(0xE0 | (c >> 12));
            *p++ = (char)(0x80 | ((c >> 6) & 0x3F));
            *p++ = (char)(0x80 | (c & 0x3F));
        } else {
            *p++ = (char)(0xF0 | (c >> 18));
            *p++ = (char)(0x80 | ((c >> 12) & 0x3F));
            *p++ = (char)(0x80 | ((c >> 6) & 0x3F));
            *p++ = (char)(0x80 | (c & 0x3F));
        }
    }
    *p = 0;
    return out;
}

WCHAR *utf8_to_utf16(const char *s, size_t *units)
{
    size_t n = strlen(s), k = 0;
    WCHAR *out = malloc((n + 1) * sizeof(WCHAR));
    const unsigned char *p = (const unsigned char *)s;
    while (*p) {
        uint32_t c;
        int more;
        if (*p < 0x80) { c = *p; more = 0; }
        else if ((*p & 0xE0) == 0xC0) { c = *p & 0x1F; more = 1; }
        else if ((*p & 0xF0) == 0xE0) { c = *p & 0x0F; more = 2; }
        else if ((*p & 0xF8) == 0xF0) { c = *p & 0x07; more = 3; }
        else { c = 0xFFFD; more = 0; }
        p++;
        for (; more > 0; more--, p++) {
            if ((*p & 0xC0) != 0x80) { c = 0xFFFD; break; }
            c = (c << 6) | (*p & 0x3F);
        }
        if (c >= 0x10000 && c <= 0x10FFFF) {
            c -= 0x10000;
            out[k++] = (WCHAR)(0xD800 + (c >> 10));
            out[k++] = (WCHAR)(0xDC00 + (c & 0x3FF));
        } else {
            out[k++] = (WCHAR)(c > 0x10FFFF ? 0xFFFD : c);
        }
    }
    out[k] = 0;
    if (units)
        *units = k;
    return out;
}
