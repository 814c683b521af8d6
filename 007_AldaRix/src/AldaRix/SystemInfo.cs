using System;
using System.Runtime.InteropServices;

namespace AldaRix
{
    /// <summary>
    /// Filled by the native CsGetSystemInfo; Size must be set before the call. Field order and
    /// widths define the native layout, so keep them as declared.
    /// </summary>
    public struct SystemInfo
    {
        uint u32Size;
        long i64MaxMemory;
        uint u32SampleSize;

        /// <summary>
        /// Marshalled as an inline buffer of 32 characters.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        string strBoardName;

        uint u32TriggerMachineCount;
        uint u32ChannelCount;
        uint u32BoardCount;

        public int Size { get { return Convert.ToInt32(this.u32Size); } set { this.u32Size = Convert.ToUInt32(value); } }
        public int SampleSize { get { return Convert.ToInt32(this.u32SampleSize); } set { this.u32SampleSize = Convert.ToUInt32(value); } }
        public string BoardName { get { return this.strBoardName; } set { this.strBoardName = value; } }
        public int TriggerMachineCount { get { return Convert.ToInt32(this.u32TriggerMachineCount); } set { this.u32TriggerMachineCount = Convert.ToUInt32(value); } }
        public int ChannelCount { get { return Convert.ToInt32(this.u32ChannelCount); } set { this.u32ChannelCount = Convert.ToUInt32(value); } }
    }
}
