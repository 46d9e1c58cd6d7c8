/*
 * notify.c - part of the Linux stand-in for the Windows API functions that FTSWTool imports
 * (user32, kernel32, hid, setupapi) and for the foot-switch pedal. This file: user32
 * RegisterDeviceNotification / UnregisterDeviceNotification. A thread watches the pedal folder
 * ($FTSW_PEDAL_DIR) with inotify and posts WM_DEVICECHANGE to the window: DBT_DEVICEARRIVAL when
 * a pedal file appears, DBT_DEVICEREMOVECOMPLETE when one goes (lParam 0: no
 * DEV_BROADCAST_HDR can travel through PostMessage here).
 */
#define _GNU_SOURCE
#include <dirent.h>
#include <errno.h>
#include <poll.h>
#include <stdlib.h>
#include <string.h>
#include <sys/inotify.h>
#include <time.h>
#include <unistd.h>

#include "winapi_stub.h"

#define WM_DEVICECHANGE 0x0219
#define DBT_DEVICEARRIVAL 0x8000
#define DBT_DEVICEREMOVECOMPLETE 0x8004
#define DBT_DEVTYP_DEVICEINTERFACE 5
#define DEVICE_NOTIFY_SERVICE_HANDLE 0x1
#define DEVICE_NOTIFY_ALL_INTERFACE_CLASSES 0x4
#define SETTLE_MS 200 /* a created file is announced once written (IN_CLOSE_WRITE) or after this */
#define RETRY_MS 500  /* how often a missing pedal folder is looked for again */

static const GUID hid_guid = {0x4D1E55B2, 0xF16F, 0x11CF, {0x88, 0xCB, 0x00, 0x11, 0x11, 0x00, 0x00, 0x30}};

typedef struct {
    DWORD dbcc_size;
    DWORD dbcc_devicetype;
    DWORD dbcc_reserved;
    GUID dbcc_classguid;
    WCHAR dbcc_name[1];
} DEV_BROADCAST_DEVICEINTERFACE_W;

_Static_assert(offsetof(DEV_BROADCAST_DEVICEINTERFACE_W, dbcc_name) == 28, "DEV_BROADCAST_DEVICEINTERFACE layout");

struct entry {
    struct entry *next;
    char *name;
    int announced;
    long long since_ms;
};

struct notify {
    struct obj obj;
    HWND hwnd;
    int active; /* the filter asks for HID interfaces */
    int fd, wd;         /* inotify; wd -1 while the folder is missing */
    long long next_try; /* when to look for a missing folder again */
    struct entry *list; /* the pedal names seen, and those created but not yet announced */
    pthread_t thread;
    int stop;           /* atomic */
};


static long long now_ms(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return ts.tv_sec * 1000LL + ts.tv_nsec / 1000000;
}

static struct entry **find(struct entry **list, const char *name)
{
    for (; *list; list = &(*list)->next)
        if (!strcmp((*list)->name, name))
            break;
    return list;
}

static void post(struct notify *n, WPARAM event)
{
    int error;
    if (n->active)
        post_message(n->hwnd, WM_DEVICECHANGE, event, 0, &error);
}

static void add(struct entry **list, const char *name, int announced)
{
    struct entry *e = calloc(1, sizeof *e);
    e->name = strdup(name);
    e->announced = announced;
    e->since_ms = now_ms();
    e->next = *list;
    *list = e;
}

static void drop(struct entry **pe)
{
    struct entry *e = *pe;
    *pe = e->next;
    free(e->name);
    free(e);
}

/* Every pedal file now in dir; new ones are announced when announce is set. */
static void scan_dir(struct notify *n, const char *dir, struct entry **list, int announce)
{
    DIR *dh = opendir(dir);
    struct dirent *de;
    if (!dh)
        return;
    while ((de = readdir(dh))) {
        if (!pedal_parse_name(de->d_name, NULL, NULL) || *find(list, de->d_name))
            continue;
        add(list, de->d_name, 1);
        if (announce)
            post(n, DBT_DEVICEARRIVAL);
    }
    closedir(dh);
}

/* (Re)starts watching the folder if it is there. Pedals found when the registration is made
 * are known already; found later (the folder came back), they are new. */
static void watch_dir(struct notify *n, int announce)
{
    char *dir = pedal_dir();
    n->next_try = now_ms() + RETRY_MS;
    if (!dir)
        return;
    n->wd = inotify_add_watch(n->fd, dir, IN_CREATE | IN_CLOSE_WRITE | IN_MOVED_TO | IN_DELETE |
                                              IN_MOVED_FROM | IN_DELETE_SELF | IN_MOVE_SELF);
    if (n->wd >= 0)
        scan_dir(n, dir, &n->list, announce);
    free(dir);
}

static void *notify_thread(void *arg)
{
    struct notify *n = arg;
    int fd = n->fd;
    char buf[4096] __attribute__((aligned(__alignof__(struct inotify_event))));

    while (!__atomic_load_n(&n->stop, __ATOMIC_ACQUIRE)) {
        if (n->wd < 0 && now_ms() >= n->next_try)
            watch_dir(n, 1);

        struct pollfd pfd = {fd, POLLIN, 0};
        ssize_t len;
        while (poll(&pfd, 1, 50) > 0 && (len = read(fd, buf, sizeof buf)) > 0) {
            for (char *p = buf; p < buf + len;) {
                struct inotify_event *ev = (struct inotify_event *)p;
                p += sizeof *ev + ev->len;
                if (ev->wd != n->wd)
                    continue; /* left over from a watch already gone */
                if (ev->mask & (IN_DELETE_SELF | IN_MOVE_SELF | IN_IGNORED)) {
                    /* The folder went: every pedal with it. Look for it again later. */
                    if (!(ev->mask & IN_IGNORED))
                        inotify_rm_watch(fd, n->wd);
                    n->wd = -1;
                    while (n->list) {
                        if (n->list->announced)
                            post(n, DBT_DEVICEREMOVECOMPLETE);
                        drop(&n->list);
                    }
                    continue;
                }
                if (!ev->len || (ev->mask & IN_ISDIR) || !pedal_parse_name(ev->name, NULL, NULL))
                    continue;
                struct entry **pe = find(&n->list, ev->name);
                if (ev->mask & (IN_DELETE | IN_MOVED_FROM)) {
                    if (*pe) {
                        if ((*pe)->announced)
                            post(n, DBT_DEVICEREMOVECOMPLETE);
                        drop(pe);
                    }
                } else if (ev->mask & IN_MOVED_TO) {
                    if (!*pe) {
                        add(&n->list, ev->name, 1);
                        post(n, DBT_DEVICEARRIVAL);
                    } else if (!(*pe)->announced) {
                        (*pe)->announced = 1;
                        post(n, DBT_DEVICEARRIVAL);
                    }
                } else if (ev->mask & IN_CREATE) {
                    if (!*pe)
                        add(&n->list, ev->name, 0); /* announced when written */
                } else if (ev->mask & IN_CLOSE_WRITE) {
                    if (*pe && !(*pe)->announced) {
                        (*pe)->announced = 1;
                        post(n, DBT_DEVICEARRIVAL);
                    }
                }
            }
        }
        /* Created but never written (e.g. a link): announce it after SETTLE_MS. */
        for (struct entry *e = n->list; e; e = e->next) {
            if (!e->announced && now_ms() - e->since_ms >= SETTLE_MS) {
                e->announced = 1;
                post(n, DBT_DEVICEARRIVAL);
            }
        }
    }
    return NULL;
}

static void notify_destroy(struct obj *o)
{
    struct notify *n = (struct notify *)o;
    __atomic_store_n(&n->stop, 1, __ATOMIC_RELEASE);
    pthread_join(n->thread, NULL);
    while (n->list)
        drop(&n->list);
    close(n->fd);
    free(n);
}

/*
 * Window handles and DBT_DEVTYP_DEVICEINTERFACE filters only. A filter for another interface
 * class registers fine but never fires: the pedals are the only devices here.
 */
EXPORT HANDLE RegisterDeviceNotificationW(HANDLE recipient, const void *filter, DWORD flags)
{
    const DEV_BROADCAST_DEVICEINTERFACE_W *f = filter;
    struct notify *n;
    if (!recipient || (flags & DEVICE_NOTIFY_SERVICE_HANDLE))
        RETURN_ERR(ERROR_INVALID_PARAMETER, NULL);
    if (!f || f->dbcc_size < offsetof(DEV_BROADCAST_DEVICEINTERFACE_W, dbcc_name) ||
        f->dbcc_devicetype != DBT_DEVTYP_DEVICEINTERFACE)
        RETURN_ERR(ERROR_INVALID_DATA, NULL);
    n = calloc(1, sizeof *n);
    if (!n)
        RETURN_ERR(ERROR_NOT_ENOUGH_MEMORY, NULL);
    n->fd = inotify_init1(IN_NONBLOCK | IN_CLOEXEC);
    if (n->fd < 0) {
        free(n);
        RETURN_ERR(ERROR_NOT_ENOUGH_MEMORY, NULL);
    }
    n->wd = -1;
    watch_dir(n, 0);
    n->hwnd = recipient;
    n->active = (flags & DEVICE_NOTIFY_ALL_INTERFACE_CLASSES) ||
                !memcmp(&f->dbcc_classguid, &hid_guid, sizeof(GUID));
    if (pthread_create(&n->thread, NULL, notify_thread, n) != 0) {
        while (n->list)
            drop(&n->list);
        close(n->fd);
        free(n);
        RETURN_ERR(ERROR_NOT_ENOUGH_MEMORY, NULL);
    }
    HANDLE h = obj_register(&n->obj, OBJ_NOTIFY, notify_destroy);
    RETURN_OK(h);
}

EXPORT BOOL UnregisterDeviceNotification(HANDLE handle)
{
    if (!obj_close(handle, OBJ_NOTIFY))
        RETURN_ERR(ERROR_INVALID_HANDLE, FALSE);
    RETURN_OK(TRUE);
}
