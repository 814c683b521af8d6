/* Stand-in for CsAppSupport.dll, the application-support library: loads settings files (through
   the kernel32 stand-in's profile calls, as on Windows) and sets them in the driver, converts
   sample codes to volts and saves data files. */
#include <errno.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>
#include "norrevel.h"

int GetPrivateProfileString(const char *section, const char *key, const char *defaultValue, char *value, int size, const char *file);
int GetPrivateProfileInt(const char *section, const char *key, int defaultValue, const char *file);
int GetPrivateProfileSection(const char *section, char *buffer, int size, const char *file);
int32_t CsGet(void *system, int32_t what, int32_t config, void *value);
int32_t CsSet(void *system, int32_t what, void *value);

static __thread char lastFileError[512];

static int has_section(const char *file, const char *section)
{
    char entries[4096];
    return GetPrivateProfileSection(section, entries, sizeof entries, file) > 0;
}

static int64_t read_i64(const char *file, const char *section, const char *key, int64_t defaultValue)
{
    char value[64];
    if (GetPrivateProfileString(section, key, "", value, sizeof value, file) == 0)
        return defaultValue;
    return strtoll(value, NULL, 10);
}

void CsAs_SetApplicationDefaults(ApplicationData *data)
{
    memset(data, 0, sizeof *data);
    data->i64TransferLength = 4096;
    data->u32TransferSegmentStart = 1;
    data->u32TransferSegmentCount = 1;
    data->u32PageSize = 4096;
    data->i32SaveFormat = SAVE_FLOAT;
    strcpy(data->strSaveFileName, "Data");
}

/* Each loader keeps what it was given for a missing key, and returns the default bit of its
   section when the section is missing. */
static int32_t load_application(const char *file, ApplicationData *d)
{
    const char *s = "Application";
    if (!has_section(file, s)) {
        CsAs_SetApplicationDefaults(d);
        return CS_USING_DEFAULT_APP;
    }
    d->i64TransferStartPosition = read_i64(file, s, "Start", d->i64TransferStartPosition);
    d->i64TransferLength = read_i64(file, s, "Length", d->i64TransferLength);
    d->u32TransferSegmentStart = GetPrivateProfileInt(s, "SegmentStart", d->u32TransferSegmentStart, file);
    d->u32TransferSegmentCount = GetPrivateProfileInt(s, "SegmentCount", d->u32TransferSegmentCount, file);
    d->u32PageSize = GetPrivateProfileInt(s, "PageSize", d->u32PageSize, file);
    d->i32SaveFormat = GetPrivateProfileInt(s, "SaveFormat", d->i32SaveFormat, file);
    GetPrivateProfileString(s, "SaveFileName", d->strSaveFileName, d->strSaveFileName, sizeof d->strSaveFileName, file);
    return CS_SUCCESS;
}

static int32_t load_acquisition(const char *file, AcquisitionConfig *a)
{
    const char *s = "Acquisition";
    if (!has_section(file, s))
        return CS_USING_DEFAULT_ACQ;
    a->i64SampleRate = read_i64(file, s, "SampleRate", a->i64SampleRate);
    a->u32Mode = GetPrivateProfileInt(s, "Mode", a->u32Mode, file);
    a->u32SegmentCount = GetPrivateProfileInt(s, "SegmentCount", a->u32SegmentCount, file);
    a->i64Depth = read_i64(file, s, "Depth", a->i64Depth);
    a->i64SegmentSize = read_i64(file, s, "SegmentSize", a->i64SegmentSize);
    a->i64TriggerTimeout = read_i64(file, s, "TriggerTimeout", a->i64TriggerTimeout);
    a->i64TriggerDelay = read_i64(file, s, "TriggerDelay", a->i64TriggerDelay);
    return CS_SUCCESS;
}

static int32_t load_channel(const char *file, ChannelConfig *c)
{
    char s[32];
    snprintf(s, sizeof s, "Channel%u", c->u32ChannelIndex);
    if (!has_section(file, s))
        return CS_USING_DEFAULT_CHANNEL;
    c->u32InputRange = GetPrivateProfileInt(s, "Range", c->u32InputRange, file);
    c->i32DcOffset = GetPrivateProfileInt(s, "DCOffset", c->i32DcOffset, file);
    return CS_SUCCESS;
}

static int32_t load_trigger(const char *file, TriggerConfig *t)
{
    char s[32];
    snprintf(s, sizeof s, "Trigger%u", t->u32TriggerIndex);
    if (!has_section(file, s))
        return CS_USING_DEFAULT_TRIGGER;
    t->i32Source = GetPrivateProfileInt(s, "Source", t->i32Source, file);
    return CS_SUCCESS;
}

int32_t CsAs_LoadConfiguration(void *system, const char *file, int32_t type, void *config)
{
    (void)system;
    if (file == NULL || access(file, R_OK) != 0)
        return CS_FILE_NOT_FOUND;
    if (config == NULL)
        return CS_INVALID_PARAMS;
    switch (type) {
    case 1: return load_acquisition(file, config);
    case 2: return load_channel(file, config);
    case 3: return load_trigger(file, config);
    case 4: return load_application(file, config);
    default: return CS_INVALID_PARAMS;
    }
}

/* Reads the acquisition entry, the first channelCount channel and triggerCount trigger entries,
   sets them in the driver and writes the mode set; the result carries the bits of the entries
   that were missing. */
int32_t CsAs_ConfigureSystem(void *system, int32_t channelCount, int32_t triggerCount, const char *file, uint32_t *mode)
{
    AcquisitionConfig a = { sizeof a };
    int32_t result = 0, status, i;
    if (file == NULL || access(file, R_OK) != 0)
        return CS_FILE_NOT_FOUND;
    if ((status = CsGet(system, GS_ACQUISITION, CONF_CURRENT, &a)) < 0)
        return status;
    result |= load_acquisition(file, &a);
    if ((status = CsSet(system, GS_ACQUISITION, &a)) < 0)
        return status;
    for (i = 1; i <= channelCount; i++) {
        ChannelConfig c = { sizeof c, i };
        if ((status = CsGet(system, GS_CHANNEL, CONF_CURRENT, &c)) < 0)
            return status;
        result |= load_channel(file, &c);
        if ((status = CsSet(system, GS_CHANNEL, &c)) < 0)
            return status;
    }
    for (i = 1; i <= triggerCount; i++) {
        TriggerConfig t = { sizeof t, i };
        if ((status = CsGet(system, GS_TRIGGER, CONF_CURRENT, &t)) < 0)
            return status;
        result |= load_trigger(file, &t);
        if ((status = CsSet(system, GS_TRIGGER, &t)) < 0)
            return status;
    }
    if (mode)
        *mode = a.u32Mode;
    return result ? result : CS_SUCCESS;
}

/* 1 when every channel of a board holds data, 2 when every other one does, and so on. */
uint32_t CsAs_CalculateChannelIndexIncrement(const AcquisitionConfig *acquisition, const SystemInfo *info)
{
    uint32_t perBoard = info->u32ChannelCount / (info->u32BoardCount ? info->u32BoardCount : 1);
    uint32_t inMode = acquisition->u32Mode & MODE_CHANNELS;
    uint32_t increment = inMode ? perBoard / inMode : 1;
    return increment ? increment : 1;
}

static int32_t code_at(const void *buffer, uint32_t sampleSize, int64_t i)
{
    switch (sampleSize) {
    case 1: return ((const uint8_t *)buffer)[i];
    case 2: return ((const int16_t *)buffer)[i];
    default: return ((const int32_t *)buffer)[i];
    }
}

int32_t CsAs_ConvertToVolts(int64_t depth, uint32_t inputRange, uint32_t sampleSize, int32_t sampleOffset, int32_t resolution, int32_t dcOffset, const void *buffer, float *volts)
{
    int64_t i;
    if (sampleSize != 1 && sampleSize != 2 && sampleSize != 4)
        return CS_INVALID_SAMPLE_SIZE;
    if (buffer == NULL || volts == NULL || resolution == 0)
        return CS_INVALID_PARAMS;
    for (i = 0; i < depth; i++)
        volts[i] = (float)norrevel_code_to_volts(code_at(buffer, sampleSize, i), inputRange, sampleOffset, resolution, dcOffset);
    return CS_SUCCESS;
}

/* Dec and Hex write the codes, Float the volts, as text, one a line after the header's values;
   Sig writes "NorrevelScope SIG file", the header structure and the codes, in binary. */
int32_t CsAs_SaveFile(const char *name, const void *buffer, int32_t type, const FileHeaderStruct *header)
{
    const FileHeaderStruct *h = header;
    static const char magic[32] = "NorrevelScope SIG file";
    int64_t i;
    FILE *f;
    if (type < SAVE_DEC || type > SAVE_SIG)
        return CS_INVALID_SAVE_FORMAT;
    if (h == NULL || buffer == NULL || name == NULL)
        return CS_INVALID_PARAMS;
    if (type != SAVE_FLOAT && h->u32SampleSize != 1 && h->u32SampleSize != 2 && h->u32SampleSize != 4)
        return CS_INVALID_SAMPLE_SIZE;
    if ((f = fopen(name, type == SAVE_SIG ? "wb" : "w")) == NULL) {
        snprintf(lastFileError, sizeof lastFileError, "Cannot open %s: %s", name, strerror(errno));
        return CS_FILE_ERROR;
    }
    if (type == SAVE_SIG) {
        fwrite(magic, sizeof magic, 1, f);
        fwrite(h, sizeof *h, 1, f);
        fwrite(buffer, h->u32SampleSize, (size_t)h->i64Length, f);
    }
    else {
        fprintf(f, "Start=%lld\nLength=%lld\nSampleRate=%lld\nTimeStamp=%g\nSegmentNumber=%u\nSampleSize=%u\nSampleRes=%d\n"
                   "SampleOffset=%d\nInputRange=%u\nDCOffset=%d\nSegmentCount=%u\nAverageCount=%u\nSampleBits=%u\n",
                (long long)h->i64Start, (long long)h->i64Length, (long long)h->i64SampleRate, h->dTimeStamp, h->u32SegmentNumber,
                h->u32SampleSize, h->i32SampleRes, h->i32SampleOffset, h->u32InputRange, h->i32DcOffset, h->u32SegmentCount,
                h->u32AverageCount, h->u32SampleBits);
        for (i = 0; i < h->i64Length; i++) {
            int32_t code;
            if (type == SAVE_FLOAT) {
                fprintf(f, "%.6f\n", ((const float *)buffer)[i]);
                continue;
            }
            code = code_at(buffer, h->u32SampleSize, i);
            if (type == SAVE_DEC)
                fprintf(f, "%d\n", code);
            else
                fprintf(f, "%0*X\n", (int)h->u32SampleSize * 2, (uint32_t)code & (h->u32SampleSize == 4 ? 0xFFFFFFFFu : (1u << (8 * h->u32SampleSize)) - 1));
        }
    }
    if (fclose(f) != 0) {
        snprintf(lastFileError, sizeof lastFileError, "Cannot write %s: %s", name, strerror(errno));
        return CS_FILE_ERROR;
    }
    return CS_SUCCESS;
}

/* .NET frees the returned string, so it is a copy made by malloc. */
char *CsAs_GetLastFileError(void)
{
    return strdup(lastFileError);
}
