/*
 * Stand-in for the eye tracker's native interaction library (tobii_interaction_lib_c), which
 * Tobii.InteractionLib imports. There is no eye tracker here: this small C library plays a
 * gaze path instead of a device, and does the rest of the work itself: an interactor scene
 * edited in Begin/Commit transactions, stream subscriptions, the coordinate transform from the
 * device's display to the caller's units, and gaze focus from hit-testing each gaze point
 * against the interactors.
 *
 * The device: IL_StandIn_SetGazePath(xy, count) gives `count` points (x, y pairs) in normalized
 * coordinates of the tracked display (the first display area added, 0..1 over its width and
 * height); a NaN coordinate means nobody is looking (presence Away). A library connects to the
 * device once a path is set and plays that path from its start, one point per device frame, then
 * stays on its last point. An adapter table is kept but not called: data always comes from the
 * path.
 */
#include <math.h>
#include <pthread.h>
#include <stdarg.h>
#include <stdbool.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

#define IL_API __attribute__((visibility("default")))

enum {
    ErrorStreamTypeNotAvailable = -999, ErrorNotInTransaction = -998, ErrorUnknownInteractorId = -997,
    ErrorUnknownWeightDistributionId = -996, ErrorCustomWeightDistributionInUse = -995,
    ErrorInvalidParamValue = -994, AllocationFailed = -992,
    Ok = 0,
    WarningNotInTransaction = 1, WarningAlreadyInTransaction = 2, WarningUnknownInteractorId = 3,
    WarningUnknownWeightDistributionId = 4, WarningInsufficientInformationForCoordinateTransform = 5,
    WarningNoDeviceAvailable = 7, WarningTimeout = 8
};
enum { StreamGazePoint, StreamGazeOrigin, StreamPresence, StreamHeadPose, StreamUnfilteredGazePoint };
enum { CapabilityUnknown, CapabilityUnavailable, CapabilityAvailable, CapabilityEnabled };
enum { PresenceUnknown, PresenceAway, PresencePresent };
enum { LogError, LogWarn, LogInfo, LogDebug };
enum { Occluder = 16384 };

#define MAX_BINDINGS 8
#define EYE_DISTANCE_MM 600.0f

typedef struct { float x, y, w, h; } IL_Rectangle;
typedef struct { int64_t timestamp_us; int validity; float x, y; } IL_GazePointData;
typedef struct {
    int64_t timestamp_us;
    int left_validity; float left_x, left_y, left_z;
    int right_validity; float right_x, right_y, right_z;
} IL_GazeOriginData;
typedef struct { int64_t timestamp_us; int presence; } IL_PresenceData;
typedef struct {
    int64_t timestamp_us;
    int position_validity; float position_x, position_y, position_z;
    int rotation_validity_x, rotation_validity_y, rotation_validity_z;
    float rotation_x, rotation_y, rotation_z;
} IL_HeadPoseData;
typedef struct { int64_t timestamp_us; uint64_t interactor_id; bool has_focus; } IL_GazeFocus;

typedef void (*IL_LoggerCallback)(int level, const char *text);
typedef void (*FocusCallback)(IL_GazeFocus);
typedef void (*GazePointCallback)(IL_GazePointData);
typedef void (*GazeOriginCallback)(IL_GazeOriginData);
typedef void (*PresenceCallback)(IL_PresenceData);
typedef void (*HeadPoseCallback)(IL_HeadPoseData);
typedef void (*CapabilitiesCallback)(void);
typedef struct { IL_LoggerCallback callback; int level; void *context; } IL_Logger;

typedef struct {
    uint64_t id;
    IL_Rectangle bounds;
    float z;
    int weight_types;
    uint64_t bitmaps[MAX_BINDINGS];
    int bitmap_count;
} Interactor;

typedef struct { Interactor *items; int count, capacity; } Scene;

typedef struct Bitmap {
    uint64_t id;
    bool is_weight_distribution, is_stencil_map;
    int columns, rows;
    unsigned char *cells;
    struct Bitmap *next;
} Bitmap;

typedef struct DisplayArea {
    char id[128];
    float w_user, h_user, w_virtual, h_virtual, x_virtual, y_virtual;
    struct DisplayArea *next;
} DisplayArea;

typedef struct Context {
    uintptr_t handle;
    int field_of_use;
    IL_Logger logger;
    void *adapter;

    DisplayArea *displays; /* the first one added is the tracked display */
    float x_offset, y_offset, x_units_per_mm, y_units_per_mm;

    Scene live, pending;
    bool in_transaction;
    Bitmap *bitmaps;

    FocusCallback on_focus;
    GazePointCallback on_gaze_point;
    GazeOriginCallback on_gaze_origin;
    PresenceCallback on_presence;
    HeadPoseCallback on_head_pose;
    CapabilitiesCallback on_capabilities;

    bool connected;
    float *path;
    int path_count;
    long frame, streamed_frame, interacted_frame;
    int64_t frame_us, next_frame_due_us;
    int presence;
    bool has_focus;
    uint64_t focused_id;

    struct Context *next;
} Context;

static pthread_mutex_t g_lock;
static pthread_once_t g_lock_once = PTHREAD_ONCE_INIT;
static Context *g_contexts;
static uintptr_t g_next_handle = 1;
static float *g_path;
static int g_path_count;

static void init_lock(void)
{
    pthread_mutexattr_t attr;
    pthread_mutexattr_init(&attr);
    pthread_mutexattr_settype(&attr, PTHREAD_MUTEX_RECURSIVE);
    pthread_mutex_init(&g_lock, &attr);
}

static void lock(void) { pthread_once(&g_lock_once, init_lock); pthread_mutex_lock(&g_lock); }
static void unlock(void) { pthread_mutex_unlock(&g_lock); }

static int64_t now_us(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return (int64_t)ts.tv_sec * 1000000 + ts.tv_nsec / 1000;
}

static void sleep_us(int64_t us)
{
    if (us <= 0) return;
    struct timespec ts = { (time_t)(us / 1000000), (long)(us % 1000000) * 1000 };
    nanosleep(&ts, NULL);
}

/* A handle is a number that is never reused, so a destroyed library's handle finds nothing. */
static Context *find(void *handle)
{
    for (Context *c = g_contexts; c; c = c->next)
        if (c->handle == (uintptr_t)handle) return c;
    return NULL;
}

static void log_message(Context *c, int level, const char *format, ...)
{
    if (!c->logger.callback || level > c->logger.level) return;
    char text[256];
    va_list args;
    va_start(args, format);
    vsnprintf(text, sizeof text, format, args);
    va_end(args);
    c->logger.callback(level, text);
}

/* Device frames: 90 Hz for interactive use, 120 Hz for analytical use. */
static int64_t frame_period_us(Context *c) { return c->field_of_use == 2 ? 1000000 / 120 : 1000000 / 90; }

/* ---- creation ---- */

static int create(void **out, int field_of_use, const IL_Logger *logger, void *adapter)
{
    if (!out) return ErrorInvalidParamValue;
    *out = NULL;
    if (field_of_use != 1 && field_of_use != 2) return ErrorInvalidParamValue;
    Context *c = calloc(1, sizeof *c);
    if (!c) return AllocationFailed;
    lock();
    c->handle = g_next_handle++;
    c->field_of_use = field_of_use;
    if (logger) c->logger = *logger;
    c->adapter = adapter;
    c->frame = c->streamed_frame = c->interacted_frame = -1;
    c->next = g_contexts;
    g_contexts = c;
    *out = (void *)c->handle;
    log_message(c, LogInfo, "interaction library created (field of use %d)", field_of_use);
    unlock();
    return Ok;
}

IL_API int IL_CreateInteractionLib(void **context, int field_of_use)
{
    return create(context, field_of_use, NULL, NULL);
}

IL_API int IL_CreateInteractionLibWithLogger(void **context, int field_of_use, const IL_Logger *logger)
{
    return create(context, field_of_use, logger, NULL);
}

IL_API int IL_CreateInteractionLibWithAdapter(void **context, int field_of_use, const IL_Logger *logger, void *adapter)
{
    return create(context, field_of_use, logger, adapter);
}

IL_API int IL_DestroyInteractionLib(void *context)
{
    lock();
    Context **link = &g_contexts;
    while (*link && (*link)->handle != (uintptr_t)context) link = &(*link)->next;
    Context *c = *link;
    if (!c) { unlock(); return ErrorInvalidParamValue; }
    *link = c->next;
    log_message(c, LogInfo, "interaction library destroyed");
    unlock();
    while (c->displays) { DisplayArea *d = c->displays; c->displays = d->next; free(d); }
    while (c->bitmaps) { Bitmap *b = c->bitmaps; c->bitmaps = b->next; free(b->cells); free(b); }
    free(c->live.items);
    free(c->pending.items);
    free(c->path);
    free(c);
    return Ok;
}

/* Every other entry point looks its library up under the lock, runs its body, and unlocks. */
#define WITH_CONTEXT(handle, body) \
    do { lock(); Context *c = find(handle); int r_ = c ? (body) : ErrorInvalidParamValue; unlock(); return r_; } while (0)

static int set_adapter(Context *c, void *adapter) { c->adapter = adapter; return Ok; }

IL_API int IL_SetAdapter(void *context, void *adapter) { WITH_CONTEXT(context, set_adapter(c, adapter)); }

/* ---- coordinate transform ---- */

static int add_display_area(Context *c, float w_user, float h_user, float w_virtual, float h_virtual,
                            float x_virtual, float y_virtual, const char *id)
{
    if (!(w_user > 0) || !(h_user > 0) || w_virtual < 0 || h_virtual < 0) return ErrorInvalidParamValue;
    if (!id) id = "";
    DisplayArea **link = &c->displays;
    while (*link && strncmp((*link)->id, id, sizeof (*link)->id - 1) != 0) link = &(*link)->next;
    if (!*link) {
        *link = calloc(1, sizeof **link);
        if (!*link) return AllocationFailed;
        strncpy((*link)->id, id, sizeof (*link)->id - 1);
    }
    DisplayArea *d = *link;
    d->w_user = w_user; d->h_user = h_user;
    /* Without virtual extents the display is given in user units at the virtual origin. */
    d->w_virtual = w_virtual > 0 ? w_virtual : w_user;
    d->h_virtual = h_virtual > 0 ? h_virtual : h_user;
    d->x_virtual = x_virtual; d->y_virtual = y_virtual;
    return Ok;
}

IL_API int IL_CoordinateTransformAddOrUpdateDisplayArea(void *context, float w_user, float h_user,
    float w_virtual, float h_virtual, float x_virtual, float y_virtual, const char *id)
{
    WITH_CONTEXT(context, add_display_area(c, w_user, h_user, w_virtual, h_virtual, x_virtual, y_virtual, id));
}

static int set_origin_offset(Context *c, float x, float y) { c->x_offset = x; c->y_offset = y; return Ok; }

IL_API int IL_CoordinateTransformSetOriginOffset(void *context, float x, float y)
{
    WITH_CONTEXT(context, set_origin_offset(c, x, y));
}

static int set_display_density(Context *c, float x, float y)
{
    if (!(x > 0) || !(y > 0)) return ErrorInvalidParamValue;
    c->x_units_per_mm = x; c->y_units_per_mm = y;
    return Ok;
}

IL_API int IL_CoordinateTransformSetDisplayDensity(void *context, float x, float y)
{
    WITH_CONTEXT(context, set_display_density(c, x, y));
}

/* ---- scene ---- */

static Interactor *find_interactor(Scene *s, uint64_t id)
{
    for (int i = 0; i < s->count; i++)
        if (s->items[i].id == id) return &s->items[i];
    return NULL;
}

static bool copy_scene(Scene *to, const Scene *from)
{
    if (to->capacity < from->count) {
        Interactor *items = realloc(to->items, from->count * sizeof *items);
        if (!items) return false;
        to->items = items;
        to->capacity = from->count;
    }
    if (from->count) memcpy(to->items, from->items, from->count * sizeof *to->items);
    to->count = from->count;
    return true;
}

static int begin(Context *c)
{
    if (c->in_transaction) return WarningAlreadyInTransaction;
    if (!copy_scene(&c->pending, &c->live)) return AllocationFailed;
    c->in_transaction = true;
    return Ok;
}

static int commit(Context *c)
{
    if (!c->in_transaction) return WarningNotInTransaction;
    if (!copy_scene(&c->live, &c->pending)) return AllocationFailed;
    c->in_transaction = false;
    /* A removed interactor gets no more events, not even a focus loss. */
    if (c->has_focus && !find_interactor(&c->live, c->focused_id)) c->has_focus = false;
    log_message(c, LogDebug, "committed %d interactors", c->live.count);
    return Ok;
}

IL_API int IL_BeginInteractorUpdates(void *context) { WITH_CONTEXT(context, begin(c)); }
IL_API int IL_CommitInteractorUpdates(void *context) { WITH_CONTEXT(context, commit(c)); }

static int add_or_update_interactor(Context *c, uint64_t id, IL_Rectangle bounds, float z)
{
    if (!c->in_transaction) return ErrorNotInTransaction;
    if (bounds.w < 0 || bounds.h < 0) return ErrorInvalidParamValue;
    Interactor *it = find_interactor(&c->pending, id);
    if (!it) {
        Scene *s = &c->pending;
        if (s->count == s->capacity) {
            int capacity = s->capacity ? s->capacity * 2 : 16;
            Interactor *items = realloc(s->items, capacity * sizeof *items);
            if (!items) return AllocationFailed;
            s->items = items;
            s->capacity = capacity;
        }
        it = &s->items[s->count++];
        memset(it, 0, sizeof *it);
        it->id = id;
    }
    it->bounds = bounds;
    it->z = z;
    return Ok;
}

/* Edits of one interactor: inside a transaction, on an interactor that exists. */
static Interactor *edited_interactor(Context *c, uint64_t id, int *result)
{
    Interactor *it = c->in_transaction ? find_interactor(&c->pending, id) : NULL;
    *result = !c->in_transaction ? ErrorNotInTransaction : it ? Ok : ErrorUnknownInteractorId;
    return it;
}

static int update_bounds(Context *c, uint64_t id, IL_Rectangle bounds)
{
    int r;
    Interactor *it = edited_interactor(c, id, &r);
    if (it && (bounds.w < 0 || bounds.h < 0)) return ErrorInvalidParamValue;
    if (it) it->bounds = bounds;
    return r;
}

static int update_z(Context *c, uint64_t id, float z)
{
    int r;
    Interactor *it = edited_interactor(c, id, &r);
    if (it) it->z = z;
    return r;
}

static int remove_interactor(Context *c, uint64_t id)
{
    int r;
    Interactor *it = edited_interactor(c, id, &r);
    if (r == ErrorUnknownInteractorId) return WarningUnknownInteractorId;
    if (it) *it = c->pending.items[--c->pending.count];
    return r;
}

static int clear_interactors(Context *c)
{
    if (!c->in_transaction) return ErrorNotInTransaction;
    c->pending.count = 0;
    return Ok;
}

IL_API int IL_AddOrUpdateInteractor(void *context, uint64_t id, IL_Rectangle bounds, float z)
{
    WITH_CONTEXT(context, add_or_update_interactor(c, id, bounds, z));
}
IL_API int IL_UpdateInteractorBounds(void *context, uint64_t id, IL_Rectangle bounds)
{
    WITH_CONTEXT(context, update_bounds(c, id, bounds));
}
IL_API int IL_UpdateInteractorZ(void *context, uint64_t id, float z) { WITH_CONTEXT(context, update_z(c, id, z)); }
IL_API int IL_RemoveInteractor(void *context, uint64_t id) { WITH_CONTEXT(context, remove_interactor(c, id)); }
IL_API int IL_ClearInteractors(void *context) { WITH_CONTEXT(context, clear_interactors(c)); }

/* ---- weight distributions ---- */

static int update_weight_types(Context *c, uint64_t id, int types)
{
    int r;
    Interactor *it = edited_interactor(c, id, &r);
    if (it) it->weight_types = types;
    return r;
}

IL_API int IL_UpdateInteractorStandardWeightDistributionTypes(void *context, uint64_t id, int types)
{
    WITH_CONTEXT(context, update_weight_types(c, id, types));
}

static Bitmap *find_bitmap(Context *c, uint64_t id)
{
    for (Bitmap *b = c->bitmaps; b; b = b->next)
        if (b->id == id) return b;
    return NULL;
}

static int add_bitmap(Context *c, uint64_t id, bool is_weight_distribution, bool is_stencil_map,
                      int32_t columns, int32_t rows, const unsigned char *cells)
{
    if (columns <= 0 || rows <= 0 || !cells) return ErrorInvalidParamValue;
    /* The caller's buffer is only read during the call, so the cells are copied. */
    unsigned char *copy = malloc((size_t)columns * rows);
    if (!copy) return AllocationFailed;
    memcpy(copy, cells, (size_t)columns * rows);
    Bitmap *b = find_bitmap(c, id);
    if (!b) {
        b = calloc(1, sizeof *b);
        if (!b) { free(copy); return AllocationFailed; }
        b->id = id;
        b->next = c->bitmaps;
        c->bitmaps = b;
    }
    free(b->cells);
    b->cells = copy;
    b->is_weight_distribution = is_weight_distribution;
    b->is_stencil_map = is_stencil_map;
    b->columns = columns;
    b->rows = rows;
    return Ok;
}

IL_API int IL_AddOrUpdateCustomWeightDistributionBitmap(void *context, uint64_t id, bool is_weight_distribution,
    bool is_stencil_map, int32_t columns, int32_t rows, const unsigned char *bitmap)
{
    WITH_CONTEXT(context, add_bitmap(c, id, is_weight_distribution, is_stencil_map, columns, rows, bitmap));
}

static bool scene_binds(const Scene *s, uint64_t bitmap_id)
{
    for (int i = 0; i < s->count; i++)
        for (int j = 0; j < s->items[i].bitmap_count; j++)
            if (s->items[i].bitmaps[j] == bitmap_id) return true;
    return false;
}

static int remove_bitmap(Context *c, uint64_t id)
{
    Bitmap **link = &c->bitmaps;
    while (*link && (*link)->id != id) link = &(*link)->next;
    if (!*link) return WarningUnknownWeightDistributionId;
    if (scene_binds(&c->live, id) || (c->in_transaction && scene_binds(&c->pending, id)))
        return ErrorCustomWeightDistributionInUse;
    Bitmap *b = *link;
    *link = b->next;
    free(b->cells);
    free(b);
    return Ok;
}

IL_API int IL_RemoveCustomWeightDistributionBitmap(void *context, uint64_t id)
{
    WITH_CONTEXT(context, remove_bitmap(c, id));
}

static int bind_bitmap(Context *c, uint64_t interactor_id, uint64_t bitmap_id)
{
    int r;
    Interactor *it = edited_interactor(c, interactor_id, &r);
    if (!it) return r;
    if (!find_bitmap(c, bitmap_id)) return ErrorUnknownWeightDistributionId;
    for (int j = 0; j < it->bitmap_count; j++)
        if (it->bitmaps[j] == bitmap_id) return Ok;
    if (it->bitmap_count == MAX_BINDINGS) return AllocationFailed;
    it->bitmaps[it->bitmap_count++] = bitmap_id;
    return Ok;
}

static int unbind_bitmap(Context *c, uint64_t interactor_id, uint64_t bitmap_id)
{
    int r;
    Interactor *it = edited_interactor(c, interactor_id, &r);
    if (!it) return r;
    for (int j = 0; j < it->bitmap_count; j++)
        if (it->bitmaps[j] == bitmap_id) {
            it->bitmaps[j] = it->bitmaps[--it->bitmap_count];
            return Ok;
        }
    return WarningUnknownWeightDistributionId;
}

IL_API int IL_AddOrUpdateBindingToCustomWeightDistribution(void *context, uint64_t interactor_id, uint64_t bitmap_id)
{
    WITH_CONTEXT(context, bind_bitmap(c, interactor_id, bitmap_id));
}

IL_API int IL_RemoveBindingToCustomWeightDistribution(void *context, uint64_t interactor_id, uint64_t bitmap_id)
{
    WITH_CONTEXT(context, unbind_bitmap(c, interactor_id, bitmap_id));
}

/* ---- subscriptions and capabilities ---- */

#define SUBSCRIPTION(Name, field, type)                                                          \
    static int set_##field(Context *c, type callback) { c->field = callback; return Ok; }        \
    IL_API int IL_Subscribe##Name(void *context, type callback, void *callback_context)          \
    {                                                                                            \
        (void)callback_context;                                                                  \
        if (!callback) return ErrorInvalidParamValue;                                            \
        WITH_CONTEXT(context, set_##field(c, callback));                                         \
    }                                                                                            \
    IL_API int IL_Unsubscribe##Name(void *context) { WITH_CONTEXT(context, set_##field(c, NULL)); }

SUBSCRIPTION(GazeFocusEvents, on_focus, FocusCallback)
SUBSCRIPTION(GazePointData, on_gaze_point, GazePointCallback)
SUBSCRIPTION(GazeOriginData, on_gaze_origin, GazeOriginCallback)
SUBSCRIPTION(PresenceData, on_presence, PresenceCallback)
SUBSCRIPTION(HeadPoseData, on_head_pose, HeadPoseCallback)
SUBSCRIPTION(DataStreamCapabilitiesChanged, on_capabilities, CapabilitiesCallback)

/* Before a device connects nothing is known; after, each stream is available, and enabled while
 * someone subscribes to it. The device gives no unfiltered gaze. */
static int get_capability(Context *c, int stream, int *capability)
{
    if (!capability) return ErrorInvalidParamValue;
    void *subscriber;
    switch (stream) {
    case StreamGazePoint: subscriber = (void *)c->on_gaze_point; break;
    case StreamGazeOrigin: subscriber = (void *)c->on_gaze_origin; break;
    case StreamPresence: subscriber = (void *)c->on_presence; break;
    case StreamHeadPose: subscriber = (void *)c->on_head_pose; break;
    case StreamUnfilteredGazePoint: *capability = CapabilityUnavailable; return Ok;
    default: return ErrorStreamTypeNotAvailable;
    }
    *capability = !c->connected ? CapabilityUnknown : subscriber ? CapabilityEnabled : CapabilityAvailable;
    return Ok;
}

IL_API int IL_GetDataStreamCapability(void *context, int stream, int *capability)
{
    WITH_CONTEXT(context, get_capability(c, stream, capability));
}

/* ---- the device ---- */

IL_API void IL_StandIn_SetGazePath(const float *xy, int count)
{
    lock();
    free(g_path);
    g_path = NULL;
    g_path_count = 0;
    if (xy && count > 0 && (g_path = malloc(2 * (size_t)count * sizeof *g_path))) {
        memcpy(g_path, xy, 2 * (size_t)count * sizeof *g_path);
        g_path_count = count;
    }
    unlock();
}

static bool connect_device(Context *c)
{
    if (c->connected) return true;
    if (!g_path_count) return false;
    c->path = malloc(2 * (size_t)g_path_count * sizeof *c->path);
    if (!c->path) return false;
    memcpy(c->path, g_path, 2 * (size_t)g_path_count * sizeof *c->path);
    c->path_count = g_path_count;
    c->connected = true;
    c->frame = c->streamed_frame = c->interacted_frame = -1;
    c->next_frame_due_us = now_us();
    log_message(c, LogInfo, "device connected, playing a gaze path of %d points", c->path_count);
    if (c->on_capabilities) c->on_capabilities();
    return true;
}

/* Each stage takes the current frame once; a stage that already had it makes the device move on
 * to the next one, so Update, or UpdateStreamingDataOutput then UpdateInteraction, is one frame. */
static void take_frame(Context *c, long *stage_frame)
{
    if (*stage_frame == c->frame) {
        c->frame++;
        c->frame_us = now_us();
    }
    *stage_frame = c->frame;
}

typedef struct { bool present, valid; float x, y; float vx, vy; DisplayArea *display; } Sample;

static Sample current_sample(Context *c)
{
    Sample s = { 0 };
    long i = c->frame < c->path_count ? c->frame : c->path_count - 1;
    float nx = c->path[2 * i], ny = c->path[2 * i + 1];
    s.present = !isnan(nx) && !isnan(ny);
    s.display = c->displays;
    if (s.present && s.display) {
        DisplayArea *d = s.display;
        s.vx = d->x_virtual + nx * d->w_virtual;
        s.vy = d->y_virtual + ny * d->h_virtual;
        s.x = (s.vx - c->x_offset) * d->w_user / d->w_virtual;
        s.y = (s.vy - c->y_offset) * d->h_user / d->h_virtual;
        s.valid = true;
    }
    return s;
}

static int update_streaming(Context *c)
{
    if (!connect_device(c)) return WarningNoDeviceAvailable;
    take_frame(c, &c->streamed_frame);
    Sample s = current_sample(c);
    int64_t t = c->frame_us;
    if (c->on_gaze_point) c->on_gaze_point((IL_GazePointData){ t, s.valid, s.x, s.y });
    if (c->on_gaze_origin) {
        /* Eyes 60 mm apart, centred 600 mm in front of the tracker. */
        float z = s.present ? EYE_DISTANCE_MM : 0, half = s.present ? 30 : 0;
        c->on_gaze_origin((IL_GazeOriginData){ t, s.present, -half, 0, z, s.present, half, 0, z });
    }
    if (c->on_head_pose) {
        /* The head turns towards the gaze point; without the display density its angle is unknown. */
        DisplayArea *d = s.display;
        bool turn = s.valid && c->x_units_per_mm > 0;
        float yaw = turn ? atanf((s.vx - d->x_virtual - d->w_virtual / 2) / c->x_units_per_mm / EYE_DISTANCE_MM) : 0;
        float pitch = turn ? atanf((s.vy - d->y_virtual - d->h_virtual / 2) / c->y_units_per_mm / EYE_DISTANCE_MM) : 0;
        c->on_head_pose((IL_HeadPoseData){ t, s.present, 0, 0, s.present ? EYE_DISTANCE_MM : 0,
                                           turn, turn, turn, pitch, yaw, 0 });
    }
    int presence = s.present ? PresencePresent : PresenceAway;
    if (presence != c->presence) {
        c->presence = presence;
        if (c->on_presence) c->on_presence((IL_PresenceData){ t, presence });
    }
    return s.present && !s.display ? WarningInsufficientInformationForCoordinateTransform : Ok;
}

/* A bound bitmap whose cell under the point is 0 lets the gaze through to what lies below. */
static bool passes_through(Context *c, const Interactor *it, float x, float y)
{
    for (int j = 0; j < it->bitmap_count; j++) {
        Bitmap *b = find_bitmap(c, it->bitmaps[j]);
        if (!b || !(it->bounds.w > 0) || !(it->bounds.h > 0)) continue;
        int column = (int)((x - it->bounds.x) / it->bounds.w * b->columns);
        int row = (int)((y - it->bounds.y) / it->bounds.h * b->rows);
        if (column >= b->columns) column = b->columns - 1;
        if (row >= b->rows) row = b->rows - 1;
        if (b->cells[row * b->columns + column] == 0) return true;
    }
    return false;
}

/* The topmost (highest z) interactor under the point that the gaze does not pass through has
 * focus, unless it is an occluder, which hides what lies below and takes no focus itself. */
static const Interactor *hit_test(Context *c, float x, float y)
{
    const Interactor *top = NULL;
    for (int i = 0; i < c->live.count; i++) {
        const Interactor *it = &c->live.items[i];
        const IL_Rectangle *b = &it->bounds;
        if (x < b->x || y < b->y || x >= b->x + b->w || y >= b->y + b->h) continue;
        if (passes_through(c, it, x, y)) continue;
        if (!top || it->z > top->z) top = it;
    }
    return top && !(top->weight_types & Occluder) ? top : NULL;
}

static int update_interaction(Context *c)
{
    if (!connect_device(c)) return WarningNoDeviceAvailable;
    take_frame(c, &c->interacted_frame);
    Sample s = current_sample(c);
    const Interactor *hit = s.valid ? hit_test(c, s.x, s.y) : NULL;
    if (c->has_focus && (!hit || hit->id != c->focused_id)) {
        c->has_focus = false;
        if (c->on_focus) c->on_focus((IL_GazeFocus){ c->frame_us, c->focused_id, false });
    }
    if (hit && !c->has_focus) {
        c->has_focus = true;
        c->focused_id = hit->id;
        if (c->on_focus) c->on_focus((IL_GazeFocus){ c->frame_us, hit->id, true });
    }
    return s.present && !s.display ? WarningInsufficientInformationForCoordinateTransform : Ok;
}

static int update(Context *c)
{
    int r = update_streaming(c);
    return r == WarningNoDeviceAvailable ? r : update_interaction(c);
}

IL_API int IL_Update(void *context) { WITH_CONTEXT(context, update(c)); }
IL_API int IL_UpdateStreamingDataOutput(void *context) { WITH_CONTEXT(context, update_streaming(c)); }
IL_API int IL_UpdateInteraction(void *context) { WITH_CONTEXT(context, update_interaction(c)); }

/* Waits run unlocked; 1 means connected, 0 not yet, -1 the library is gone. */
static int try_connect(void *context)
{
    lock();
    Context *c = find(context);
    int r = !c ? -1 : connect_device(c) ? 1 : 0;
    unlock();
    return r;
}

static int wait_for_connection(void *context, int64_t timeout_us)
{
    int64_t end = now_us() + timeout_us;
    int r;
    while ((r = try_connect(context)) == 0 && now_us() < end) sleep_us(10000);
    return r;
}

IL_API int IL_WaitForDeviceConnection(void *context)
{
    int r = wait_for_connection(context, 1000000);
    return r < 0 ? ErrorInvalidParamValue : r ? Ok : WarningTimeout;
}

/* Sleeps until the device's next frame is due. */
IL_API int IL_WaitForDeviceDataAvailable(void *context)
{
    lock();
    Context *c = find(context);
    int r = !c ? ErrorInvalidParamValue : !connect_device(c) ? WarningNoDeviceAvailable : Ok;
    int64_t wait = 0;
    if (r == Ok) {
        int64_t now = now_us();
        wait = c->next_frame_due_us - now;
        c->next_frame_due_us = (wait > 0 ? c->next_frame_due_us : now) + frame_period_us(c);
    }
    unlock();
    sleep_us(wait);
    return r;
}

IL_API int IL_WaitAndUpdate(void *context, uint64_t connection_interval_ms)
{
    int connected = wait_for_connection(context, (int64_t)connection_interval_ms * 1000);
    if (connected <= 0) return connected < 0 ? ErrorInvalidParamValue : WarningNoDeviceAvailable;
    int r = IL_WaitForDeviceDataAvailable(context);
    return r != Ok ? r : IL_Update(context);
}
