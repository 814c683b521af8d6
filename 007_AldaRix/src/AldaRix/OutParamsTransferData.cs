using System;

namespace AldaRix
{
    /// <summary>
    /// What CsTransfer wrote: the address of the first sample in the buffer, which may lie before
    /// the asked start, and the number of samples written.
    /// </summary>
    public struct OutParamsTransferData
    {
        long i64ActualStart;
        long i64ActualLength;

        public Int64 ActualStart { get { return this.i64ActualStart; } set { this.i64ActualStart = value; } }
        public Int64 ActualLength { get { return this.i64ActualLength; } set { this.i64ActualLength = value; } }
    }
}
