using System;

namespace AldaRix
{
    /// <summary>
    /// FileHeaderStruct
    /// </summary>
    public struct FileHeaderStruct
    {
        /// <summary>
        /// Field order and widths define the header passed by reference to CsAs_SaveFile, so keep
        /// them as declared.
        /// </summary>
        private Int64 i64Start;
        private Int64 i64Length;
        private Int64 i64SampleRate;
        private Double dTimeStamp;
        private UInt32 u32SegmentNumber;
        /// <summary>
        /// Unsigned fields exposed as Int32 throw OverflowException on a negative set, and on a
        /// read of a stored value above Int32.MaxValue.
        /// </summary>
        private UInt32 u32SampleSize;
        private Int32 i32SampleRes;
        private Int32 i32SampleOffset;
        /// <summary>
        /// Stored unsigned while DcOffset stays signed, so only the offset may legitimately be
        /// negative.
        /// </summary>
        private UInt32 u32InputRange;
        private Int32 i32DcOffset;
        private UInt32 u32SegmentCount;
        private UInt32 u32AverageCount;
        private UInt32 u32SampleBits;

        /// <summary>
        /// Gets or sets the start.
        /// </summary>
        /// <value>The start.</value>
        public Int64 Start { get { return this.i64Start; } set { this.i64Start = value; } }
        /// <summary>
        /// Gets or sets the length.
        /// </summary>
        /// <value>The length.</value>
        public Int64 Length { get { return this.i64Length; } set { this.i64Length = value; } }
        /// <summary>
        /// Gets or sets the sample rate.
        /// </summary>
        /// <value>The sample rate.</value>
        public Int64 SampleRate { get { return this.i64SampleRate; } set { this.i64SampleRate = value; } }
        /// <summary>
        /// Gets or sets the time stamp.
        /// </summary>
        /// <value>The time stamp.</value>
        public double TimeStamp { get { return dTimeStamp; } set { dTimeStamp = value; } }
        /// <summary>
        /// Gets or sets the segment number.
        /// </summary>
        /// <value>The segment number.</value>
        public Int32 SegmentNumber { get { return Convert.ToInt32(this.u32SegmentNumber); } set { this.u32SegmentNumber = Convert.ToUInt32(value); } }
        /// <summary>
        /// Gets or sets the size of the sample.
        /// </summary>
        /// <value>The size of the sample.</value>
        public Int32 SampleSize { get { return Convert.ToInt32(this.u32SampleSize); } set { this.u32SampleSize = Convert.ToUInt32(value); } }
        /// <summary>
        /// Gets or sets the sample res.
        /// </summary>
        /// <value>The sample res.</value>
        public Int32 SampleRes { get { return this.i32SampleRes; } set { this.i32SampleRes = value; } }
        /// <summary>
        /// Gets or sets the sample offset.
        /// </summary>
        /// <value>The sample offset.</value>
        public Int32 SampleOffset { get { return this.i32SampleOffset; } set { this.i32SampleOffset = value; } }
        /// <summary>
        /// Gets or sets the input range.
        /// </summary>
        /// <value>The input range.</value>
        public Int32 InputRange { get { return Convert.ToInt32(this.u32InputRange); } set { this.u32InputRange = Convert.ToUInt32(value); } }
        /// <summary>
        /// Gets or sets the DC offset.
        /// </summary>
        /// <value>The DC offset.</value>
        public Int32 DCOffset { get { return this.i32DcOffset; } set { this.i32DcOffset = value; } }
        /// <summary>
        /// Gets or sets the segment count.
        /// </summary>
        /// <value>The segment count.</value>
        public Int32 SegmentCount { get { return Convert.ToInt32(this.u32SegmentCount); } set { this.u32SegmentCount = Convert.ToUInt32(value); } }
        /// <summary>
        /// Gets or sets the average count.
        /// </summary>
        /// <value>The average count.</value>
        public Int32 AverageCount { get { return Convert.ToInt32(this.u32AverageCount); } set { this.u32AverageCount = Convert.ToUInt32(value); } }

        /// <summary>
        /// Gets or sets the sample bits.
        /// </summary>
        /// <value>The sample bits.</value>
        public Int32 SampleBits { get { return Convert.ToInt32(this.u32SampleBits); } set { this.u32SampleBits = Convert.ToUInt32(value); } }
    }
}
