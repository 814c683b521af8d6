/*
 * Holds four int overflow values, one per gain level. NorrevelApi.CSGet fills them by passing the
 * struct by ref to the native CsGet, so the private field order fixes the layout that is written
 * into.
 */
namespace AldaRix
{
    using System.Diagnostics.CodeAnalysis;

    public struct DdcScaleOverflowStatus
    {
        int bGainL1_Overflow;
        int bGainL2_Overflow;
        int bGainL3_Overflow;
        int bGainL4_Overflow;

        public int GainL1_Overflow { get { return this.bGainL1_Overflow; } set { this.bGainL1_Overflow = value; } }
        public int GainL2_Overflow { get { return this.bGainL2_Overflow; } set { this.bGainL2_Overflow = value; } }
        public int GainL3_Overflow { get { return this.bGainL3_Overflow; } set { this.bGainL3_Overflow = value; } }
        public int GainL4_Overflow { get { return this.bGainL4_Overflow; } set { this.bGainL4_Overflow = value; } }
    }
}
