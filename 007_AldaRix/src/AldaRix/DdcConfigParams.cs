/*
 * Groups an NCO frequency, a stage count and four gain bytes that NorrevelApi passes by ref to the
 * native CsGet and CsSet, so the field order and widths define the memory layout.
 */
using System;

namespace AldaRix
{
    public struct DdcConfigParams
    {
        uint u32NCOFreq;
        UInt16 NbStages;
        byte u8GainL1;
        byte u8GainL2;
        byte u8GainL3;
        byte u8GainL4;

        /// <summary>
        /// Convert throws OverflowException when a negative value is set, or when a stored value
        /// above int.MaxValue is read; Stages does the same at 16 bits.
        /// </summary>
        public int NCOFreq { get { return Convert.ToInt32(this.u32NCOFreq); } set { this.u32NCOFreq = Convert.ToUInt32(value); } }
        public Int16 Stages { get { return Convert.ToInt16(this.NbStages); } set { this.NbStages = Convert.ToUInt16(value); } }
        public byte GainL1 { get { return this.u8GainL1; } set { u8GainL1 = value; } }
        public byte GainL2 { get { return this.u8GainL2; } set { u8GainL2 = value; } }
        public byte GainL3 { get { return this.u8GainL3; } set { u8GainL3 = value; } }
        public byte GainL4 { get { return this.u8GainL4; } set { u8GainL4 = value; } }     
    }
}
