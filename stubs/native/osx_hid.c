/*
 * osx_hid.c - a stand-in for the macOS frameworks CoreFoundation, IOKit
 * (registry, HID manager/device/element/queue/value, power assertions),
 * OSServices and ForceFeedback, for ONE simulated HID gamepad, used by the
 * host and the tests. It is not a real HID stack.
 *
 * The host maps the frameworks' absolute paths to this library. The gamepad is
 * a USB device (page 1 / usage 5 collection with X, Y, Z, Rz, a hat and 12
 * buttons) whose 7-byte input report is: X, Y, Z, Rz (0-255), hat (low nibble,
 * 0-7 clockwise from up, 8 = centred), buttons 1-12 (bits, little-endian).
 * Each report changes its elements' values: queues that monitor them get the
 * values, and input-report callbacks get the report. The run-loop callbacks
 * (device matched/removed, values available, input reports) are delivered by
 * osx_hid_pump(), which the host calls each frame on the thread that
 * scheduled them. osx_hid_* are control calls for the host and tests.
 */
#define _GNU_SOURCE
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#define EXPORT __attribute__((visibility("default")))
#define LOCK() pthread_mutex_lock(&lock)
#define UNLOCK() pthread_mutex_unlock(&lock)
#define REPORT_SIZE 7
#define REPORT_LOG 32
#define NUM_ELEMENTS 18 /* the collection, 4 axes, the hat, 12 buttons */
#define NUM_AXES 4
#define NUM_BUTTONS 12
#define MAX_QUEUED 32
#define SERVICE_BASE 0x1000u /* service id = base + plug generation */
#define ITERATOR_BASE 0x7000u
#define VENDOR_ID 0x1209

typedef long CFIndex;
typedef unsigned long CFTypeID;
typedef uint16_t UniChar;
typedef struct { CFIndex location, length; } CFRange;

enum { T_STRING = 1, T_NUMBER, T_ARRAY, T_DICT, T_RUNLOOP, T_MANAGER, T_DEVICE, T_ELEMENT, T_QUEUE, T_VALUE };

/* One record for every kind of CF object; each kind uses its own fields. */
typedef struct Obj {
    CFTypeID type;
    int refs, keep;           /* keep: static, never freed */
    struct Obj *next;         /* the list of heap objects */
    UniChar *chars;           /* string */
    CFIndex length;
    int64_t number;           /* number */
    int size;
    struct Obj **items, **keys; /* array, dictionary values and keys, queue values */
    CFIndex count, cap;
    struct Obj *loop;         /* run loop the manager, queue or device is scheduled on */
    void *callback, *callback2, *context, *context2;
    int open, present;        /* manager: opened; generation of the device announced */
    unsigned service;         /* device */
    int opened;
    uint8_t *buffer;
    CFIndex bufferLength;
    long seenReports;
    uint32_t page, usage, cookie, elementType, reportSize; /* element */
    CFIndex min, max;
    int nullState, value;
    struct Obj *parent, *children;
    struct Obj *device;       /* queue: its device; manager: its matching array */
    struct Obj *monitored[NUM_ELEMENTS];
    int monitoredCount, started, depth;
    struct Obj *element;      /* value */
} Obj;

static pthread_mutex_t lock = PTHREAD_RECURSIVE_MUTEX_INITIALIZER_NP;
static Obj *heap;
static __thread Obj *current_loop;
static Obj elements[NUM_ELEMENTS], children_array;

/* Plugged from the start, as a generic gamepad, at rest. */
static const uint8_t rest[REPORT_SIZE] = { 128, 128, 128, 128, 8, 0, 0 };
static struct { int plugged, generation, product; uint8_t report[REPORT_SIZE]; } pad = { 1, 1, 0x0001, { 128, 128, 128, 128, 8 } };
static uint8_t report_log[REPORT_LOG][REPORT_SIZE];
static long report_count;
static int iterator_left[64], next_iterator;
static int rumble_left, rumble_right, rumble_updates, rumble_inits, sleep_calls;

/* ---- CoreFoundation ---- */

static UniChar mode_chars[] = u"kCFRunLoopDefaultMode";
static Obj mode_string = { .type = T_STRING, .keep = 1, .chars = mode_chars, .length = 21 };
EXPORT const void *kCFRunLoopDefaultMode = &mode_string;
/* Only their addresses are passed; arrays and dictionaries always retain what they hold. */
EXPORT const CFIndex kCFTypeArrayCallBacks[5], kCFTypeDictionaryKeyCallBacks[6], kCFTypeDictionaryValueCallBacks[5];

static Obj *new_obj(CFTypeID type) {
    Obj *o = calloc(1, sizeof(Obj));
    o->type = type;
    o->refs = 1;
    LOCK();
    o->next = heap;
    heap = o;
    UNLOCK();
    return o;
}

EXPORT const void *CFRetain(Obj *o) {
    LOCK();
    if (o && !o->keep) o->refs++;
    UNLOCK();
    return o;
}

EXPORT void CFRelease(Obj *o) {
    if (!o || o->keep) return;
    LOCK();
    if (--o->refs > 0) { UNLOCK(); return; }
    for (Obj **p = &heap; *p; p = &(*p)->next)
        if (*p == o) { *p = o->next; break; }
    for (CFIndex i = 0; i < o->count; i++) {
        CFRelease(o->items[i]);
        if (o->keys) CFRelease(o->keys[i]);
    }
    if (o->type == T_MANAGER || o->type == T_QUEUE) CFRelease(o->device); /* matching array, queue's device */
    UNLOCK();
    free(o->items);
    free(o->keys);
    free(o->chars);
    free(o);
}

EXPORT CFTypeID CFGetTypeID(Obj *o) { return o ? o->type : 0; }
EXPORT CFTypeID CFStringGetTypeID(void) { return T_STRING; }
EXPORT CFTypeID CFNumberGetTypeID(void) { return T_NUMBER; }
EXPORT CFTypeID CFArrayGetTypeID(void) { return T_ARRAY; }

static Obj *new_string(const char *text) {
    Obj *s = new_obj(T_STRING);
    s->length = strlen(text);
    s->chars = malloc(s->length * sizeof(UniChar) + 1);
    for (CFIndex i = 0; i < s->length; i++) s->chars[i] = (unsigned char)text[i];
    return s;
}

static int string_is(const Obj *s, const char *text) {
    if (!s || s->type != T_STRING || s->length != (CFIndex)strlen(text)) return 0;
    for (CFIndex i = 0; i < s->length; i++)
        if (s->chars[i] != (unsigned char)text[i]) return 0;
    return 1;
}

EXPORT Obj *CFStringCreateWithCharacters(void *allocator, const UniChar *chars, CFIndex length) {
    Obj *s = new_obj(T_STRING);
    s->length = length;
    s->chars = malloc(length * sizeof(UniChar) + 1);
    memcpy(s->chars, chars, length * sizeof(UniChar));
    return s;
}

EXPORT CFIndex CFStringGetLength(Obj *s) { return s->length; }

EXPORT void CFStringGetCharacters(Obj *s, CFRange range, UniChar *buffer) {
    memcpy(buffer, s->chars + range.location, range.length * sizeof(UniChar));
}

/* Byte size of a CFNumberType: SInt8/Char 1, SInt16/Short 2, SInt32/Int/Float32/Float 4, else 8. */
static int number_size(int type) {
    switch (type) {
    case 1: case 7: return 1;
    case 2: case 8: return 2;
    case 3: case 5: case 9: case 12: return 4;
    default: return 8;
    }
}

EXPORT Obj *CFNumberCreate(void *allocator, int type, const void *value) {
    Obj *n = new_obj(T_NUMBER);
    n->size = number_size(type);
    switch (n->size) {
    case 1: n->number = *(const int8_t *)value; break;
    case 2: n->number = *(const int16_t *)value; break;
    case 4: n->number = *(const int32_t *)value; break;
    default: n->number = *(const int64_t *)value; break;
    }
    return n;
}

/* Boolean in the framework; an int here so the caller's 4-byte bool reads clean. */
EXPORT int CFNumberGetValue(Obj *n, int type, void *value) {
    switch (number_size(type)) {
    case 1: *(int8_t *)value = (int8_t)n->number; break;
    case 2: *(int16_t *)value = (int16_t)n->number; break;
    case 4: *(int32_t *)value = (int32_t)n->number; break;
    default: *(int64_t *)value = n->number; break;
    }
    return 1;
}

EXPORT CFIndex CFNumberGetByteSize(Obj *n) { return n->size; }

static Obj *keep_number(int64_t value) {
    Obj *n = new_obj(T_NUMBER);
    n->number = value;
    n->size = 4;
    n->keep = 1;
    return n;
}

EXPORT Obj *CFRunLoopGetCurrent(void) {
    if (!current_loop) {
        current_loop = new_obj(T_RUNLOOP);
        current_loop->keep = 1;
    }
    return current_loop;
}

static void append(Obj *a, Obj *key, Obj *value) {
    LOCK();
    if (a->count == a->cap) {
        a->cap = a->cap ? a->cap * 2 : 8;
        a->items = realloc(a->items, a->cap * sizeof(Obj *));
        if (key || a->keys) a->keys = realloc(a->keys, a->cap * sizeof(Obj *));
    }
    if (key) a->keys[a->count] = (Obj *)CFRetain(key);
    a->items[a->count++] = (Obj *)CFRetain(value);
    UNLOCK();
}

EXPORT Obj *CFArrayCreateMutable(void *allocator, CFIndex capacity, const void *callbacks) { return new_obj(T_ARRAY); }
EXPORT void CFArrayAppendValue(Obj *a, Obj *value) { append(a, NULL, value); }
EXPORT CFIndex CFArrayGetCount(Obj *a) { return a->count; }
EXPORT Obj *CFArrayGetValueAtIndex(Obj *a, CFIndex i) { return a->items[i]; }

EXPORT Obj *CFDictionaryCreateMutable(void *allocator, CFIndex capacity, const void *keyCallbacks, const void *valueCallbacks) {
    return new_obj(T_DICT);
}

EXPORT void CFDictionarySetValue(Obj *d, Obj *key, Obj *value) {
    for (CFIndex i = 0; i < d->count; i++) {
        Obj *k = d->keys[i];
        if (k == key || (key->type == T_STRING && k->type == T_STRING && k->length == key->length &&
                         !memcmp(k->chars, key->chars, key->length * sizeof(UniChar)))) {
            CFRetain(value);
            CFRelease(d->items[i]);
            d->items[i] = value;
            return;
        }
    }
    append(d, key, value);
}

/* ---- the simulated gamepad ---- */

static unsigned current_service(void) { return pad.plugged ? SERVICE_BASE + pad.generation : 0; }

/* An element's value in a report. */
static int element_value(int i, const uint8_t *r) {
    if (i <= 4) return r[i - 1];
    if (i == 5) return r[4] & 0x0F;
    return ((r[5] | r[6] << 8) >> (i - 6)) & 1;
}

static void init_elements(void) {
    static const uint32_t axes[] = { 0x30, 0x31, 0x32, 0x35 };
    if (elements[0].type) return;
    children_array.type = T_ARRAY;
    children_array.keep = 1;
    children_array.items = malloc((NUM_ELEMENTS - 1) * sizeof(Obj *));
    for (int i = 0; i < NUM_ELEMENTS; i++) {
        Obj *e = &elements[i];
        e->type = T_ELEMENT;
        e->keep = 1;
        e->cookie = i + 1;
        if (i == 0) {         /* the application collection */
            e->elementType = 513;
            e->page = 1;
            e->usage = 5;
            e->children = &children_array;
            continue;
        }
        e->parent = &elements[0];
        e->value = element_value(i, pad.report);
        children_array.items[children_array.count++] = e;
        if (i <= 4) {         /* Input_Misc axes */
            e->elementType = 1, e->page = 1, e->usage = axes[i - 1], e->max = 255, e->reportSize = 8;
        } else if (i == 5) {  /* the hat */
            e->elementType = 1, e->page = 1, e->usage = 0x39, e->max = 7, e->nullState = 1, e->reportSize = 4;
        } else {              /* Input_Button */
            e->elementType = 2, e->page = 9, e->usage = i - 5, e->max = 1, e->reportSize = 1;
        }
    }
}

static void queue_value(Obj *q, Obj *element) {
    Obj *v = new_obj(T_VALUE);
    v->element = element;
    v->number = element->value;
    if (q->count == q->depth) { /* full: the oldest value goes */
        CFRelease(q->items[0]);
        memmove(q->items, q->items + 1, --q->count * sizeof(Obj *));
    }
    append(q, NULL, v);
    CFRelease(v);
}

/* A new input report: it is logged for input-report callbacks, and each element whose value it
 * changes is queued in every started queue of the gamepad that monitors it. */
static void osx_hid_report(const uint8_t *report, int length) {
    if (!pad.plugged) return;
    init_elements();
    LOCK();
    memcpy(pad.report, report, length < REPORT_SIZE ? length : REPORT_SIZE);
    memcpy(report_log[report_count++ % REPORT_LOG], pad.report, REPORT_SIZE);
    for (int i = 1; i < NUM_ELEMENTS; i++) {
        int value = element_value(i, pad.report);
        if (value == elements[i].value) continue;
        elements[i].value = value;
        for (Obj *q = heap; q; q = q->next) {
            if (q->type != T_QUEUE || !q->started || q->device->service != current_service()) continue;
            for (int k = 0; k < q->monitoredCount; k++)
                if (q->monitored[k] == &elements[i]) queue_value(q, &elements[i]);
        }
    }
    UNLOCK();
}

EXPORT void osx_hid_plug(int productId) {
    if (pad.plugged) return;
    init_elements();
    pad.plugged = 1;
    pad.generation++;
    pad.product = productId;
    memcpy(pad.report, rest, REPORT_SIZE);
    for (int i = 1; i < NUM_ELEMENTS; i++) elements[i].value = element_value(i, rest);
}

EXPORT void osx_hid_unplug(void) { pad.plugged = 0; }
EXPORT int osx_hid_is_plugged(void) { return pad.plugged; }

EXPORT void osx_hid_axis(int index, int value) {
    if (index < 0 || index >= NUM_AXES) return;
    uint8_t r[REPORT_SIZE];
    memcpy(r, pad.report, REPORT_SIZE);
    r[index] = (uint8_t)value;
    osx_hid_report(r, REPORT_SIZE);
}

EXPORT void osx_hid_button(int index, int pressed) {
    if (index < 0 || index >= NUM_BUTTONS) return;
    uint8_t r[REPORT_SIZE];
    memcpy(r, pad.report, REPORT_SIZE);
    if (pressed) r[5 + index / 8] |= 1 << index % 8;
    else r[5 + index / 8] &= ~(1 << index % 8);
    osx_hid_report(r, REPORT_SIZE);
}

EXPORT void osx_hid_hat(int value) {
    uint8_t r[REPORT_SIZE];
    memcpy(r, pad.report, REPORT_SIZE);
    r[4] = (r[4] & 0xF0) | (value < 0 || value > 7 ? 8 : value);
    osx_hid_report(r, REPORT_SIZE);
}

/* ---- IOKit registry ---- */

EXPORT Obj *IOServiceMatching(const char *name) { return new_obj(T_DICT); }

/* Consumes the matching dictionary; the gamepad matches the plug-in's IOHIDDevice class. */
EXPORT int IOServiceGetMatchingServices(unsigned port, Obj *matching, unsigned *iterator) {
    CFRelease(matching);
    LOCK();
    int k = next_iterator++ % 64;
    iterator_left[k] = pad.plugged;
    UNLOCK();
    *iterator = ITERATOR_BASE + k;
    return 0;
}

EXPORT unsigned IOIteratorNext(unsigned iterator) {
    unsigned k = iterator - ITERATOR_BASE;
    if (k >= 64 || !iterator_left[k] || !pad.plugged) return 0;
    iterator_left[k] = 0;
    return current_service();
}

EXPORT int IOObjectRetain(unsigned object) { return 0; }
EXPORT int IOObjectRelease(unsigned object) { return 0; }

/* The gamepad's driver is the 360-controller class, so rumble is offered. */
EXPORT int IOObjectConformsTo(unsigned object, const char *className) {
    return object == current_service() && !strcmp(className, "Xbox360ControllerClass");
}

/* ---- IOKit HID device, element, value ---- */

EXPORT CFTypeID IOHIDDeviceGetTypeID(void) { return T_DEVICE; }
EXPORT CFTypeID IOHIDElementGetTypeID(void) { return T_ELEMENT; }

static Obj *new_device(unsigned service) {
    Obj *d = new_obj(T_DEVICE);
    d->service = service;
    return d;
}

EXPORT Obj *IOHIDDeviceCreate(void *allocator, unsigned service) {
    return service && service == current_service() ? new_device(service) : NULL;
}

EXPORT int IOHIDDeviceOpen(Obj *d, unsigned options) {
    if (d->service != current_service()) return (int)0xE00002D8; /* kIOReturnNotAttached */
    LOCK();
    d->opened++;
    UNLOCK();
    return 0;
}

EXPORT int IOHIDDeviceClose(Obj *d, unsigned options) {
    LOCK();
    if (d->opened > 0) d->opened--;
    UNLOCK();
    return 0;
}

EXPORT Obj *IOHIDDeviceGetProperty(Obj *d, Obj *key) {
    static const char *names[] = { "Product", "Manufacturer", "SerialNumber", "Transport", "VendorID", "ProductID",
                                   "VersionNumber", "LocationID", "PrimaryUsagePage", "PrimaryUsage",
                                   "MaxInputReportSize", "MaxOutputReportSize" };
    static Obj *values[12];
    if (!values[0]) {
        const char *texts[] = { "Simulated Gamepad", "Stand-in", "SIM-0001", "USB" };
        const int64_t numbers[] = { VENDOR_ID, 0, 0x0100, 0x14200000, 1, 5, REPORT_SIZE, 0 };
        for (int i = 0; i < 12; i++) {
            values[i] = i < 4 ? new_string(texts[i]) : keep_number(numbers[i - 4]);
            values[i]->keep = 1;
        }
    }
    values[5]->number = pad.product;
    for (int i = 0; i < 12; i++)
        if (key && key->type == T_STRING && string_is(key, names[i])) return values[i];
    return NULL;
}

/* Boolean in the framework; an int here (see CFNumberGetValue). */
EXPORT int IOHIDDeviceSetProperty(Obj *d, Obj *key, Obj *value) { return 1; }

EXPORT Obj *IOHIDDeviceCopyMatchingElements(Obj *d, Obj *matching, unsigned options) {
    init_elements();
    Obj *a = new_obj(T_ARRAY);
    for (int i = 0; i < NUM_ELEMENTS; i++) append(a, NULL, &elements[i]);
    return a;
}

EXPORT void IOHIDDeviceScheduleWithRunLoop(Obj *d, Obj *loop, Obj *mode) { d->loop = loop; }
EXPORT void IOHIDDeviceUnscheduleFromRunLoop(Obj *d, Obj *loop, Obj *mode) { d->loop = NULL; }

EXPORT void IOHIDDeviceRegisterInputReportCallback(Obj *d, uint8_t *report, CFIndex length, void *callback, void *context) {
    d->buffer = report;
    d->bufferLength = length;
    d->callback = callback;
    d->context = context;
    d->seenReports = report_count;
}

EXPORT Obj *IOHIDElementGetParent(Obj *e) { return e->parent; }
EXPORT Obj *IOHIDElementGetChildren(Obj *e) { return e->children; }
EXPORT uint32_t IOHIDElementGetCookie(Obj *e) { return e->cookie; }
EXPORT uint32_t IOHIDElementGetType(Obj *e) { return e->elementType; }
EXPORT uint32_t IOHIDElementGetUsagePage(Obj *e) { return e->page; }
EXPORT uint32_t IOHIDElementGetUsage(Obj *e) { return e->usage; }
/* Boolean in the framework; ints here (see CFNumberGetValue). */
EXPORT int IOHIDElementIsRelative(Obj *e) { return 0; }
EXPORT int IOHIDElementIsWrapping(Obj *e) { return 0; }
EXPORT int IOHIDElementIsArray(Obj *e) { return 0; }
EXPORT int IOHIDElementHasNullState(Obj *e) { return e->nullState; }
EXPORT Obj *IOHIDElementGetName(Obj *e) { return NULL; }
EXPORT uint32_t IOHIDElementGetReportSize(Obj *e) { return e->reportSize; }
EXPORT CFIndex IOHIDElementGetLogicalMin(Obj *e) { return e->min; }
EXPORT CFIndex IOHIDElementGetLogicalMax(Obj *e) { return e->max; }

EXPORT CFIndex IOHIDValueGetIntegerValue(Obj *v) { return v->number; }
EXPORT Obj *IOHIDValueGetElement(Obj *v) { return v->element; }

/* ---- IOKit HID manager and queue ---- */

EXPORT Obj *IOHIDManagerCreate(void *allocator, unsigned options) { return new_obj(T_MANAGER); }

EXPORT void IOHIDManagerSetDeviceMatchingMultiple(Obj *m, Obj *matching) {
    CFRetain(matching);
    CFRelease(m->device);
    m->device = matching;
}

EXPORT void IOHIDManagerRegisterDeviceMatchingCallback(Obj *m, void *callback, void *context) { m->callback = callback, m->context = context; }
EXPORT void IOHIDManagerRegisterDeviceRemovalCallback(Obj *m, void *callback, void *context) { m->callback2 = callback, m->context2 = context; }
EXPORT void IOHIDManagerScheduleWithRunLoop(Obj *m, Obj *loop, Obj *mode) { m->loop = loop; }
EXPORT void IOHIDManagerUnscheduleFromRunLoop(Obj *m, Obj *loop, Obj *mode) { m->loop = NULL; }
/* After open, the next pump announces the gamepad if it is plugged. */
EXPORT int IOHIDManagerOpen(Obj *m, unsigned options) { m->open = 1, m->present = 0; return 0; }
EXPORT int IOHIDManagerClose(Obj *m, unsigned options) { m->open = 0; return 0; }

EXPORT Obj *IOHIDQueueCreate(void *allocator, Obj *device, CFIndex depth, unsigned options) {
    Obj *q = new_obj(T_QUEUE);
    q->device = (Obj *)CFRetain(device);
    q->depth = depth > 0 && depth < MAX_QUEUED ? depth : MAX_QUEUED;
    return q;
}

EXPORT void IOHIDQueueAddElement(Obj *q, Obj *e) {
    for (int k = 0; k < q->monitoredCount; k++)
        if (q->monitored[k] == e) return;
    if (q->monitoredCount < NUM_ELEMENTS) q->monitored[q->monitoredCount++] = e;
}

EXPORT void IOHIDQueueRegisterValueAvailableCallback(Obj *q, void *callback, void *context) { q->callback = callback, q->context = context; }
EXPORT void IOHIDQueueScheduleWithRunLoop(Obj *q, Obj *loop, Obj *mode) { q->loop = loop; }
EXPORT void IOHIDQueueUnscheduleFromRunLoop(Obj *q, Obj *loop, Obj *mode) { q->loop = NULL; }
EXPORT void IOHIDQueueStart(Obj *q) { q->started = 1; }
EXPORT void IOHIDQueueStop(Obj *q) { q->started = 0; }

/* The oldest value, which the caller now owns, or NULL. */
EXPORT Obj *IOHIDQueueCopyNextValueWithTimeout(Obj *q, double timeout) {
    LOCK();
    Obj *v = NULL;
    if (q->count > 0) {
        v = q->items[0];
        memmove(q->items, q->items + 1, --q->count * sizeof(Obj *));
    }
    UNLOCK();
    return v;
}

/* ---- the run loop ---- */

typedef void (*DeviceCallback)(void *context, int result, void *sender, Obj *device);
typedef void (*ValueCallback)(void *context, int result, void *sender);
typedef void (*ReportCallback)(void *context, int result, void *sender, int type, uint32_t id, uint8_t *report, CFIndex length);

static void run(Obj *o) {
    if (o->type == T_MANAGER && o->open) {
        int was = o->present, now = pad.plugged ? pad.generation : 0;
        if (was == now) return;
        Obj *device = new_device(SERVICE_BASE + (now ? now : was));
        o->present = now;
        if (was && o->callback2) ((DeviceCallback)o->callback2)(o->context2, 0, o, device);
        if (now) ((DeviceCallback)o->callback)(o->context, 0, o, device);
        CFRelease(device);
    } else if (o->type == T_QUEUE && o->started && o->count > 0) {
        ((ValueCallback)o->callback)(o->context, 0, o);
    } else if (o->type == T_DEVICE && o->opened && o->service == current_service()) {
        if (report_count - o->seenReports > REPORT_LOG) o->seenReports = report_count - REPORT_LOG;
        while (o->callback && o->seenReports < report_count) {
            CFIndex length = o->bufferLength < REPORT_SIZE ? o->bufferLength : REPORT_SIZE;
            memcpy(o->buffer, report_log[o->seenReports++ % REPORT_LOG], length);
            ((ReportCallback)o->callback)(o->context, 0, o, 0, 0, o->buffer, length);
        }
    }
}

/* Runs the calling thread's run loop once: managers announce the gamepad's arrival or removal,
 * queues holding values call back, and devices pass on the reports made since their last call. */
EXPORT void osx_hid_pump(void) {
    Obj *due[256];
    int n = 0;
    Obj *loop = CFRunLoopGetCurrent();
    LOCK();
    for (Obj *o = heap; o && n < 256; o = o->next)
        if (o->loop == loop && o->callback) due[n++] = (Obj *)CFRetain(o);
    UNLOCK();
    for (int i = 0; i < n; i++) {
        if (due[i]->loop == loop) run(due[i]);
        CFRelease(due[i]);
    }
}

/* ---- ForceFeedback ---- */

typedef struct { uint32_t size, command; uint8_t *in; uint32_t inSize; void *out; uint32_t outSize; } FFEFFESCAPE;

EXPORT int FFIsForceFeedback(unsigned service) { return service == current_service() ? 0 : (int)0x80040001; }

EXPORT int FFCreateDevice(unsigned service, void **device) {
    *device = malloc(1);
    return 0;
}

/* FFCAPABILITIES: spec version, effects, emulated effects, subtype, axes (motors), ... */
EXPORT int FFDeviceGetForceFeedbackCapabilities(void *device, uint32_t *capabilities) {
    memset(capabilities, 0, 72);
    capabilities[3] = 2; /* vibration */
    capabilities[4] = 2; /* two motors */
    return 0;
}

/* Command 0 initialises the motors; command 1 sets them: left and right level bytes. */
EXPORT int FFDeviceEscape(void *device, FFEFFESCAPE *escape) {
    LOCK();
    if (escape->command == 0) rumble_inits++;
    if (escape->command == 1 && escape->inSize >= 2) {
        rumble_left = escape->in[0];
        rumble_right = escape->in[1];
        rumble_updates++;
    }
    UNLOCK();
    return 0;
}

EXPORT int FFReleaseDevice(void *device) {
    free(device);
    return 0;
}

/* ---- power: IOPM assertions and OSServices ---- */

/* IOReturn is 32 bits; returned as a full 64-bit zero for the caller's pointer-sized result. */
EXPORT intptr_t IOPMAssertionCreateWithDescription(const void *type, const void *name, const void *details, const void *reason,
                                                   const void *bundle, double timeout, const void *action, uint32_t *id) {
    LOCK();
    *id = ++sleep_calls;
    UNLOCK();
    return 0;
}

EXPORT intptr_t IOPMAssertionRelease(uint32_t id) { return 0; }

EXPORT short UpdateSystemActivity(uint8_t activity) {
    LOCK();
    sleep_calls++;
    UNLOCK();
    return 0;
}

/* ---- read-back for the host and tests ---- */

/* The motors' last levels (0-255); returns the updates seen, *inits the initialisations. */
EXPORT int osx_hid_rumble(int *left, int *right, int *inits) {
    LOCK();
    *left = rumble_left, *right = rumble_right, *inits = rumble_inits;
    int updates = rumble_updates;
    UNLOCK();
    return updates;
}

/* Sleep-prevention calls: user-activity updates and assertions made. */
EXPORT int osx_hid_sleep_calls(void) { return sleep_calls; }
