using System;

namespace AldaRix
{
    /// <summary>
    /// Acquisition settings passed by reference to the native CsGet and CsSet; Size must be set
    /// before the call. Field order and widths define the native layout, so keep them as declared.
    /// </summary>
    public struct AcquisitionConfig
    {
        uint u32Size;
        long i64SampleRate;
        uint u32Mode;
        uint u32SampleBits;
        int i32SampleRes;
        uint u32SampleSize;
        uint u32SegmentCount;
        long i64Depth;
        long i64SegmentSize;
        long i64TriggerTimeout;
        long i64TriggerDelay;
        int i32SampleOffset;

        public int Size { get { return Convert.ToInt32(this.u32Size); } set { this.u32Size = Convert.ToUInt32(value); } }
        public Int64 SampleRate { get { return this.i64SampleRate; } set { this.i64SampleRate = value; } }
        /// <summary>
        /// A mode with the top bit set, such as Modes.User2, is above Int32.MaxValue, so reading
        /// it throws; setting a negative value throws too.
        /// </summary>
        public int Mode { get { return Convert.ToInt32(this.u32Mode); } set { this.u32Mode = Convert.ToUInt32(value); } }
        public int SampleBits { get { return Convert.ToInt32(this.u32SampleBits); } set { this.u32SampleBits = Convert.ToUInt32(value); } }
        public int SampleRes { get { return this.i32SampleRes; } set { this.i32SampleRes = value; } }
        public int SampleSize { get { return Convert.ToInt32(this.u32SampleSize); } set { this.u32SampleSize = Convert.ToUInt32(value); } }
        public int SegmentCount { get { return Convert.ToInt32(this.u32SegmentCount); } set { this.u32SegmentCount = Convert.ToUInt32(value); } }
        public Int64 Depth { get { return this.i64Depth; } set { this.i64Depth = value; } }
        public Int64 SegmentSize { get { return this.i64SegmentSize; } set { this.i64SegmentSize = value; } }
        public Int64 TriggerDelay { get { return this.i64TriggerDelay; } set { this.i64TriggerDelay = value; } }
        public int SampleOffset { get { return this.i32SampleOffset; } set { this.i32SampleOffset = value; } }
    }
}
