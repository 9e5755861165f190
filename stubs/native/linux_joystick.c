/*
 * linux_joystick.c - a stand-in for the Linux kernel's evdev joystick device
 * and for libudev, used by the host and the tests. It simulates ONE joystick
 * (/dev/input/event0); it is not a real driver.
 *
 * The host redirects "libudev.so.1" and "libc.so.6" to this library, so it
 * exports the libudev calls and the libc calls open/close/read/write/ioctl/
 * fcntl/select. Only the simulated device is answered here; every other fd or
 * path goes to the real libc. linux_joystick_* are control calls for tests.
 */
#undef _FORTIFY_SOURCE
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <fcntl.h>
#include <pthread.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <sys/eventfd.h>
#include <sys/select.h>
#include <sys/time.h>
#include <unistd.h>
#include <linux/input.h>

#define EXPORT __attribute__((visibility("default")))
#define MAX_FDS 8
#define QUEUE_LEN 256
#define MAX_MONITORS 256
#define NUM_BUTTONS 12
#define FIRST_BUTTON 304
#define NUM_EFFECTS 16
#define LONG_BYTES(bits) ((((bits) + 63) / 64) * 8) /* kernel bitmap size, 64-bit */
#define LOCK() pthread_mutex_lock(&lock)
#define UNLOCK() pthread_mutex_unlock(&lock)
#define RESOLVE() pthread_once(&resolve_once, resolve_real)

/* ---- real libc (never call our own exported names) ---- */
static int (*real_open)(const char *, int, ...);
static int (*real_close)(int);
static ssize_t (*real_read)(int, void *, size_t);
static ssize_t (*real_write)(int, const void *, size_t);
static int (*real_ioctl)(int, unsigned long, ...);
static int (*real_fcntl)(int, int, ...);
static int (*real_select)(int, fd_set *, fd_set *, fd_set *, struct timeval *);
static pthread_once_t resolve_once = PTHREAD_ONCE_INIT;

static void *real_sym(void *lib, const char *name) {
    void *p = lib ? dlsym(lib, name) : NULL;
    return p ? p : dlsym(RTLD_NEXT, name);
}

static void resolve_real(void) {
    void *lib = dlopen("libc.so.6", RTLD_NOW | RTLD_NOLOAD);
    if (!lib)
        lib = dlopen("libc.so.6", RTLD_NOW);
    real_open = real_sym(lib, "open");
    real_close = real_sym(lib, "close");
    real_read = real_sym(lib, "read");
    real_write = real_sym(lib, "write");
    real_ioctl = real_sym(lib, "ioctl");
    real_fcntl = real_sym(lib, "fcntl");
    real_select = real_sym(lib, "select");
}

/* ---- simulated device state (all guarded by lock) ---- */
struct axis { int code, min, max, fuzz, flat, value; };
struct effect { int used, owner, strong, weak; };
struct simfd {
    int fd, used, gone, signaled, head, count; /* fd is an eventfd we own */
    struct input_event q[QUEUE_LEN];
};

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static int plugged = 1;
static struct axis axes[] = {
    { ABS_X, -32768, 32767, 16, 128, 0 }, { ABS_Y, -32768, 32767, 16, 128, 0 },
    { ABS_Z, 0, 255, 0, 0, 0 },
    { ABS_RX, -32768, 32767, 16, 128, 0 }, { ABS_RY, -32768, 32767, 16, 128, 0 },
    { ABS_RZ, 0, 255, 0, 0, 0 },
    { ABS_HAT0X, -1, 1, 0, 0, 0 }, { ABS_HAT0Y, -1, 1, 0, 0, 0 },
};
#define NUM_AXES ((int)(sizeof(axes) / sizeof(axes[0])))
static unsigned char key_state[KEY_CNT / 8];
static int rel_axes; /* REL_* codes as bits (REL_X is bit 0); none unless a test gives some */
static struct simfd fds[MAX_FDS];
static struct effect effects[NUM_EFFECTS];
static int rumble_strong, rumble_weak, rumble_writes;
/* Each monitor has its own pipe, like a netlink socket: every hot-plug event is written to all
 * live monitors as one byte, 'a' (add) or 'r' (remove). */
struct udev_monitor { int pipe[2]; };
static struct udev_monitor *monitors[MAX_MONITORS];

static int read_locked(const int *v) {
    LOCK();
    int x = *v;
    UNLOCK();
    return x;
}
#define is_plugged() read_locked(&plugged)

static void set_bit(unsigned char *map, int bit) { map[bit / 8] |= (unsigned char)(1u << (bit % 8)); }

static struct simfd *find_fd(int fd) {
    for (int i = 0; i < MAX_FDS; i++)
        if (fds[i].used && fds[i].fd == fd)
            return &fds[i];
    return NULL;
}

static struct axis *find_axis(int code) {
    for (int i = 0; i < NUM_AXES; i++)
        if (axes[i].code == code)
            return &axes[i];
    return NULL;
}

/* The eventfd is readable while events are queued (or the device is gone). */
static void signal_fd(struct simfd *s) {
    uint64_t one = 1;
    if (!s->signaled && real_write(s->fd, &one, sizeof one) == sizeof one)
        s->signaled = 1;
}

static void unsignal_fd(struct simfd *s) {
    uint64_t v;
    if (s->signaled && real_read(s->fd, &v, sizeof v) == sizeof v)
        s->signaled = 0;
}

/* Queue one event to every open, live simulated fd (drop oldest on overflow). */
static void queue_event(int type, int code, int value) {
    struct input_event ev = { .type = (unsigned short)type, .code = (unsigned short)code, .value = value };
    struct timeval tv;
    gettimeofday(&tv, NULL);
    ev.input_event_sec = tv.tv_sec;
    ev.input_event_usec = tv.tv_usec;
    for (int i = 0; i < MAX_FDS; i++) {
        struct simfd *s = &fds[i];
        if (!s->used || s->gone)
            continue;
        if (s->count == QUEUE_LEN) {
            s->head = (s->head + 1) % QUEUE_LEN;
            s->count--;
        }
        s->q[(s->head + s->count++) % QUEUE_LEN] = ev;
        signal_fd(s);
    }
}

static void queue_monitor(char action) {
    for (int i = 0; i < MAX_MONITORS; i++)
        if (monitors[i])
            real_write(monitors[i]->pipe[1], &action, 1);
}

/* ---- libudev ---- */
struct udev { int refs; };
struct udev_enumerate { int subsys_set, subsys_ok, sysname_set, sysname_ok; };
struct udev_list_entry { const char *name; };
struct udev_device {
    int kind; /* 0 event0, 1 input0, 2 usb */
    const char *subsystem, *devtype, *sysname, *sysnum, *syspath, *devnode, *action;
    struct udev_device *parent;
};

#define SYS_USB "/sys/devices/virtual/simjoy"
#define SYS_INPUT SYS_USB "/input/input0"
#define SYS_EVENT SYS_INPUT "/event0"
#define DEV_EVENT(action) { 0, "input", NULL, "event0", "0", SYS_EVENT, "/dev/input/event0", action, &dev_input }

/* Static device objects: parents are borrowed from their child, ref/unref are no-ops. */
static struct udev_device dev_usb = { 2, "usb", "usb_device", "1-1", "1", SYS_USB, NULL, NULL, NULL };
static struct udev_device dev_input = { 1, "input", NULL, "input0", "0", SYS_INPUT, NULL, NULL, &dev_usb };
static struct udev_device dev_event = DEV_EVENT(NULL);
static struct udev_device dev_event_add = DEV_EVENT("add");
static struct udev_device dev_event_remove = DEV_EVENT("remove");
static struct udev_list_entry event_entry = { SYS_EVENT };

EXPORT struct udev *udev_new(void) {
    struct udev *u = calloc(1, sizeof *u);
    if (u)
        u->refs = 1;
    return u;
}

EXPORT struct udev *udev_unref(struct udev *u) {
    LOCK();
    int dead = u && --u->refs == 0;
    UNLOCK();
    if (dead)
        free(u);
    return NULL;
}

EXPORT struct udev_enumerate *udev_enumerate_new(struct udev *u) {
    return u ? calloc(1, sizeof(struct udev_enumerate)) : NULL;
}

EXPORT struct udev_enumerate *udev_enumerate_unref(struct udev_enumerate *e) {
    free(e);
    return NULL;
}

EXPORT int udev_enumerate_add_match_subsystem(struct udev_enumerate *e, const char *s) {
    if (e && s) {
        e->subsys_set = 1;
        e->subsys_ok |= strcmp(s, "input") == 0;
    }
    return 0;
}

EXPORT int udev_enumerate_add_match_sysname(struct udev_enumerate *e, const char *s) {
    if (e && s) {
        e->sysname_set = 1;
        e->sysname_ok |= strncmp(s, "event", 5) == 0;
    }
    return 0;
}

EXPORT int udev_enumerate_scan_devices(struct udev_enumerate *e) { (void)e; return 0; }

EXPORT struct udev_list_entry *udev_enumerate_get_list_entry(struct udev_enumerate *e) {
    if (!e || (e->subsys_set && !e->subsys_ok) || (e->sysname_set && !e->sysname_ok))
        return NULL;
    return is_plugged() ? &event_entry : NULL;
}

EXPORT struct udev_list_entry *udev_list_entry_get_next(struct udev_list_entry *l) { (void)l; return NULL; }
EXPORT const char *udev_list_entry_get_name(struct udev_list_entry *l) { return l ? l->name : NULL; }

EXPORT struct udev_device *udev_device_new_from_syspath(struct udev *u, const char *path) {
    if (!u || !path || !is_plugged())
        return NULL;
    if (strcmp(path, SYS_EVENT) == 0)
        return &dev_event;
    return strcmp(path, SYS_INPUT) == 0 ? &dev_input : NULL;
}

EXPORT struct udev_device *udev_device_unref(struct udev_device *d) { (void)d; return NULL; }
EXPORT struct udev_device *udev_device_get_parent(struct udev_device *d) { return d ? d->parent : NULL; }
EXPORT const char *udev_device_get_subsystem(struct udev_device *d) { return d ? d->subsystem : NULL; }
EXPORT const char *udev_device_get_devtype(struct udev_device *d) { return d ? d->devtype : NULL; }
EXPORT const char *udev_device_get_sysname(struct udev_device *d) { return d ? d->sysname : NULL; }
EXPORT const char *udev_device_get_syspath(struct udev_device *d) { return d ? d->syspath : NULL; }
EXPORT const char *udev_device_get_sysnum(struct udev_device *d) { return d ? d->sysnum : NULL; }
EXPORT const char *udev_device_get_devnode(struct udev_device *d) { return d ? d->devnode : NULL; }
EXPORT const char *udev_device_get_action(struct udev_device *d) { return d ? d->action : NULL; }
EXPORT int udev_device_get_is_initialized(struct udev_device *d) { (void)d; return 1; }

EXPORT const char *udev_device_get_property_value(struct udev_device *d, const char *key) {
    return d && key && d->kind <= 1 && strcmp(key, "ID_INPUT_JOYSTICK") == 0 ? "1" : NULL;
}

EXPORT const char *udev_device_get_sysattr_value(struct udev_device *d, const char *name) {
    static const char *attrs[][3] = { /* kind, name, value */
        { "1", "name", "Simulated Joystick" }, { "1", "id/vendor", "1209" },
        { "1", "id/product", "0001" }, { "1", "id/bustype", "0003" }, { "1", "id/version", "0111" },
        { "1", "capabilities/ev", "20000b" }, { "1", "capabilities/key", "fff000000000000 0 0 0 0" },
        { "1", "capabilities/abs", "3003f" }, { "1", "capabilities/ff", "107030000 0" },
        { "2", "manufacturer", "Simulated" }, { "2", "product", "Simulated Joystick" },
        { "2", "serial", "SIM0001" }, { "2", "idVendor", "1209" }, { "2", "idProduct", "0001" },
    };
    for (size_t i = 0; d && name && i < sizeof attrs / sizeof attrs[0]; i++)
        if (attrs[i][0][0] - '0' == d->kind && strcmp(name, attrs[i][1]) == 0)
            return attrs[i][2];
    return NULL;
}

EXPORT int udev_device_set_sysattr_value(struct udev_device *d, const char *n, const char *v) {
    (void)d; (void)n; (void)v;
    return -1;
}

EXPORT struct udev_monitor *udev_monitor_new_from_netlink(struct udev *u, const char *name) {
    (void)name;
    struct udev_monitor *m = u ? calloc(1, sizeof *m) : NULL;
    if (!m)
        return NULL;
    RESOLVE();
    LOCK();
    int slot = 0;
    while (slot < MAX_MONITORS && monitors[slot])
        slot++;
    if (slot == MAX_MONITORS || pipe2(m->pipe, O_NONBLOCK | O_CLOEXEC) != 0) {
        UNLOCK();
        free(m);
        return NULL;
    }
    monitors[slot] = m;
    UNLOCK();
    return m;
}

EXPORT int udev_monitor_filter_add_match_subsystem_devtype(struct udev_monitor *m, const char *s, const char *t) {
    (void)m; (void)s; (void)t;
    return 0;
}

EXPORT int udev_monitor_enable_receiving(struct udev_monitor *m) { (void)m; return 0; }

EXPORT int udev_monitor_get_fd(struct udev_monitor *m) {
    return m ? m->pipe[0] : -1;
}

EXPORT struct udev_device *udev_monitor_receive_device(struct udev_monitor *m) {
    struct udev_device *d = NULL;
    char c;
    if (!m)
        return NULL;
    RESOLVE();
    if (real_read(m->pipe[0], &c, 1) == 1)
        d = c == 'a' ? &dev_event_add : &dev_event_remove;
    return d;
}

/* ---- libc ---- */
static int is_event0(const char *p) { return p && strcmp(p, "/dev/input/event0") == 0; }

EXPORT int open(const char *path, int flags, ...) {
    mode_t mode = 0;
    RESOLVE();
    if ((flags & O_CREAT) || (flags & O_TMPFILE) == O_TMPFILE) {
        va_list ap;
        va_start(ap, flags);
        mode = (mode_t)va_arg(ap, int);
        va_end(ap);
    }
    if (!is_event0(path))
        return real_open(path, flags, mode);

    int fd = -1, err = ENOENT;
    LOCK();
    if (plugged) {
        struct simfd *s = NULL;
        for (int i = 0; i < MAX_FDS && !s; i++)
            if (!fds[i].used)
                s = &fds[i];
        err = EMFILE;
        if (s && (fd = eventfd(0, EFD_NONBLOCK | ((flags & O_CLOEXEC) ? EFD_CLOEXEC : 0))) >= 0) {
            memset(s, 0, sizeof *s);
            s->fd = fd;
            s->used = 1;
        } else if (s) {
            err = errno;
        }
    }
    UNLOCK();
    if (fd < 0)
        errno = err;
    return fd;
}

EXPORT int close(int fd) {
    RESOLVE();
    LOCK();
    struct simfd *s = find_fd(fd);
    if (s) {
        s->used = 0;
        for (int i = 0; i < NUM_EFFECTS; i++) /* the kernel erases a closing file's effects */
            if (effects[i].used && effects[i].owner == fd)
                effects[i].used = 0;
    }
    UNLOCK();
    return real_close(fd);
}

EXPORT int fcntl(int fd, int cmd, ...) {
    va_list ap;
    va_start(ap, cmd);
    long arg = va_arg(ap, long); /* garbage but harmless when cmd takes no argument */
    va_end(ap);
    RESOLVE();
    return real_fcntl(fd, cmd, arg);
}

EXPORT int select(int nfds, fd_set *r, fd_set *w, fd_set *e, struct timeval *tv) {
    RESOLVE();
    return real_select(nfds, r, w, e, tv);
}

EXPORT ssize_t read(int fd, void *buf, size_t n) {
    RESOLVE();
    LOCK();
    struct simfd *s = find_fd(fd);
    if (!s) {
        UNLOCK();
        return real_read(fd, buf, n);
    }
    ssize_t ret = -1;
    int err = s->gone ? ENODEV : n < sizeof(struct input_event) ? EINVAL : !s->count ? EAGAIN : 0;
    if (!err) {
        struct input_event *out = buf;
        size_t k = 0;
        for (; s->count > 0 && (k + 1) * sizeof *out <= n; k++, s->count--) {
            out[k] = s->q[s->head];
            s->head = (s->head + 1) % QUEUE_LEN;
        }
        if (!s->count)
            unsignal_fd(s);
        ret = (ssize_t)(k * sizeof *out);
    }
    UNLOCK();
    if (ret < 0)
        errno = err;
    return ret;
}

EXPORT ssize_t write(int fd, const void *buf, size_t n) {
    RESOLVE();
    LOCK();
    struct simfd *s = find_fd(fd);
    if (!s) {
        UNLOCK();
        return real_write(fd, buf, n);
    }
    const struct input_event *ev = buf;
    for (size_t i = 0; !s->gone && i < n / sizeof *ev; i++) {
        if (ev[i].type != EV_FF || ev[i].code >= NUM_EFFECTS)
            continue; /* FF_GAIN, FF_AUTOCENTER and other events are accepted and ignored */
        struct effect *f = &effects[ev[i].code];
        int on = ev[i].value > 0 && f->used;
        rumble_strong = on ? f->strong : 0;
        rumble_weak = on ? f->weak : 0;
        rumble_writes++;
    }
    int gone = s->gone;
    UNLOCK();
    if (gone)
        errno = ENODEV;
    return gone ? -1 : (ssize_t)n;
}

/* Copy at most len bytes of a bitmap of `bytes` bytes; return the count, like the kernel. */
static int copy_bits(void *arg, const unsigned char *map, int bytes, int len) {
    int k = len < bytes ? len : bytes;
    memcpy(arg, map, (size_t)k);
    return k;
}

static int sim_ioctl(struct simfd *s, unsigned long req, void *arg) {
    static const int ff_bits[] = { FF_RUMBLE, FF_PERIODIC, FF_SQUARE, FF_TRIANGLE, FF_SINE, FF_GAIN };
    int size = (int)((req >> 16) & 0x3fff), type = (int)((req >> 8) & 0xff), nr = (int)(req & 0xff);
    unsigned char map[KEY_CNT / 8] = { 0 };

    if (s->gone)
        return -ENODEV;
    if (type != 'E')
        return -EINVAL;
    if (nr == 0x81) { /* EVIOCRMFF: the argument is the effect id itself */
        long id = (long)arg;
        if (id >= 0 && id < NUM_EFFECTS)
            effects[id].used = 0;
        return 0;
    }
    if (!arg)
        return -EFAULT;
    if (nr >= 0x20 && nr < 0x40) { /* EVIOCGBIT(ev, len) */
        switch (nr - 0x20) {
        case 0:
            set_bit(map, EV_SYN); set_bit(map, EV_KEY); set_bit(map, EV_ABS); set_bit(map, EV_FF);
            if (rel_axes)
                set_bit(map, EV_REL);
            return copy_bits(arg, map, LONG_BYTES(EV_CNT), size);
        case EV_KEY:
            for (int i = 0; i < NUM_BUTTONS; i++)
                set_bit(map, FIRST_BUTTON + i);
            return copy_bits(arg, map, LONG_BYTES(KEY_CNT), size);
        case EV_REL:
            for (int i = 0; i < REL_CNT; i++)
                if (rel_axes & (1 << i))
                    set_bit(map, i);
            return copy_bits(arg, map, LONG_BYTES(REL_CNT), size);
        case EV_ABS:
            for (int i = 0; i < NUM_AXES; i++)
                set_bit(map, axes[i].code);
            return copy_bits(arg, map, LONG_BYTES(ABS_CNT), size);
        case EV_FF:
            for (size_t i = 0; i < sizeof ff_bits / sizeof ff_bits[0]; i++)
                set_bit(map, ff_bits[i]);
            return copy_bits(arg, map, LONG_BYTES(FF_CNT), size);
        case EV_MSC: case EV_SW: case EV_LED: case EV_SND: /* known types, no bits set */
            return copy_bits(arg, map, 8, size);
        default:
            return -EINVAL;
        }
    }
    if (nr == 0x18) /* EVIOCGKEY(len) */
        return copy_bits(arg, key_state, (int)sizeof key_state, size);
    if (nr >= 0x40 && nr < 0x80) { /* EVIOCGABS(abs) */
        struct axis *a = find_axis(nr - 0x40);
        if (!a)
            return -EINVAL;
        struct input_absinfo ai = { a->value, a->min, a->max, a->fuzz, a->flat, 0 };
        memcpy(arg, &ai, (size_t)size < sizeof ai ? (size_t)size : sizeof ai);
        return 0;
    }
    if (nr == 0x84) { /* EVIOCGEFFECTS */
        *(int *)arg = NUM_EFFECTS;
        return 0;
    }
    if (nr == 0x80) { /* EVIOCSFF: upload (id -1 = new) */
        struct ff_effect *fe = arg;
        int id = fe->id;
        if (id == -1) {
            for (id = 0; id < NUM_EFFECTS && effects[id].used; id++)
                ;
            if (id == NUM_EFFECTS)
                return -ENOSPC;
            fe->id = (short)id;
        } else if (id < 0 || id >= NUM_EFFECTS) {
            return -EINVAL;
        }
        struct effect *f = &effects[id];
        f->used = 1;
        f->owner = s->fd;
        f->strong = f->weak = 0;
        if (fe->type == FF_RUMBLE) {
            f->strong = fe->u.rumble.strong_magnitude;
            f->weak = fe->u.rumble.weak_magnitude;
        } else if (fe->type == FF_PERIODIC) { /* |magnitude| (s16) scaled to 0..65535 */
            int m = abs((int)fe->u.periodic.magnitude) * 2;
            f->strong = f->weak = m > 65535 ? 65535 : m;
        }
        return 0;
    }
    return -EINVAL;
}

EXPORT int ioctl(int fd, unsigned long request, ...) {
    va_list ap;
    va_start(ap, request);
    void *arg = va_arg(ap, void *);
    va_end(ap);
    RESOLVE();
    LOCK();
    struct simfd *s = find_fd(fd);
    if (!s) {
        UNLOCK();
        return real_ioctl(fd, request, arg);
    }
    int r = sim_ioctl(s, request, arg);
    UNLOCK();
    if (r < 0)
        errno = -r;
    return r < 0 ? -1 : r;
}

/* ---- control exports for the host and tests ---- */
EXPORT void linux_joystick_plug(void) {
    RESOLVE();
    LOCK();
    if (!plugged) {
        plugged = 1;
        queue_monitor('a');
    }
    UNLOCK();
}

EXPORT void linux_joystick_unplug(void) {
    RESOLVE();
    LOCK();
    if (plugged) {
        plugged = 0;
        for (int i = 0; i < MAX_FDS; i++)
            if (fds[i].used) {
                fds[i].gone = 1;
                signal_fd(&fds[i]); /* wake selects; read then fails with ENODEV */
            }
        queue_monitor('r');
    }
    UNLOCK();
}

EXPORT int linux_joystick_is_plugged(void) { return is_plugged(); }

EXPORT void linux_joystick_axis(int code, int value) {
    RESOLVE();
    LOCK();
    struct axis *a = find_axis(code);
    if (a) {
        a->value = value < a->min ? a->min : value > a->max ? a->max : value;
        queue_event(EV_ABS, code, a->value);
        queue_event(EV_SYN, SYN_REPORT, 0);
    }
    UNLOCK();
}

EXPORT void linux_joystick_button(int index, int pressed) {
    if (index < 0 || index >= NUM_BUTTONS)
        return;
    int code = FIRST_BUTTON + index;
    RESOLVE();
    LOCK();
    if (pressed)
        set_bit(key_state, code);
    else
        key_state[code / 8] &= (unsigned char)~(1u << (code % 8));
    queue_event(EV_KEY, code, pressed ? 1 : 0);
    queue_event(EV_SYN, SYN_REPORT, 0);
    UNLOCK();
}

/* Gives the device the relative axes of the mask (bit n is REL code n), as a trackball has;
 * the plug-in sees them when it next opens the device. */
EXPORT void linux_joystick_relative(int mask) {
    LOCK();
    rel_axes = mask & ((1 << REL_CNT) - 1);
    UNLOCK();
}

EXPORT void linux_joystick_move(int code, int delta) {
    RESOLVE();
    LOCK();
    if (code >= 0 && code < REL_CNT && (rel_axes & (1 << code))) {
        queue_event(EV_REL, code, delta);
        queue_event(EV_SYN, SYN_REPORT, 0);
    }
    UNLOCK();
}

EXPORT void linux_joystick_hat(int x, int y) {
    RESOLVE();
    LOCK();
    axes[NUM_AXES - 2].value = x < 0 ? -1 : x > 0; /* ABS_HAT0X */
    axes[NUM_AXES - 1].value = y < 0 ? -1 : y > 0; /* ABS_HAT0Y */
    queue_event(EV_ABS, ABS_HAT0X, axes[NUM_AXES - 2].value);
    queue_event(EV_ABS, ABS_HAT0Y, axes[NUM_AXES - 1].value);
    queue_event(EV_SYN, SYN_REPORT, 0);
    UNLOCK();
}

EXPORT int linux_joystick_rumble(int *strong, int *weak) {
    LOCK();
    if (strong)
        *strong = rumble_strong;
    if (weak)
        *weak = rumble_weak;
    int n = rumble_writes;
    UNLOCK();
    return n;
}
