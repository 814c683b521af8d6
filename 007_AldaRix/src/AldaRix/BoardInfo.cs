using System.Runtime.InteropServices;

namespace AldaRix
{
    /// <summary>
    /// One board's record as the driver fills it. Only 32-bit fields, so the records follow the
    /// count of ArrayBoardInfo with no padding between them.
    /// </summary>
    public struct BoardInfo
    {
        uint u32Size;
        uint u32BoardIndex;
        uint u32BoardType;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        string strSerialNumber;
    }
}
