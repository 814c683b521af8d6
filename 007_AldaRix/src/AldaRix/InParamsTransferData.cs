using System;

namespace AldaRix
{
    /// <summary>
    /// What CsTransfer is asked for. Field order and widths define the native layout, so keep them
    /// as declared.
    /// </summary>
    public struct InParamsTransferData
    {
        ushort u16Channel;
        uint u32Mode;
        uint u32Segment;
        long i64StartAddress;
        long i64Length;
        IntPtr pDataBuffer;

        public Int16 Channel { get { return Convert.ToInt16(this.u16Channel); } set { this.u16Channel = Convert.ToUInt16(value); } }
        public int Mode { get { return Convert.ToInt32(this.u32Mode); } set { this.u32Mode = Convert.ToUInt32(value); } }
        public int Segment { get { return Convert.ToInt32(this.u32Segment); } set { this.u32Segment = Convert.ToUInt32(value); } }
        /// <summary>
        /// Relative to the trigger, in samples.
        /// </summary>
        public Int64 StartAddress { get { return this.i64StartAddress; } set { this.i64StartAddress = value; } }
        /// <summary>
        /// In samples; DataBuffer must hold this many samples.
        /// </summary>
        public Int64 Length { get { return this.i64Length; } set { this.i64Length = value; } }
        public IntPtr DataBuffer { get { return this.pDataBuffer; } set { this.pDataBuffer = value; } }
    }
}
