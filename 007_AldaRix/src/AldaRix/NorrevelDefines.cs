/*
 * Collects Int32 constants for input coupling, impedance, input range and trigger settings in a
 * sealed class with no state. Voltage ranges appear as millivolt counts, for example Gain2V = 2000
 * and Gain500MV = 500.
 */
namespace AldaRix
{
    using System;

    /// <summary>
    /// Norrevel Defines
    /// </summary>
    [CLSCompliant(true)]
    public sealed class NorrevelDefines
    {
        // coupling
        public const Int32 CouplingDC = 1;
        public const Int32 CouplingAC = 2;
        /// <summary>
        /// CouplingMask is 1 | 2 = 3, so value &amp; CouplingMask isolates the coupling bits and
        /// leaves DifferentialInput (4) and DirectAdc (8) untouched, which lets these flags share
        /// one Int32.
        /// </summary>
        public const Int32 CouplingMask = CouplingDC | CouplingAC;
        public const Int32 DifferentialInput = 4;
        public const Int32 DirectAdc = 8;

        // impedance
        public const Int32 Impedance50Ohm = 50;
        public const Int32 Impedance1MOhm = 1000000;

        // gain
        public const Int32 Gain20V = 20000;
        public const Int32 Gain10V = 10000;
        public const Int32 Gain8V = 8000;
        public const Int32 Gain5V = 5000;
        public const Int32 Gain4V = 4000;
        public const Int32 Gain2V = 2000;
        public const Int32 Gain1V = 1000;
        public const Int32 Gain800MV = 800;
        public const Int32 Gain500MV = 500;
        public const Int32 Gain400MV = 400;
        public const Int32 Gain200MV = 200;
        public const Int32 Gain100MV = 100;
        public const Int32 Gain50MV = 50;
        public const Int32 GainCmos = 2500;
        public const Int32 GainTtl = 1500;
        public const Int32 GainPecl = 3000;
        public const Int32 GainLvds = 0;
        public const Int32 GainEcl = -2000;

        // trigger conditions
        public const Int32 TrigTimeoutDisable = -1;
        /// <summary>
        /// TrigSourceExternal shares -1 with TrigTimeoutDisable, and TrigSourceDisable shares 0
        /// with TrigNegativeSlope and TrigRelationOr, so a bare value identifies a setting only
        /// through the field that holds it.
        /// </summary>
        public const Int32 TrigSourceExternal = -1;
        public const Int32 TrigSourceDisable = 0;

        public const Int32 TrigNegativeSlope = 0;
        public const Int32 TrigPositiveSlope = 1;
        public const Int32 TrigPulseWidth = 2;

        public const Int32 TrigRelationOr = 0;
        public const Int32 TrigRelationAnd = 1;
    }
}
