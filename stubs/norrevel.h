/* Stand-in support, shared by the stand-ins of CsSSM.dll and CsAppSupport.dll: the layouts of the
   structures the library passes (as its C# structs declare them), the status codes and the one
   rule that turns sample codes into volts and back. */
#ifndef NORREVEL_H
#define NORREVEL_H

#include <stdint.h>

#define CS_SUCCESS 1

/* Status codes; CsGetErrorString gives the text of each. */
#define CS_NO_FREE_SYSTEM        (-2)
#define CS_INVALID_HANDLE        (-3)
#define CS_INVALID_PARAMS        (-4)
#define CS_NOT_SUPPORTED         (-6)
#define CS_INVALID_SAMPLE_RATE   (-7)
#define CS_INVALID_MODE          (-8)
#define CS_INVALID_SEGMENT_COUNT (-9)
#define CS_DEPTH_OVER_SEGMENT    (-10)
#define CS_INSUFFICIENT_MEMORY   (-11)
#define CS_INVALID_TRIGGER_DELAY (-12)
#define CS_INVALID_INPUT_RANGE   (-13)
#define CS_INVALID_TRIGGER_SOURCE (-14)
#define CS_FILE_NOT_FOUND        (-15)
#define CS_INVALID_TRIGGER       (-16)
#define CS_INVALID_AVERAGE_COUNT (-17)
#define CS_INVALID_SEGMENT       (-18)
#define CS_INVALID_START         (-19)
#define CS_INVALID_SAMPLE_SIZE   (-20)
#define CS_INVALID_SAVE_FORMAT   (-21)
#define CS_INVALID_CHANNEL       (-23)
#define CS_INVALID_TRANSFER_MODE (-58)
#define CS_EVENTS_NOT_SUPPORTED  (-59)
#define CS_FILE_ERROR            (-32767)

/* Bits of a successful CsAs_ConfigureSystem (and CsAs_LoadConfiguration) for a missing section. */
#define CS_USING_DEFAULT_ACQ     0x02
#define CS_USING_DEFAULT_CHANNEL 0x04
#define CS_USING_DEFAULT_TRIGGER 0x08
#define CS_USING_DEFAULT_APP     0x10

/* GetSet, GetSetConf, Action and Txfer values of the library's enums. */
enum { GS_BOARD_INFO = 1, GS_SYSTEM = 3, GS_CHANNEL = 4, GS_TRIGGER = 5, GS_ACQUISITION = 6,
       GS_EXTENDED_OPTIONS = 9, GS_MULREC_AVG_COUNT = 0x11 };
enum { CONF_CURRENT = 1, CONF_ACQUISITION = 2, CONF_ACQUIRED = 3 };
enum { ACTION_COMMIT = 1, ACTION_START = 2, ACTION_FORCE = 3, ACTION_ABORT = 4 };
enum { TX_DEFAULT = 0, TX_DATA32 = 0x10 };
enum { MODE_CHANNELS = 0x0F, MODE_USER1 = 0x40000000 };
enum { SAVE_DEC, SAVE_HEX, SAVE_FLOAT, SAVE_SIG };
#define TRIG_SOURCE_DISABLE 0
#define TRIG_SOURCE_EXTERNAL (-1)

typedef struct {
    uint32_t u32Size;
    int64_t i64MaxMemory;          /* samples */
    uint32_t u32SampleSize;
    char strBoardName[32];
    uint32_t u32TriggerMachineCount;
    uint32_t u32ChannelCount;
    uint32_t u32BoardCount;
} SystemInfo;

typedef struct {
    int64_t i64TransferStartPosition;
    int64_t i64TransferLength;
    uint32_t u32TransferSegmentStart;
    uint32_t u32TransferSegmentCount;
    uint32_t u32PageSize;
    int32_t i32SaveFormat;
    char strSaveFileName[260];
} ApplicationData;

typedef struct {
    uint32_t u32Size;
    int64_t i64SampleRate;         /* Hz */
    uint32_t u32Mode;
    uint32_t u32SampleBits;
    int32_t i32SampleRes;
    uint32_t u32SampleSize;
    uint32_t u32SegmentCount;
    int64_t i64Depth;              /* samples after the trigger */
    int64_t i64SegmentSize;        /* samples of a whole segment */
    int64_t i64TriggerTimeout;     /* microseconds, -1 waits for ever */
    int64_t i64TriggerDelay;
    int32_t i32SampleOffset;
} AcquisitionConfig;

typedef struct {
    uint32_t u32Size;
    uint32_t u32ChannelIndex;
    uint32_t u32InputRange;        /* mV full scale */
    int32_t i32DcOffset;           /* mV */
} ChannelConfig;

typedef struct {
    uint32_t u32Size;
    uint32_t u32TriggerIndex;
    int32_t i32Source;
} TriggerConfig;

typedef struct {
    uint16_t u16Channel;
    uint32_t u32Mode;
    uint32_t u32Segment;
    int64_t i64StartAddress;
    int64_t i64Length;
    void *pDataBuffer;
} InParamsTransferData;

typedef struct {
    int64_t i64ActualStart;
    int64_t i64ActualLength;
} OutParamsTransferData;

typedef struct {
    uint32_t u32Size;
    uint32_t u32BoardIndex;
    uint32_t u32BoardType;
    char strSerialNumber[32];
} BoardInfo;

typedef struct {
    uint32_t u32BoardCount;
    BoardInfo aBoardInfo[1];       /* BoardCount records */
} ArrayBoardInfo;

typedef struct {
    int64_t i64Start;
    int64_t i64Length;
    int64_t i64SampleRate;
    double dTimeStamp;
    uint32_t u32SegmentNumber;
    uint32_t u32SampleSize;
    int32_t i32SampleRes;
    int32_t i32SampleOffset;
    uint32_t u32InputRange;
    int32_t i32DcOffset;
    uint32_t u32SegmentCount;
    uint32_t u32AverageCount;
    uint32_t u32SampleBits;
} FileHeaderStruct;

/* A code stands for (code - offset) / resolution of half the input range (mV, full scale), around
   the DC offset (mV). */
static inline double norrevel_code_to_volts(double code, uint32_t inputRange, int32_t offset, int32_t resolution, int32_t dcOffset)
{
    return (code - offset) / resolution * (inputRange / 2000.0) + dcOffset / 1000.0;
}

static inline double norrevel_volts_to_code(double volts, uint32_t inputRange, int32_t offset, int32_t resolution, int32_t dcOffset)
{
    return (volts - dcOffset / 1000.0) / (inputRange / 2000.0) * resolution + offset;
}

#endif
