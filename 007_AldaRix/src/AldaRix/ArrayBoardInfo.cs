using System;
using System.Runtime.InteropServices;

namespace AldaRix
{
    /// <summary>
    /// The board count followed by the records. NorrevelApi.CSGet lays out BoardCount records
    /// itself, so only the first record is part of the marshalled structure, and aBoardInfo must
    /// hold at least BoardCount elements.
    /// </summary>
    public struct ArrayBoardInfo
    {
        uint u32BoardCount;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        BoardInfo[] boardInfo;

        public int BoardCount { get { return Convert.ToInt32(this.u32BoardCount); } set { this.u32BoardCount = Convert.ToUInt32(value); } }
        public BoardInfo[] aBoardInfo { get { return this.boardInfo; } set { this.boardInfo = value; } }
    }
}
