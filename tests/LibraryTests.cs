/*
 * Checks that the wrappers of native calls reject -1 in an unsigned argument with
 * OverflowException, before any driver call.
 */
using System;
using AldaRix;
using Xunit;

namespace NorrevelTests
{
    public class LibraryTests
    {
        // No driver is loaded here: a call that reached it would throw DllNotFoundException.
        [Fact]
        public void NegativeUnsignedArgumentsThrowBeforeTheDriverIsCalled()
        {
            IntPtr system;
            IntPtr buffer = IntPtr.Zero;
            // In each call only one argument is -1, so the exception can come from that argument
            // alone; the two CSGetSystem calls put it first in the first and then in the third
            // integer argument.
            Assert.Throws<OverflowException>(() => NorrevelApi.CSGetSystem(out system, -1, 0, 0, 0));
            Assert.Throws<OverflowException>(() => NorrevelApi.CSGetSystem(out system, 0, 0, -1, 0));
            Assert.Throws<OverflowException>(() => NorrevelApi.CSStmAllocateBuffer(IntPtr.Zero, 0, -1, ref buffer));
            Assert.Throws<OverflowException>(() => NorrevelApi.CSStmFreeBuffer(IntPtr.Zero, -1, IntPtr.Zero));
            Assert.Throws<OverflowException>(() => NorrevelMisc.CsAs_ConvertToVolts(1, -1, 2, 0, 8192, 0, new short[1], new float[1]));
        }
    }
}
