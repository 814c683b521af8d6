using System;
using System.Runtime.InteropServices;

namespace AldaRix
{
    /// <summary>
    /// The application section of a settings file, as CsAs_LoadConfiguration fills it. Field
    /// order and widths define the native layout, so keep them as declared.
    /// </summary>
    public struct ApplicationData
    {
        long i64TransferStartPosition;
        long i64TransferLength;
        uint u32TransferSegmentStart;
        uint u32TransferSegmentCount;
        uint u32PageSize;
        int i32SaveFormat;

        /// <summary>
        /// Marshalled as an inline buffer of 260 characters, the longest Windows path.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        string strSaveFileName;

        /// <summary>
        /// Holds the support library's application defaults, so the entries a settings file lacks
        /// keep them.
        /// </summary>
        public ApplicationData()
        {
            NorrevelMisc.CsAs_SetApplicationDefaults(out this);
        }

        /// <summary>
        /// Addresses are relative to the trigger, so a negative start reaches pre-trigger data.
        /// </summary>
        public Int64 TransferStartPosition { get { return this.i64TransferStartPosition; } set { this.i64TransferStartPosition = value; } }
        public Int64 TransferLength { get { return this.i64TransferLength; } set { this.i64TransferLength = value; } }
        public int TransferSegmentStart { get { return Convert.ToInt32(this.u32TransferSegmentStart); } set { this.u32TransferSegmentStart = Convert.ToUInt32(value); } }
        public int TransferSegmentCount { get { return Convert.ToInt32(this.u32TransferSegmentCount); } set { this.u32TransferSegmentCount = Convert.ToUInt32(value); } }
        public int PageSize { get { return Convert.ToInt32(this.u32PageSize); } set { this.u32PageSize = Convert.ToUInt32(value); } }
        public int SaveFormat { get { return this.i32SaveFormat; } set { this.i32SaveFormat = value; } }
        public string SaveFileName { get { return this.strSaveFileName; } set { this.strSaveFileName = value; } }
    }
}
