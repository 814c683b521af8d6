using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace AldaRix
{
    /// <summary>
    /// Actions - enum containing possible actions
    /// </summary>
    public enum Action
    {
        /// <summary>
        /// No values are given, so the order sets the numbers from 0 up; inserting or reordering a
        /// member shifts every value after it.
        /// </summary>
        None,
        Commit,                                     // Defaults (for system), Config (for acqusition, channel and trigger)
        Start,                                      // Starts addquision if mode is correct
        Force,                                      // Force the trigger temp. to edge
        Abort,                                      // Aborts the acquisition
        Calib,                                      // Runs calibration cycle
        Reset,                                      // Reset the board
        CommitCoerce,                               // Same as Config, except coerces bad settings
        TimeStampReset,                             // clears timestamp to zero
        HistogramReset                              // clears histogram counters
    }

    /// <summary>
    /// ActionIDs - Custom Actions
    /// </summary>
    public enum ActionId : int
    {
        /// <summary>
        /// Every disk stream action id includes all the bits of this mask, so ANDing an id with the
        /// mask and comparing to the mask tests whether it is a disk stream action.
        /// </summary>
        DiskStreamMask = 0x60000000	            // 0x60000000 - disk stream action mask
        , DiskStreamInitialize = 0x6000000A     // 0x6000000A - disk stream action id (initialize) 
        , DiskStreamStart = 0x6000000B          // 0x6000000B - disk stream action id (start)
        , DiskStreamStatus = 0x6000000C         // 0x6000000C - disk stream action id (status)
        , DiskStreamStop = 0x6000000D           // 0x6000000D - disk stream action id (stop)
        , DiskStreamClose = 0x6000000E          // 0x6000000E - disk stream action id (close)
        , DiskStreamAcqCount = 0x6000000F       // 0x6000000F - disk stream action id (acquisition count)
        , DiskStreamWriteCount = 0x60000010     // 0x60000010 - disk stream action id (write count)
        , DiskStreamErrors = 0x60000011			// 0x60000011 - disk stream action id (error counts)
    }

    /// <summary>
    /// NumberAcqEvents is a count, not an event, and equals the number of members before it.
    /// </summary>
    public enum CSEvents 
    {
        Triggered = 0,							// CsEvent_Triggered				((CSEvents)0)
        EndBusy = 1,							// CsEvent_EndBusy                  ((CSEvents)1)
        EndTxFer = 2,							// CsEvent_EndTxFer                 ((CSEvents)2)
        NumberAcqEvents = 3						// CsNumberOfAcquisitionEvents		((CSEvents)3)
    }

    /// <summary>
    /// SizeConst fixes the marshalled size at 512 bytes, so the array must hold exactly 512
    /// elements before it is marshalled.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct DiskFileHeader
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 512)]
        public byte[] cData;
    }

    public enum Expert
    {
        None = 0x00000000,                      // 0x00000000
        BBOptionsFir = 0x00000001,              // 0x00000001
        BBOptionsAveraging = 0x00000002,        // 0x00000002
        BBOptionsMinMaxDetect = 0x00000004,     // 0x00000004
        BBOptionsCascadeStream = 0x00000008,    // 0x00000008
        BBOptionsMulRecAvg = 0x00000010,        // 0x00000010
        BBOptionsSmt = 0x00000020,              // 0x00000020
        BBOptionsFft512 = 0x00000040,           // 0x00000040
        BBOptionsFft1k = 0x00000080,            // 0x00000080
        BBOptionsFft2k = 0x00000100,            // 0x00000100
        BBOptionsFft4k = 0x00000200,             // 0x00000200
        /// <summary>
        /// This mask is the OR of the four FFT sizes, 0x40 | 0x80 | 0x100 | 0x200 = 0x3C0.
        /// </summary>
        BBOptionsFftMask = 0x000003C0,          // 0x000003C0
        BBOptionsMulRecAvgTd = 0x00000400,      // 0x00000400
        /// <summary>
        /// This mask covers bits 0x001 to 0x200 only; MulRecAvgTd at 0x400 and the stream options
        /// fall outside it.
        /// </summary>
        BBOptionsExpertMask = 0x000003FF,       // 0x000003FF
        BBOptionsAvgStream = 0x00008000,            // CS8000, CS8900 and CS8949
        BBOptionsStream = 0x00002000            // CS8962 and CS4500
    }

    public enum GetSet
    {
        None = 0x00000000,                  // 0x00000000 - OBSOLETE
        BoardInfo = 0x00000001,             // 0x00000001 - GetSetBoardInfo
        Configuration = 0x00000002,         // 0x00000002 - GetSetConfig [G: Config S: n/a]
        System = 0x00000003,                // 0x00000003 - GetSetSystem [G: SystemInfo S: n/a]
        Channel = 0x00000004,               // 0x00000004 - GetSetChannel
        Trigger = 0x00000005,               // 0x00000005 - GetSetTrigger
        Acquisition = 0x00000006,           // 0x00000006 - GetSetAcquisition
        Params = 0x00000007,                // 0x00000007 - GetSetParams [G: SystemInfo S: n/a]
        FirConfig = 0x00000008,             // 0x00000008 - Set/GetFIRData
        ExtendedBoardOptions = 0x00000009,  // 0x00000009 - expert options
        TimeStampTickFrequency = 0x0000000a,// 0x0000000a - GetSetTimeStampTickFrequency
        ChannelArray = 0x0000000b,          // 0x0000000b - Get/Set Array of Channels
        TriggerArray = 0x0000000c,          // 0x0000000c - Get/Set array of Triggers
        SmtEnvelopeConfig = 0x0000000d,     // 0x0000000d - Get/Set SMT envelope configuration
        SmtHistogramConfig = 0x0000000e,    // 0x0000000e - Get/Set SMT histogram configuration
        FftConfig = 0x0000000f,             // 0x0000000f - Get/Set Fft Configuration []
        FftWindowConfig = 0x00000010,       // 0x00000010 - Get/Set Fft Window Configuration []
        MulRecAverageCount = 0x00000011,    // 0x00000011 - Get/Set MRA count [G: ulValue S: ulValue]
        TrigOutConfig = 0x00000012,         // 0x00000012 - Get/Set TRIG OUT config
        /// <summary>
        /// The values jump from 0x12 to 0xC9 and then to 0x190, so nothing can rely on the ids
        /// being consecutive.
        /// </summary>
        SegmentTailSizeBytes = 0x000000C9,  // 0x000000C9 - Get/Set the segment tail size in bytes [G: int64 S: n/a]
        StreamTotalDataSizeBytes = 0x000000CB,   // 0x000000CB - Get/Set stream total size in bytes [G: int64 S: n/a]
        IdentityLed = 0x000000CC,           // 0x000000CC - Get/Set identity led [G: ulValue S: ulValue]
        CaptureMode = 0x000000CD,           // 0x000000CD - Get/Set capture mode [G: ulValue S: ulValue]
        DdcConfig = 0x00000190,             // 0x00000190 - Get/Set DDC Configuration
        DdcSendCmd = 0x00000191,            // 0x00000191 - Send DDC command [G: n/a S: DDC command]
        DdcScaleOverflowStatus = 0x00000192 // 0x00000192 - Is DDC scale overloaded? [G: bool S: n/a]
    }

    public enum GetSetConf
    {
        None = 0x00000000,                  // 0x00000000 - OBSOLETE
        CurrentConfiguration = 0x00000001,  // 0x00000001 - Current hardware configuration (configuration data)
        /// <summary>
        /// Same number as GetSetConf.AcquisitionConfiguration in the enum above, but the two enums
        /// are separate types.
        /// </summary>
        AcquisitionConfiguration = 0x00000002,  // Hardware configuration set upon GetSet.System described in SystemInfo struct (configuration data)
        AcquiredConfiguration = 0x00000003  // 0x00000003 - Configuration used for acquisition (configuration data)
    }

    public enum IniData
    {
        None = 0,
        Acquisition = 1,
        Channel = 2,
        Trigger = 3,
        Application = 4
    }

    /// <summary>
    /// Memory and streaming share their values with None and Single, so a test with HasFlag cannot
    /// tell those pairs apart.
    /// </summary>
    [Flags]
    public enum Modes
    {
        None            = 0x00000000,
        Single          = 0x00000001,
        Dual            = 0x00000002,
        Quad            = 0x00000004,
        Oct             = 0x00000008,
        /// <summary>
        /// Zero, so HasFlag(MemoryMode) is always true.
        /// </summary>
        MemoryMode      = 0x00000000,
        StreamingMode   = 0x00000001,
        ExpertHistogram = 0x00000020,
        PowerOn         = 0x00000080,
        PretrigMulrec   = 0x00000200,
        ReferenceClk    = 0x00000400,
        Cs3200ClkInvert = 0x00000800,
        SWAveraging     = 0x00001000,
        User1           = 0x40000000,
        /// <summary>
        /// unchecked lets the top bit be stored in an int; the value is negative when read as int.
        /// </summary>
        User2           = unchecked((int)0x80000000)
    }

    public enum SaveType
    {
        /// <summary>
        /// No values are given, so these run from 0 up in the order shown.
        /// </summary>
        Dec,
        Hex,
        Float,
        Sig
    }

    /// <summary>
    /// No values are given, so these run from 0 up in the order shown; keep the order as it is.
    /// </summary>
    public enum Status
    {
        Ready,
        WaitTrigger,
        Triggered,
        BusyTX,
        BusyCalib
    }

    public enum SystemCaps
    {
        None = 0x00000000,                  // 0x00000000  - OBSOLETE
        SampleRates = 0x00010000,           // 0x00010000  - OBSOLETE
        InputRanges = 0x00020000,           // 0x00020000  - OBSOLETE
        Impedances = 0x00030000,            // 0x00030000  - OBSOLETE
        Couplings = 0x00040000,             // 0x00040000  - OBSOLETE
        AcqModes = 0x00050000,              // 0x00050000  - OBSOLETE
        Terminations = 0x00060000,          // 0x00060000  - OBSOLETE
        FlexibleTrigger = 0x00070000,       // 0x00070000  - OBSOLETE
        BoardTriggerEngines = 0x00080000,   // 0x00080000  - OBSOLETE
        TriggerSources = 0x00090000,        // 0x00090000  - OBSOLETE
        Filters = 0x000A0000,               // 0x000A0000  - OBSOLETE
        MaxSegmentPadding = 0x000B0000,     // 0x000b0000  - OBSOLETE
        DCOffsetAdjust = 0x000c0000,        // 0x000c0000  - OBSOLETE
        ClockIn = 0x000d0000,               // 0x000d0000  - OBSOLETE
        TrigEnginesPerChannel = 0x00200000, // 0x00200000  - OBSOLETE
        MulRec = 0x00400000,                // 0x00400000  - OBSOLETE
        TriggerRes = 0x00410000,            // 0x00410000  - OBSOLETE
        MinExtRate = 0x00420000,            // 0x00420000  - OBSOLETE
        SkipCount = 0x00430000,             // 0x00430000  - OBSOLETE
        MaxExtRate = 0x00440000,            // 0x00440000  - OBSOLETE
        TransferEx = 0x00450000             // 0x00450000  - OBSOLETE
    }

    public enum TimeStamp
    {
        /// <summary>
        /// GClock and Reset share 0, and FreeRun and Default share 0x10, so converting these values
        /// to names gives back only one name for each pair.
        /// </summary>
        GClock = 0x0,                  // Time stamp clock used (see note)
        Reset = 0x0,
        MClock = 0x1,
        FreeRun = 0x10,                // Use free run mode (Note: required for CS8350 devices)
        Default = 0x10
    }

    /// <remarks>
    ///  Note: Free Run Mode Re-enables Time Stamps for CSAR2650, CSAR3200, CSXR14200, CSXR12200
    /// </remarks>
    public enum Txfer : long
    {
        DataAnalogOnly = 0x00000000,        // 0x00000000  -  data only, analog channels only
        Default = 0x00000000,               // 0x00000000  - 
        DataFloat = 0x00000001,             // 0x00000001   - 
        TimeStamp = 0x00000002,             // 0x00000002  - 
        Data16 = 0x00000004,                // 0x00000004  - 
        DataOnlyDigital = 0x00000008,       // 0x00000008  - 
        Data32 = 0x00000010,                // 0x00000010  - 
        /// <summary>
        /// 0x30 includes the Data32 bit 0x10, so a bit test for Data32 is also true for DataFft.
        /// </summary>
        DataFft = 0x00000030,               // 0x00000030  - 
        DataInterleaved = 0x00000040,       // 0x00000040  - 
        DataSegmentTail = 0x00000080,       // 0x00000080  - 
        Histogram = 0x00000100,             // 0x00000100  - 
        Slave = 0x80000000,                 // 0x80000000  - 
    }

    public enum TxferFormat
    {
        OctalInterleaved = 0x12345678,      // 0x12345678  - 8_channel_interleaved
        QuadInterleaved = 0x11223344,       // 0x11223344  - 4_channel_interleaved
        DualInterleaved = 0x11221122,       // 0x11221122  - 2_channel_interleaved
        CobraDualInterleaved = 0x11112222,  // 0x11112222  - cobra dual interleaved
        /// <summary>
        /// NonInterleaved and Single have the same value, so one cannot be told from the other at
        /// run time.
        /// </summary>
        NonInterleaved = 0x11111111,        // 0x11111111  - 2_channel_dual_memory
        Single = 0x11111111,                // 0x11111111  - 1_channel_dual_memory
        /// <summary>
        /// The largest positive int.
        /// </summary>
        Stacked = 0x7FFFFFFF                // 0x7FFFFFFF  - MRA Stack into single buffer
    }
}
