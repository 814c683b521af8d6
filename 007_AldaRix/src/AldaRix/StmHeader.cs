/*
 * Bundles channel and trigger counts, segment positions, a SystemInfo, a description and an
 * AcquisitionConfig in one struct, storing counts and positions in unsigned widths and exposing
 * them as signed properties. Every conversion goes through Convert, so setting a negative value,
 * or reading a stored value beyond the signed range, throws OverflowException.
 */
using System;
using System.Runtime.InteropServices;

namespace AldaRix
{
    public struct StmHeader
    {
        uint u32Size;
        uint u32NbOfChannels;
        uint u32NbOfTriggers;
        ulong u64StartSegment;
        ulong u64SegmentOffset;
        SystemInfo CSystemInfo;

        /// <summary>
        /// ByValTStr with SizeConst 256 marshals the string inline as a fixed 256-character buffer,
        /// so a longer Description is truncated to fit, terminator included, whenever the struct is
        /// marshalled.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        string strDescription;

        AcquisitionConfig CsAcqConfig;

        public int Size { get { return Convert.ToInt32(this.u32Size); } set { this.u32Size = Convert.ToUInt32(value); } }
        public int NbOfChannels { get { return Convert.ToInt32(this.u32NbOfChannels); } set { this.u32NbOfChannels = Convert.ToUInt32(value); } }
        public int NbOfTriggers { get { return Convert.ToInt32(this.u32NbOfTriggers); } set { this.u32NbOfTriggers = Convert.ToUInt32(value); } }

        public Int64 StartSegment { get { return Convert.ToInt64(this.u64StartSegment); } set { this.u64StartSegment = Convert.ToUInt64(value); } }
        public Int64 SegmentOffset { get { return Convert.ToInt64(this.u64SegmentOffset); } set { this.u64SegmentOffset = Convert.ToUInt64(value); } }
        public SystemInfo SysInfo { get { return this.CSystemInfo; } set { this.CSystemInfo = value; } }
        public string Description { get { return this.strDescription; } set { this.strDescription = value; } } // 256 character limit
        public AcquisitionConfig AcqConfig { get { return this.CsAcqConfig; } set { this.CsAcqConfig = value; } }
    }
}
