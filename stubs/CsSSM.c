/* Stand-in for CsSSM.dll, the digitizer driver: a plain simulated board, not a rebuilt driver.
   Each system is one board of two channels and two trigger engines with 2-byte samples. Channel 1
   carries a 0.5 V sine of 100 kHz, channel 2 a 0.3 V cosine of 250 kHz; address 0 of every
   segment is where channel 1 rises through 0 V. A channel as trigger source triggers at Start;
   otherwise the board waits for Force, or for the trigger timeout when there is one. Image 1
   (Modes.User1) offers multiple-record averaging: each segment holds the sum of count records, in
   4-byte samples. The board sets its Triggered and EndBusy events (made through the kernel32
   stand-in when the system is taken) at the trigger, which ends the acquisition at once. */
#include <math.h>
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include "norrevel.h"

void *CreateEventA(void *attributes, int manualReset, int initialState, const char *name);
int SetEvent(void *event);

#define SYSTEMS 2
#define CHANNELS 2
#define TRIGGERS 2
#define MAX_MEMORY (4 * 1024 * 1024)   /* samples */
#define SAMPLE_BITS 14
#define SAMPLE_RES 8192
#define SAMPLE_OFFSET 0
#define CODE_MIN (SAMPLE_OFFSET - SAMPLE_RES)
#define CODE_MAX (SAMPLE_OFFSET + SAMPLE_RES - 1)
#define MAX_AVERAGES (1 << (32 - SAMPLE_BITS))   /* sums of codes that fit 32 bits */
#define BB_OPTIONS_MULREC_AVG_TD 0x400
#define STATUS_READY 0
#define STATUS_WAIT_TRIGGER 1
#define EVENT_TRIGGERED 0
#define EVENT_END_BUSY 1
#define EVENTS 3

typedef struct {
    int used;
    AcquisitionConfig acquisition, applied;
    ChannelConfig channel[CHANNELS], appliedChannel[CHANNELS];
    TriggerConfig trigger[TRIGGERS], appliedTrigger[TRIGGERS];
    uint32_t averages, appliedAverages;
    int status;
    unsigned armed;                      /* counts the starts, so an old timeout finds it changed */
    void *events[EVENTS];                /* CSEvents, made when the system is taken */
} Board;

static Board boards[SYSTEMS];
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

static Board *board(void *handle)
{
    intptr_t i = (intptr_t)handle - 1;
    return i >= 0 && i < SYSTEMS && boards[i].used ? &boards[i] : NULL;
}

static void set_defaults(Board *b)
{
    int i;
    AcquisitionConfig a = { sizeof a, 10000000, 2, SAMPLE_BITS, SAMPLE_RES, 2, 1, 8192, 8192, -1, 0, SAMPLE_OFFSET };
    b->acquisition = b->applied = a;
    for (i = 0; i < CHANNELS; i++) {
        ChannelConfig c = { sizeof c, i + 1, 2000, 0 };
        b->channel[i] = b->appliedChannel[i] = c;
    }
    for (i = 0; i < TRIGGERS; i++) {
        TriggerConfig t = { sizeof t, i + 1, i == 0 ? 1 : TRIG_SOURCE_DISABLE };
        b->trigger[i] = b->appliedTrigger[i] = t;
    }
    b->averages = b->appliedAverages = 1;
    b->status = STATUS_READY;
}

int32_t CsInitialize(void)
{
    return SYSTEMS;
}

int32_t CsGetSystem(void **system, uint32_t boardType, uint32_t channels, uint32_t samples, int16_t index)
{
    int i, e;
    (void)boardType; (void)channels; (void)samples; (void)index;
    if (system == NULL)
        return CS_INVALID_PARAMS;
    pthread_mutex_lock(&lock);
    for (i = 0; i < SYSTEMS && boards[i].used; i++)
        ;
    if (i < SYSTEMS) {
        boards[i].used = 1;
        set_defaults(&boards[i]);
        for (e = 0; e < EVENTS; e++)    /* so a set before a thread takes the handle is kept */
            boards[i].events[e] = CreateEventA(NULL, 1, 0, NULL);
        *system = (void *)(intptr_t)(i + 1);
    }
    pthread_mutex_unlock(&lock);
    return i < SYSTEMS ? CS_SUCCESS : CS_NO_FREE_SYSTEM;
}

int32_t CsFreeSystem(void *system)
{
    Board *b;
    pthread_mutex_lock(&lock);
    b = board(system);
    if (b) {
        b->armed++;
        b->used = 0;
    }
    pthread_mutex_unlock(&lock);
    return b ? CS_SUCCESS : CS_INVALID_HANDLE;
}

int32_t CsGetSystemInfo(void *system, SystemInfo *info)
{
    Board *b = board(system);
    if (b == NULL)
        return CS_INVALID_HANDLE;
    if (info == NULL || info->u32Size < sizeof *info)
        return CS_INVALID_PARAMS;
    memset(info, 0, sizeof *info);
    info->u32Size = sizeof *info;
    info->i64MaxMemory = MAX_MEMORY;
    info->u32SampleSize = 2;
    snprintf(info->strBoardName, sizeof info->strBoardName, "Norrevel SIM-2 #%d", (int)(b - boards) + 1);
    info->u32TriggerMachineCount = TRIGGERS;
    info->u32ChannelCount = CHANNELS;
    info->u32BoardCount = 1;
    return CS_SUCCESS;
}

static size_t settings_size(int32_t what)
{
    return what == GS_ACQUISITION ? sizeof(AcquisitionConfig) : what == GS_CHANNEL ? sizeof(ChannelConfig) : sizeof(TriggerConfig);
}

/* The structure named by what (a GetSet value) and, for a channel or trigger, its index. */
static void *settings(Board *b, int32_t what, int applied, void *config, int32_t *status)
{
    uint32_t index;
    *status = CS_INVALID_PARAMS;
    if (config == NULL || *(uint32_t *)config < settings_size(what))
        return NULL;
    index = ((uint32_t *)config)[1];
    *status = CS_SUCCESS;
    if (what == GS_ACQUISITION)
        return applied ? &b->applied : &b->acquisition;
    if (what == GS_CHANNEL && index >= 1 && index <= CHANNELS)
        return applied ? &b->appliedChannel[index - 1] : &b->channel[index - 1];
    if (what == GS_TRIGGER && index >= 1 && index <= TRIGGERS)
        return applied ? &b->appliedTrigger[index - 1] : &b->trigger[index - 1];
    *status = what == GS_CHANNEL ? CS_INVALID_CHANNEL : CS_INVALID_TRIGGER;
    return NULL;
}

static int32_t board_info(ArrayBoardInfo *info)
{
    uint32_t i;
    if (info == NULL)
        return CS_INVALID_PARAMS;
    for (i = 0; i < info->u32BoardCount && i < 1; i++) {
        BoardInfo *r = &info->aBoardInfo[i];
        memset(r, 0, sizeof *r);
        r->u32Size = sizeof *r;
        r->u32BoardIndex = i + 1;
        r->u32BoardType = 0x5349;
        snprintf(r->strSerialNumber, sizeof r->strSerialNumber, "SIM%06u", i + 1);
    }
    return CS_SUCCESS;
}

int32_t CsGet(void *system, int32_t what, int32_t config, void *value)
{
    int32_t status = CS_NOT_SUPPORTED;
    void *from;
    Board *b;
    pthread_mutex_lock(&lock);
    b = board(system);
    if (b == NULL)
        status = CS_INVALID_HANDLE;
    else if (what == GS_BOARD_INFO)
        status = board_info(value);
    else if (what == GS_SYSTEM && config == GS_EXTENDED_OPTIONS && value != NULL) {
        *(int64_t *)value = BB_OPTIONS_MULREC_AVG_TD;      /* image 1 in the low 32 bits */
        status = CS_SUCCESS;
    }
    else if (what == GS_ACQUISITION || what == GS_CHANNEL || what == GS_TRIGGER) {
        if (config < CONF_CURRENT || config > CONF_ACQUIRED)
            status = CS_INVALID_PARAMS;
        else if ((from = settings(b, what, config != CONF_CURRENT, value, &status)) != NULL)
            memcpy(value, from, settings_size(what));
    }
    pthread_mutex_unlock(&lock);
    return status;
}

int32_t CsSet(void *system, int32_t what, void *value)
{
    int32_t status = CS_NOT_SUPPORTED;
    Board *b;
    void *to;
    pthread_mutex_lock(&lock);
    b = board(system);
    if (b == NULL)
        status = CS_INVALID_HANDLE;
    else if (what == GS_MULREC_AVG_COUNT) {
        if (value == NULL)
            status = CS_INVALID_PARAMS;
        else if (*(uint32_t *)value < 1 || *(uint32_t *)value > MAX_AVERAGES)
            status = CS_INVALID_AVERAGE_COUNT;
        else {
            b->averages = *(uint32_t *)value;
            status = CS_SUCCESS;
        }
    }
    else if (what == GS_ACQUISITION || what == GS_CHANNEL || what == GS_TRIGGER) {
        if ((to = settings(b, what, 0, value, &status)) != NULL) {
            memcpy(to, value, settings_size(what));
            if (what == GS_ACQUISITION) {      /* what the board itself gives */
                b->acquisition.u32SampleBits = SAMPLE_BITS;
                b->acquisition.i32SampleRes = SAMPLE_RES;
                b->acquisition.u32SampleSize = 2;
                b->acquisition.i32SampleOffset = SAMPLE_OFFSET;
            }
        }
    }
    pthread_mutex_unlock(&lock);
    return status;
}

static int channels_in_mode(uint32_t mode)
{
    switch (mode & MODE_CHANNELS) {
    case 1: return 1;
    case 2: return 2;
    default: return 0;
    }
}

static int32_t commit(Board *b)
{
    static const uint32_t ranges[] = { 100, 200, 500, 1000, 2000, 5000, 10000 };
    AcquisitionConfig *a = &b->acquisition;
    int i, j;
    if (a->i64SampleRate <= 0 || a->i64SampleRate > 1000000000)
        return CS_INVALID_SAMPLE_RATE;
    if (channels_in_mode(a->u32Mode) == 0 || (a->u32Mode & ~(uint32_t)(MODE_CHANNELS | MODE_USER1)) != 0)
        return CS_INVALID_MODE;
    if (a->u32SegmentCount < 1)
        return CS_INVALID_SEGMENT_COUNT;
    if (a->i64Depth <= 0 || a->i64Depth > a->i64SegmentSize)
        return CS_DEPTH_OVER_SEGMENT;
    if (a->i64SegmentSize * a->u32SegmentCount * channels_in_mode(a->u32Mode) > MAX_MEMORY)
        return CS_INSUFFICIENT_MEMORY;
    if (a->i64TriggerDelay < 0)
        return CS_INVALID_TRIGGER_DELAY;
    for (i = 0; i < CHANNELS; i++) {
        for (j = 0; j < (int)(sizeof ranges / sizeof ranges[0]) && ranges[j] != b->channel[i].u32InputRange; j++)
            ;
        if (j == (int)(sizeof ranges / sizeof ranges[0]))
            return CS_INVALID_INPUT_RANGE;
    }
    for (i = 0; i < TRIGGERS; i++)
        if (b->trigger[i].i32Source < TRIG_SOURCE_EXTERNAL || b->trigger[i].i32Source > CHANNELS)
            return CS_INVALID_TRIGGER_SOURCE;
    b->applied = *a;
    b->appliedAverages = b->averages;
    if (a->u32Mode & MODE_USER1)
        b->applied.u32SampleSize = 4;
    memcpy(b->appliedChannel, b->channel, sizeof b->channel);
    memcpy(b->appliedTrigger, b->trigger, sizeof b->trigger);
    return CS_SUCCESS;
}

static void trigger(Board *b)
{
    b->status = STATUS_READY;
    SetEvent(b->events[EVENT_TRIGGERED]);
    SetEvent(b->events[EVENT_END_BUSY]);
}

struct timeout { Board *board; unsigned armed; int64_t microseconds; };

static void *trigger_on_timeout(void *argument)
{
    struct timeout t = *(struct timeout *)argument;
    struct timespec wait = { t.microseconds / 1000000, (t.microseconds % 1000000) * 1000 };
    free(argument);
    nanosleep(&wait, NULL);
    pthread_mutex_lock(&lock);
    if (t.board->armed == t.armed && t.board->status == STATUS_WAIT_TRIGGER)
        trigger(t.board);
    pthread_mutex_unlock(&lock);
    return NULL;
}

static void start(Board *b)
{
    int i, source = 0;
    b->armed++;
    b->status = STATUS_WAIT_TRIGGER;
    for (i = 0; i < TRIGGERS; i++)
        if (b->appliedTrigger[i].i32Source >= 1)
            source = 1;
    if (source)
        trigger(b);
    else if (b->applied.i64TriggerTimeout >= 0) {
        struct timeout *t = malloc(sizeof *t);
        pthread_t thread;
        *t = (struct timeout){ b, b->armed, b->applied.i64TriggerTimeout };
        if (pthread_create(&thread, NULL, trigger_on_timeout, t) == 0)
            pthread_detach(thread);
        else
            free(t);
    }
}

int32_t CsDo(void *system, int16_t operation)
{
    int32_t status = CS_SUCCESS;
    Board *b;
    pthread_mutex_lock(&lock);
    b = board(system);
    if (b == NULL)
        status = CS_INVALID_HANDLE;
    else if (operation == ACTION_COMMIT)
        status = commit(b);
    else if (operation == ACTION_START)
        start(b);
    else if (operation == ACTION_FORCE) {
        if (b->status == STATUS_WAIT_TRIGGER)
            trigger(b);
    }
    else if (operation == ACTION_ABORT) {
        b->armed++;
        b->status = STATUS_READY;
    }
    else
        status = CS_NOT_SUPPORTED;
    pthread_mutex_unlock(&lock);
    return status;
}

int32_t CsGetStatus(void *system)
{
    int32_t status;
    Board *b;
    pthread_mutex_lock(&lock);
    b = board(system);
    status = b ? b->status : CS_INVALID_HANDLE;
    pthread_mutex_unlock(&lock);
    return status;
}

static double signal_volts(int channel, double seconds)
{
    return channel == 1 ? 0.5 * sin(2 * M_PI * 100e3 * seconds) : 0.3 * cos(2 * M_PI * 250e3 * seconds);
}

static int32_t sample(Board *b, int channel, int64_t address)
{
    const ChannelConfig *c = &b->appliedChannel[channel - 1];
    double code = norrevel_volts_to_code(signal_volts(channel, (double)address / b->applied.i64SampleRate), c->u32InputRange, SAMPLE_OFFSET, SAMPLE_RES, c->i32DcOffset);
    code = round(code);
    code = code < CODE_MIN ? CODE_MIN : code > CODE_MAX ? CODE_MAX : code;
    /* Every record is alike, so the sum of the averaged records is count times one. */
    return (int32_t)code * (b->applied.u32Mode & MODE_USER1 ? (int32_t)b->appliedAverages : 1);
}

/* Writes at most Length samples from the asked start, aligned down to 16 samples, within the
   segment's window: TriggerDelay + Depth - SegmentSize up to TriggerDelay + Depth. */
int32_t CsTransfer(void *system, InParamsTransferData *in, OutParamsTransferData *out)
{
    int32_t status = CS_SUCCESS;
    int64_t first, end, start, length, i;
    int size;
    Board *b;
    pthread_mutex_lock(&lock);
    b = board(system);
    if (b == NULL)
        status = CS_INVALID_HANDLE;
    else if (in == NULL || out == NULL || in->pDataBuffer == NULL || in->i64Length < 0)
        status = CS_INVALID_PARAMS;
    else if (in->u16Channel < 1 || in->u16Channel > CHANNELS)
        status = CS_INVALID_CHANNEL;
    else if (in->u32Mode != TX_DEFAULT && in->u32Mode != TX_DATA32)
        status = CS_INVALID_TRANSFER_MODE;
    else if (in->u32Segment < 1 || in->u32Segment > b->applied.u32SegmentCount)
        status = CS_INVALID_SEGMENT;
    else {
        end = b->applied.i64TriggerDelay + b->applied.i64Depth;
        first = end - b->applied.i64SegmentSize;
        start = in->i64StartAddress - (((in->i64StartAddress % 16) + 16) % 16);
        if (start < first)
            start = first;
        if (in->i64StartAddress >= end)
            status = CS_INVALID_START;
        else {
            length = end - start < in->i64Length ? end - start : in->i64Length;
            size = in->u32Mode == TX_DATA32 ? 4 : (int)b->applied.u32SampleSize;
            for (i = 0; i < length; i++) {
                int32_t code = sample(b, in->u16Channel, start + i);
                if (size == 4)
                    ((int32_t *)in->pDataBuffer)[i] = code;
                else
                    ((int16_t *)in->pDataBuffer)[i] = (int16_t)code;
            }
            out->i64ActualStart = start;
            out->i64ActualLength = length;
        }
    }
    pthread_mutex_unlock(&lock);
    return status;
}

int32_t CsGetErrorString(int32_t code, char *buffer, int32_t size)
{
    const char *text;
    if (buffer == NULL || size <= 0)
        return CS_INVALID_PARAMS;
    switch (code) {
    case CS_NO_FREE_SYSTEM: text = "No Norrevel system is free."; break;
    case CS_INVALID_HANDLE: text = "Invalid system handle."; break;
    case CS_INVALID_PARAMS: text = "Invalid parameter: a null pointer, an unknown setting or a structure size that is too small."; break;
    case CS_NOT_SUPPORTED: text = "Not supported by the simulated board."; break;
    case CS_INVALID_SAMPLE_RATE: text = "Invalid sample rate."; break;
    case CS_INVALID_MODE: text = "Invalid acquisition mode."; break;
    case CS_INVALID_SEGMENT_COUNT: text = "Invalid segment count."; break;
    case CS_DEPTH_OVER_SEGMENT: text = "Invalid depth: the depth is over the segment size."; break;
    case CS_INSUFFICIENT_MEMORY: text = "The segments need more memory than the board has."; break;
    case CS_INVALID_TRIGGER_DELAY: text = "Invalid trigger delay."; break;
    case CS_INVALID_INPUT_RANGE: text = "Invalid input range."; break;
    case CS_INVALID_TRIGGER_SOURCE: text = "Invalid trigger source."; break;
    case CS_FILE_NOT_FOUND: text = "File not found."; break;
    case CS_INVALID_TRIGGER: text = "Invalid trigger engine index."; break;
    case CS_INVALID_AVERAGE_COUNT: text = "Invalid averaging count."; break;
    case CS_INVALID_SEGMENT: text = "Invalid segment."; break;
    case CS_INVALID_START: text = "Invalid start address: it is past the end of the segment."; break;
    case CS_INVALID_SAMPLE_SIZE: text = "Invalid sample size."; break;
    case CS_INVALID_SAVE_FORMAT: text = "Invalid save format."; break;
    case CS_INVALID_CHANNEL: text = "Invalid channel index."; break;
    case CS_INVALID_TRANSFER_MODE: text = "Invalid transfer mode."; break;
    case CS_EVENTS_NOT_SUPPORTED: text = "Events are not supported on this system."; break;
    case CS_FILE_ERROR: text = "File error."; break;
    default: text = code >= 0 ? "No error." : "Unknown error."; break;
    }
    snprintf(buffer, size, "%s", text);
    return CS_SUCCESS;
}

int32_t CsGetEventHandle(void *system, uint32_t type, void **handle)
{
    int32_t status = CS_SUCCESS;
    Board *b;
    pthread_mutex_lock(&lock);
    b = board(system);
    if (b == NULL)
        status = CS_INVALID_HANDLE;
    else if (handle == NULL || type >= EVENTS)
        status = CS_INVALID_PARAMS;
    else if (b->events[type] == NULL)
        status = CS_EVENTS_NOT_SUPPORTED;
    else
        *handle = b->events[type];
    pthread_mutex_unlock(&lock);
    return status;
}

/* A system still held when the process ends was never freed. */
__attribute__((destructor)) static void report_held_systems(void)
{
    int i;
    for (i = 0; i < SYSTEMS; i++)
        if (boards[i].used)
            fprintf(stderr, "CsSSM stand-in: system %d was not freed\n", i + 1);
}

/* What the simulated board has not got. */
int32_t CsTransferEx(void *system, void *in, void *out) { (void)system; (void)in; (void)out; return CS_NOT_SUPPORTED; }
int32_t CsGetSystemCaps(void *system, uint32_t id, void *buffer, uint32_t *size) { (void)system; (void)id; (void)buffer; (void)size; return CS_NOT_SUPPORTED; }
int32_t CsTransferAS(void *system, void *in, void *out, int32_t *token) { (void)system; (void)in; (void)out; (void)token; return CS_NOT_SUPPORTED; }
int32_t CsGetTransferASResult(void *system, int32_t token, int64_t *bytes) { (void)system; (void)token; (void)bytes; return CS_NOT_SUPPORTED; }
int32_t CsExpertCall(void *system, void *config) { (void)system; (void)config; return CS_NOT_SUPPORTED; }
int32_t CsConvertToSigHeader(void *header, void *sig, const char *comment, const char *name) { (void)header; (void)sig; (void)comment; (void)name; return CS_NOT_SUPPORTED; }
int32_t CsConvertFromSigHeader(void *header, void *sig, const char *comment, const char *name) { (void)header; (void)sig; (void)comment; (void)name; return CS_NOT_SUPPORTED; }
int32_t CsStmAllocateBuffer(void *system, uint16_t card, uint32_t size, void **address) { (void)system; (void)card; (void)size; (void)address; return CS_NOT_SUPPORTED; }
int32_t CsStmFreeBuffer(void *system, uint16_t card, void *address) { (void)system; (void)card; (void)address; return CS_NOT_SUPPORTED; }
int32_t CsStmTransferToBuffer(void *system, uint16_t card, void *buffer, uint32_t size) { (void)system; (void)card; (void)buffer; (void)size; return CS_NOT_SUPPORTED; }
int32_t CsStmGetTransferStatus(void *system, uint16_t card, uint32_t timeout, uint32_t *error, uint32_t *size, void **reserved) { (void)system; (void)card; (void)timeout; (void)error; (void)size; (void)reserved; return CS_NOT_SUPPORTED; }
