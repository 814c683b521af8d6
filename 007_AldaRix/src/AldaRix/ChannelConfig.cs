using System;

namespace AldaRix
{
    /// <summary>
    /// Settings of the channel named by ChannelIndex (from 1), passed by reference to the native
    /// CsGet and CsSet. Field order and widths define the native layout, so keep them as declared.
    /// </summary>
    public struct ChannelConfig
    {
        uint u32Size;
        uint u32ChannelIndex;
        uint u32InputRange;
        int i32DcOffset;

        public int Size { get { return Convert.ToInt32(this.u32Size); } set { this.u32Size = Convert.ToUInt32(value); } }
        public int ChannelIndex { get { return Convert.ToInt32(this.u32ChannelIndex); } set { this.u32ChannelIndex = Convert.ToUInt32(value); } }
        /// <summary>
        /// Full-scale range in millivolts, as the NorrevelDefines gains.
        /// </summary>
        public int InputRange { get { return Convert.ToInt32(this.u32InputRange); } set { this.u32InputRange = Convert.ToUInt32(value); } }
        /// <summary>
        /// In millivolts; the only signed member, since an offset may be negative.
        /// </summary>
        public int DCOffset { get { return this.i32DcOffset; } set { this.i32DcOffset = value; } }
    }
}
