#pragma warning disable CA1416

namespace AldaRix
{
    using global::AldaRix;
    using System;
    using System.Runtime.InteropServices;

    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// CLSCompliant(true) makes the compiler flag unsigned types in public signatures, so the
    /// wrappers expose signed integers and convert to unsigned internally; the suppression only
    /// silences an interop analyzer rule.
    /// </summary>
    [SuppressMessage("Microsoft.Interoperability", "CA1415:DeclarePInvokesCorrectly")]
    [CLSCompliant(true)]
    public sealed class NorrevelApi
    {
        /// <summary>
        /// The constructor is private and empty, so no instance can be made from outside and every
        /// member is used statically.
        /// </summary>
        private NorrevelApi()
        {
        }

        public static Int32 CSInitialize() { return NativeMethods.CsInitialize(); }
        /// <summary>
        /// csSystem receives the system handle through the out parameter; the handle-taking methods
        /// below, CSFreeSystem included, expect this value.
        /// </summary>
        public static Int32 CSGetSystem(out IntPtr csSystem, int boardType, int channels, int samples, Int16 index)
        {
            // Convert.ToUInt32 throws OverflowException for a negative boardType, channels or
            // samples, so the call fails before the driver is reached: channels = -1 throws, while
            // 0 passes as 0u. index stays Int16, as the native signature declares.
            return NativeMethods.CsGetSystem(out csSystem, Convert.ToUInt32(boardType), Convert.ToUInt32(channels), Convert.ToUInt32(samples), index);
        }

        /// <summary>
        /// The CSGet overloads differ only in the type of the last parameter. index and config pass
        /// through unchanged, and the struct goes by reference, so what the driver writes appears
        /// in the caller's variable.
        /// </summary>
        public static Int32 CSGet(IntPtr csSystem, Int32 index, Int32 config, ref AcquisitionConfig acquisitionConfig)
        {
            return NativeMethods.CsGet(csSystem, index, config, ref acquisitionConfig);
        }

        public static Int32 CSGet(IntPtr csSystem, Int32 index, Int32 config, ref ChannelConfig channelConfig)
        {
            return NativeMethods.CsGet(csSystem, index, config, ref channelConfig);
        }

        public static Int32 CSGet(IntPtr csSystem, Int32 index, Int32 config, ref TriggerConfig triggerConfig)
        {
            return NativeMethods.CsGet(csSystem, index, config, ref triggerConfig);
        }

        /// <summary>
        /// Unlike the other overloads, this one marshals by hand: it copies the ArrayBoardInfo into
        /// an unmanaged block, lets the driver fill it, then copies BoardCount entries back.
        /// aBoardInfo must be non-null, hold at least one element and have a length of at least
        /// BoardCount, because element 0 sets the entry size and the loop writes index BoardCount -
        /// 1.
        /// </summary>
        public static Int32 CSGet(IntPtr csSystem, Int32 index, Int32 config, ref ArrayBoardInfo boardInfo)
        {
            // This zero pointer is only a placeholder; the allocation below replaces it before any
            // use.
            IntPtr pBrdInfo = new IntPtr(0);
            // size is the unmanaged byte size of one BoardInfo. It serves both as the per-entry
            // share of the allocation and as the stride of the copy loop.
            int size = Marshal.SizeOf(boardInfo.aBoardInfo[0]);
            // The block holds the count followed by BoardCount entries, so its size is the
            // marshalled size of the boxed count plus BoardCount × size. With a 4-byte count, 3
            // boards and a 100-byte BoardInfo, that is 4 + 300 = 304 bytes.
            pBrdInfo = Marshal.AllocHGlobal(System.Runtime.InteropServices.Marshal.SizeOf(boardInfo.BoardCount) + (boardInfo.BoardCount * Marshal.SizeOf(boardInfo.aBoardInfo[0])));
            // The start is kept here because pBrdInfo is advanced through the entries and could no
            // longer be handed to FreeHGlobal.
            IntPtr pBrdInfoStart = pBrdInfo;
            // Writes the managed struct into the block so the count sits at its start. false skips
            // releasing earlier contents, since the memory is fresh and holds nothing to release.
            System.Runtime.InteropServices.Marshal.StructureToPtr(boardInfo, pBrdInfo, false);

            // The IntPtr overload of CsGet receives the raw block, which the driver fills in
            // place.
            int i32Status = NativeMethods.CsGet(csSystem, index, config, pBrdInfo);
            // Skips past the count so the pointer lands on the first entry; the entries are read
            // as packed directly after the count.
            pBrdInfo = new IntPtr(pBrdInfo.ToInt64() + Marshal.SizeOf(boardInfo.BoardCount));
            // The loop bound comes from the caller's struct, not from the block, so a count
            // changed on the native side is not used. Each entry is stored into the array the
            // caller's struct shares, which is how the results reach the caller.
            for (int i = 0; i < boardInfo.BoardCount; i++)
            {
                boardInfo.aBoardInfo[i] = (BoardInfo)Marshal.PtrToStructure(pBrdInfo, typeof(BoardInfo));
                // Advances one entry at a time: with a 4-byte count and size 100, the reads start
                // at offsets 4, 104 and 204 from the block's start.
                pBrdInfo = new IntPtr(pBrdInfo.ToInt64() + size);
            }

            // Frees from the saved start. All entries are already copied into managed memory, so
            // nothing refers to the block afterwards.
            Marshal.FreeHGlobal(pBrdInfoStart);
            // The entries are read back whatever status came back, and that status goes to the
            // caller unchanged.
            return i32Status;
        }

        /// <summary>
        /// The 64-bit value goes by ref, so the caller's variable receives whatever the driver
        /// writes.
        /// </summary>
        public static Int32 CSGet(IntPtr csSystem, Int32 index, Int32 config, ref Int64 value)
        {
            return NativeMethods.CsGet(csSystem, index, config, ref value);
        }

        /// <summary>
        /// DdcConfigParams goes by ref, so its declared field order is the layout the driver reads
        /// and writes; reordering its fields changes what the native side sees.
        /// </summary>
        public static Int32 CSGet(IntPtr csSystem, Int32 index, Int32 config, ref DdcConfigParams ddcConfigParams)
        {
            return NativeMethods.CsGet(csSystem, index, config, ref ddcConfigParams);
        }

        public static Int32 CSGet(IntPtr csSystem, Int32 index, Int32 config, ref DdcScaleOverflowStatus scaleState)
        {
            return NativeMethods.CsGet(csSystem, index, config, ref scaleState);
        }

        /// <summary>
        /// The CSSet overloads have no config argument: only index and the struct, by ref, reach
        /// the native CsSet, and any changes the driver makes are copied back.
        /// </summary>
        public static Int32 CSSet(IntPtr csSystem, Int32 index, ref AcquisitionConfig acquisitionConfig)
        {
            return NativeMethods.CsSet(csSystem, index, ref acquisitionConfig);
        }

        public static Int32 CSSet(IntPtr csSystem, Int32 index, ref ChannelConfig channelConfig)
        {
            return NativeMethods.CsSet(csSystem, index, ref channelConfig);
        }

        public static Int32 CSSet(IntPtr csSystem, Int32 index, ref TriggerConfig triggerConfig)
        {
            return NativeMethods.CsSet(csSystem, index, ref triggerConfig);
        }

        public static Int32 CSSet(IntPtr csSystem, Int32 index, ref FIRConfigParams FIRConfig)
        {
            return NativeMethods.CsSet(csSystem, index, ref FIRConfig);
        }

        public static Int32 CSSet(IntPtr csSystem, Int32 index, ref DdcConfigParams ddcConfigParams)
        {
            return NativeMethods.CsSet(csSystem, index, ref ddcConfigParams);
        }

        /// <summary>
        /// This is the only CSSet that takes a plain integer. It is converted to UInt32 for the
        /// native call and back afterwards, so whatever the driver leaves in the value reaches
        /// MulRecAvgCount.
        /// </summary>
        public static Int32 CSSet(IntPtr csSystem, Int32 index, ref Int32 MulRecAvgCount)
        {
            // Convert.ToUInt32 throws OverflowException for a negative count, so such a value
            // never reaches the driver; 16 goes in as 16u.
            UInt32 uint32Value = System.Convert.ToUInt32(MulRecAvgCount);
            int i32Result = NativeMethods.CsSet(csSystem, index, ref uint32Value);
            // If the driver leaves a value above int.MaxValue, Convert.ToInt32 throws here, after
            // the native call has already run.
            MulRecAvgCount = System.Convert.ToInt32(uint32Value);
            return i32Result;
        }

        public static Int32 CSGetStatus(IntPtr csSystem) {  return NativeMethods.CsGetStatus(csSystem); }

        /// <summary>
        /// operation passes through as Int16, with no check or conversion.
        /// </summary>
        public static Int32 CSDo(IntPtr csSystem, Int16 operation) {  return NativeMethods.CsDo(csSystem, operation); }

        /// <summary>
        /// inData goes by ref and outData as out, so outData's contents come only from the native
        /// side.
        /// </summary>
        public static Int32 CSTransfer(IntPtr csSystem, ref InParamsTransferData inData, out OutParamsTransferData outData)
        {
            return NativeMethods.CsTransfer(csSystem, ref inData, out outData);
        }

        public static Int32 CSTransferEx(IntPtr csSystem, ref InParamsTransferDataEx inData, out OutParamsTransferDataEx outData)
        {
            return NativeMethods.CsTransferEx(csSystem, ref inData, out outData);
        }

        /// <summary>
        /// This returns an Int32 token alongside outData; CSGetTransferASResult takes an Int32
        /// token and reports the transferred byte count through its out Int64.
        /// </summary>
        public static Int32 CSTransferAS(IntPtr csSystem, ref InParamsTransferData inData, out OutParamsTransferData outData, out Int32 token)
        {
            return NativeMethods.CsTransferAS(csSystem, ref inData, out outData, out token);
        }

        public static Int32 CSGetTransferASResult(IntPtr hSystem, Int32 token, out Int64 bytesTxfer)
        {
            return NativeMethods.CsGetTransferASResult(hSystem, token, out bytesTxfer);
        }

        /// <summary>
        /// This only forwards the handle. Nothing is released or reset on the managed side, so the
        /// IntPtr the caller holds keeps its value afterwards.
        /// </summary>
        public static Int32 CSFreeSystem(IntPtr csSystem) { return NativeMethods.CsFreeSystem(csSystem); }

        public static Int32 CSGetSystemInfo(IntPtr csSystem, ref SystemInfo systemInfo)
        {
            return NativeMethods.CsGetSystemInfo(csSystem, ref systemInfo);
        }

        /// <summary>
        /// ref on buffer matters only inside this wrapper: the native call receives the array
        /// itself, so the caller's variable is never reassigned. bufferSize goes in as the capacity
        /// and comes back with whatever the driver wrote to it.
        /// </summary>
        public static Int32 CSGetSystemCaps(IntPtr csSystem, Int32 capsId, ref Byte[] buffer, ref Int32 bufferSize)
        {
            // A negative bufferSize throws OverflowException here, before the driver is called.
            UInt32 uint32Value = System.Convert.ToUInt32(bufferSize);
            int i32Result = NativeMethods.CsGetSystemCaps(csSystem, Convert.ToUInt32(capsId), buffer, ref uint32Value);
            // Copies the updated size back; Convert.ToInt32 throws if the reported size exceeds
            // int.MaxValue.
            bufferSize = Convert.ToInt32(uint32Value);
            return i32Result;
        }

        /// <summary>
        /// In this raw-pointer form the caller owns the memory behind buffer; this wrapper neither
        /// allocates nor frees it. Size handling matches the array overload.
        /// </summary>
        public static Int32 CSGetSystemCaps(IntPtr csSystem, Int32 capsId, IntPtr buffer, ref Int32 bufferSize)
        {
            UInt32 uint32Value = System.Convert.ToUInt32(bufferSize);
            int i32Result = NativeMethods.CsGetSystemCaps(csSystem, Convert.ToUInt32(capsId), buffer, ref uint32Value);
            bufferSize = Convert.ToInt32(uint32Value);
            return i32Result;
        }

        /// <summary>
        /// This form is for a capability that comes back as a single UInt32 rather than a buffer;
        /// bufferSize still makes the round trip through UInt32.
        /// </summary>
        public static Int32 CSGetSystemCaps(IntPtr csSystem, Int32 capsId, out Int32 modesSupported, ref Int32 bufferSize)
        {
            UInt32 uint32ModesSupported;
            UInt32 uint32Value = System.Convert.ToUInt32(bufferSize);
            int i32Result = NativeMethods.CsGetSystemCaps(csSystem, Convert.ToUInt32(capsId), out uint32ModesSupported, ref uint32Value);
            // The plain cast runs unchecked in the default context, so a value with the top bit
            // set wraps instead of throwing: 0x80000000 becomes -2147483648. bufferSize, below,
            // goes through Convert and would throw instead.
            modesSupported = (int)uint32ModesSupported;
            bufferSize = Convert.ToInt32(uint32Value);
            return i32Result;
        }

        /// <summary>
        /// The driver's handle is wrapped in a new SafeWaitHandle and installed on the caller's
        /// ManualResetEvent, so waiting on that event waits on the driver's handle. ownsHandle is
        /// false, so disposing the event does not close the native handle.
        /// </summary>
        public static Int32 CSGetEventHandle(IntPtr hSystem, Int32 eventType, System.Threading.ManualResetEvent eventNorrevel)
        {
            // The handle starts at zero. The wrap below runs whatever status came back, so if
            // nothing is written, the event is given a zero handle.
            IntPtr eventHandle = new IntPtr(0);
            Int32 status = NativeMethods.CsGetEventHandle(hSystem, Convert.ToUInt32(eventType), out eventHandle);
            eventNorrevel.SafeWaitHandle = new Microsoft.Win32.SafeHandles.SafeWaitHandle(eventHandle, false);
            return status;
        }

        /// <summary>
        /// The StringBuilder's capacity and bufferMax travel separately, so bufferMax must not
        /// exceed buffer.Capacity; the text the driver writes is copied back into the builder.
        /// </summary>
        public static Int32 CSGetErrorString(Int32 errorCode, System.Text.StringBuilder buffer, Int32 bufferMax) { return NativeMethods.CsGetErrorString(errorCode, buffer, bufferMax); }

        /// <summary>
        /// DiskStreamConfigParams goes by ref to CsExpertCall, so any fields the driver writes are
        /// visible to the caller.
        /// </summary>
        public static Int32 CSExpertCall(IntPtr csSystem, ref DiskStreamConfigParams diskstreamConfig)
        {
            return NativeMethods.CsExpertCall(csSystem, ref diskstreamConfig);
        }

        /// <summary>
        /// Both header conversions pass the two structs by ref and the two strings in only. With no
        /// CharSet given, the strings are marshalled as ANSI, and nothing the native side does to
        /// them comes back.
        /// </summary>
        public static Int32 CSConvertToSigHeader(ref DiskFileHeader sigHeader, ref SigStruct sigStruct, string szComment, string szName)
        {
            return NativeMethods.CsConvertToSigHeader(ref sigHeader, ref sigStruct, szComment, szName);
        }

        public static Int32 CSConvertFromSigHeader(ref DiskFileHeader sigHeader, ref SigStruct sigStruct, string szComment, string szName)
        {
            return NativeMethods.CsConvertFromSigHeader(ref sigHeader, ref sigStruct, szComment, szName);
        }

        /// <summary>
        /// Convert throws for a negative card index or BufferSize before the native call. pVa
        /// receives the address from the driver, and CSStmFreeBuffer takes that same pointer back.
        /// </summary>
        public static Int32 CSStmAllocateBuffer(IntPtr CsHandle, Int16 nCardIndex, Int32 BufferSize, ref IntPtr pVa)
        {
            return NativeMethods.CsStmAllocateBuffer(CsHandle, Convert.ToUInt16(nCardIndex), Convert.ToUInt32(BufferSize), ref pVa);
        }

        /// <summary>
        /// Uses the same card-index conversion as the allocation. pVa is passed by value, so the
        /// caller's pointer keeps its value after the free.
        /// </summary>
        public static Int32 CSStmFreeBuffer(IntPtr CsHandle, Int16 nCardIndex, IntPtr pVa)
        {
            return NativeMethods.CsStmFreeBuffer(CsHandle, Convert.ToUInt16(nCardIndex), pVa);
        }
        /// <summary>
        /// Convert.ToUInt32 throws for a negative TransferSize before the driver is called; pBuffer
        /// passes as a raw pointer, with no length check here.
        /// </summary>
        public static Int32 CSStmTransferToBuffer(IntPtr CsHandle, Int16 nCardIndex, IntPtr pBuffer, Int32 TransferSize)
        {
            return NativeMethods.CsStmTransferToBuffer(CsHandle, Convert.ToUInt16(nCardIndex), pBuffer, Convert.ToUInt32(TransferSize));
        }

        // Get the STM file transfer status.
        public static Int32 CSStmGetTransferStatus(IntPtr CsHandle, Int16 nCardIndex, Int32 WaitTimeoutMs, ref Int32 ErrorFlag, ref Int32 ActualSize, out IntPtr Reserved)
        {
            // ActualSize and ErrorFlag make a round trip through UInt32 so the driver can write
            // both. A negative value for either of them, or for WaitTimeoutMs, throws
            // OverflowException before the native call; for example, WaitTimeoutMs = -1 throws, so
            // no negative timeout reaches the driver.
            UInt32 u32ActualSize = Convert.ToUInt32(ActualSize);
            UInt32 u32ErrorFlag = Convert.ToUInt32(ErrorFlag); 
            Int32 i32Status = NativeMethods.CsStmGetTransferStatus(CsHandle, Convert.ToUInt16(nCardIndex), Convert.ToUInt32(WaitTimeoutMs), ref u32ErrorFlag, ref u32ActualSize, out Reserved);
            // The values are written back after the native call returns, whatever its status; a
            // value above int.MaxValue makes Convert.ToInt32 throw here, after the call has run.
            ActualSize = Convert.ToInt32(u32ActualSize);
            ErrorFlag = Convert.ToInt32(u32ErrorFlag);
            return i32Status;
        }
    }

    /// <summary>
    /// NativeMethods is internal, so the public CsAs_ declarations below stay inside the assembly;
    /// the attribute silences the analyzer rule about visible P/Invoke methods.
    /// </summary>
    [SuppressMessage("Microsoft.Interoperability", "CA1401:PInvokesShouldNotBeVisible")]
    internal class NativeMethods
    {
        /// <summary>
        /// The constructor is private, so the class cannot be instantiated; it only holds extern
        /// declarations.
        /// </summary>
        private NativeMethods()
        {
        }

        // This module contains method definitions of CsSSM.dll, CsAppSupport.dll
        /***********************************************************************/
        /***                             CsSSM.dll                            ***/
        /***********************************************************************/

        [DllImport("CsSSM.dll")]
        internal static extern Int32 CsInitialize();

        /// <summary>
        /// These imports set no CharSet, SetLastError or calling convention, so the defaults apply:
        /// ANSI strings, no last-error capture and the platform's default convention.
        /// </summary>
        [DllImport("CsSSM.dll")]
        internal static extern Int32 CsGetSystem(out System.IntPtr phSystem, UInt32 u32BoardType, UInt32 u32Channels, UInt32 u32Samples, Int16 i16Index);

        /// <summary>
        /// Every CsGet overload binds to the same CsGet export and passes the address of its
        /// argument, so each managed struct's layout has to match what the driver writes at that
        /// address.
        /// </summary>
        [DllImport("CsSSM.dll")]
        internal static extern Int32 CsGet(IntPtr hSystem, Int32 i32Index, Int32 nConfig, ref AcquisitionConfig pConfig);

        [DllImport("CsSSM.dll")]
        internal static extern Int32 CsGet(IntPtr hSystem, Int32 i32Index, Int32 nConfig, ref ChannelConfig pConfig);

        [DllImport("CsSSM.dll")]
        internal static extern Int32 CsGet(IntPtr hSystem, Int32 i32Index, Int32 nConfig, ref TriggerConfig pConfig);

        /// <summary>
        /// This bare-pointer form is what the ArrayBoardInfo wrapper calls after building the block
        /// itself.
        /// </summary>
        [DllImport("CsSSM.dll")]
        internal static extern Int32 CsGet(IntPtr hSystem, Int32 i32Index, Int32 nConfig, IntPtr pInfo);

        /// <summary>
        /// ref Int64 hands the driver the address of an 8-byte value to write into.
        /// </summary>
        [DllImport("CsSSM.dll")]
        internal static extern Int32 CsGet(IntPtr hSystem, Int32 i32Index, Int32 nConfig, ref Int64 ModeSupported);

        [DllImport("CsSSM.dll")]
        internal static extern Int32 CsGet(IntPtr hSystem, Int32 i32Index, Int32 nConfig, ref DdcConfigParams pConfig);

        [DllImport("CsSSM.dll")]
        internal static extern Int32 CsGet(IntPtr hSystem, Int32 i32Index, Int32 nConfig, ref DdcScaleOverflowStatus pConfig);

        [DllImport("CsSSM.dll")]
        internal static extern Int32 CsSet(IntPtr hSystem, Int32 nIndex, ref AcquisitionConfig pConfig);

        [DllImport("CsSSM.dll")]
        internal static extern Int32 CsSet(IntPtr hSystem, Int32 nIndex, ref ChannelConfig pConfig);

        [DllImport("CsSSM.dll")]
        internal static extern Int32 CsSet(IntPtr hSystem, Int32 nIndex, ref TriggerConfig pConfig);

        [DllImport("CsSSM.dll")]
        internal static extern Int32 CsSet(IntPtr hSystem, Int32 nIndex, ref FIRConfigParams pConfig);

        /// <summary>
        /// This form backs the Int32 CSSet wrapper, which converts to and from UInt32 around the
        /// call.
        /// </summary>
        [DllImport("CsSSM.dll")]
        internal static extern Int32 CsSet(IntPtr hSystem, Int32 nIndex, ref UInt32 pConfig);

        [DllImport("CsSSM.dll")]
        internal static extern Int32 CsSet(IntPtr hSystem, Int32 nIndex, ref DdcConfigParams pConfig);

        [DllImport("CsSSM.dll")]
        internal static extern Int32 CsGetStatus(IntPtr hSystem);

        [DllImport("CsSSM.dll")]
        internal static extern Int32 CsDo(IntPtr hSystem, Int16 i16Operation);

        /// <summary>
        /// As an out struct, OutParamsTransferData is filled on the native side and copied into
        /// outData after the call.
        /// </summary>
        [DllImport("CsSSM.dll")]
        internal static extern Int32 CsTransfer(IntPtr hSystem, ref InParamsTransferData pInData, out OutParamsTransferData outData);

        [DllImport("CsSSM.dll")]
        internal static extern Int32 CsTransferEx(IntPtr hSystem, ref InParamsTransferDataEx pInData, out OutParamsTransferDataEx outData);

        [DllImport("CsSSM.dll")]
        internal static extern Int32 CsFreeSystem(IntPtr hSystem);

        [DllImport("CsSSM.dll")]
        internal static extern Int32 CsGetSystemInfo(IntPtr hSystem, ref SystemInfo pSystemInfo);

        /// <summary>
        /// LPArray on the caller's array: it is pinned, and the driver writes up to pBufferSize
        /// bytes straight into it.
        /// </summary>
        [DllImport("CsSSM.dll")]
        internal static extern Int32 CsGetSystemCaps(IntPtr hSystem, UInt32 capsId,
           [MarshalAs(UnmanagedType.LPArray), Out] Byte[] lpBuffer, ref UInt32 pBufferSize);

        /// <summary>
        /// The IntPtr form passes the address as is, with no pinning or copying, so the memory it
        /// points to must stay valid for the whole call.
        /// </summary>
        [DllImport("CsSSM.dll")]
        internal static extern Int32 CsGetSystemCaps(IntPtr hSystem, UInt32 capsId, IntPtr pBuffer, ref UInt32 pBufferSize);

        /// <summary>
        /// out UInt32 gives the driver the address of a single 4-byte value instead of a buffer.
        /// </summary>
        [DllImport("CsSSM.dll")]
        internal static extern Int32 CsGetSystemCaps(IntPtr hSystem, UInt32 capsId, out UInt32 pModesSupported, ref UInt32 pBufferSize);

        /// <summary>
        /// The StringBuilder is marshalled as a writable ANSI buffer sized from its capacity, and
        /// the written text is copied back into it.
        /// </summary>
        [DllImport("CsSSM.dll")]
        internal static extern Int32 CsGetErrorString(Int32 i32ErrorCode, System.Text.StringBuilder lpBuffer, Int32 nBufferMax);

        /// <summary>
        /// out IntPtr returns the raw native event handle; the managed wrapper sets ownership when
        /// it wraps the handle.
        /// </summary>
        [DllImport("CsSSM.dll")]
        internal static extern Int32 CsGetEventHandle(IntPtr hSystem, UInt32 eventType, out IntPtr eventHandle);

        // TransferAS
        [DllImport("CsSSM.dll")]
        internal static extern Int32 CsTransferAS(IntPtr hSystem, ref InParamsTransferData pInData, out OutParamsTransferData outData, out Int32 token);

        [DllImport("CsSSM.dll")]
        internal static extern Int32 CsGetTransferASResult(IntPtr hSystem, Int32 token, out Int64 bytesTxfer);

        // DiskStreaming
        [DllImport("CsSSM.dll")]
        internal static extern Int32 CsExpertCall(IntPtr hSystem, ref DiskStreamConfigParams pConfig);

        // .SIG header conversion
        [DllImport("CsSSM.dll")]
        internal static extern Int32 CsConvertToSigHeader(ref DiskFileHeader sigHeader, ref SigStruct sigStruct, string szComment, string szName);

        [DllImport("CsSSM.dll")]
        internal static extern Int32 CsConvertFromSigHeader(ref DiskFileHeader sigHeader, ref SigStruct sigStruct, string szComment, string szName);

        // STM file transfer
        [DllImport("CsSSM.dll")]
        internal static extern Int32 CsStmAllocateBuffer(IntPtr CsHandle, UInt16 nCardIndex, UInt32 u32BufferSize, ref IntPtr pVa);

        /// <summary>
        /// pVa goes by value here, unlike the ref IntPtr in CsStmAllocateBuffer, so the native side
        /// only reads the address.
        /// </summary>
        [DllImport("CsSSM.dll")]
        internal static extern Int32 CsStmFreeBuffer(IntPtr CsHandle, UInt16 nCardIndex, IntPtr pVa);

        [DllImport("CsSSM.dll")]
        internal static extern Int32 CsStmTransferToBuffer(IntPtr CsHandle, UInt16 nCardIndex, IntPtr pBuffer, UInt32 u32TransferSize);

        /// <summary>
        /// Both counters are ref UInt32 and Reserved is an out pointer; the wrapper converts the
        /// counters to and from Int32.
        /// </summary>
        [DllImport("CsSSM.dll")]
        internal static extern Int32 CsStmGetTransferStatus(IntPtr CsHandle, UInt16 nCardIndex, UInt32 u32WaitTimeoutMs, ref UInt32 u32ErrorFlag, ref UInt32 u32ActualSize, out IntPtr Reserved);


        /***********************************************************************/
        /***								CsAppSupport.dll                        ***/
        /***********************************************************************/
        /// <summary>
        /// Loads the config.
        /// </summary>
        /// <param name="hSystem">The h system.</param>
        /// <param name="szIniFile">The sz ini file.</param>
        /// <param name="i32Type">The i32 type.</param>
        /// <param name="pConfig">The p config.</param>
        /// <returns></returns>
        [DllImport("CsAppSupport.dll")]
        public static extern Int32 CsAs_LoadConfiguration(IntPtr hSystem, String szIniFile, Int32 i32Type, ref ApplicationData pConfig);

        /// <summary>
        /// Loads the config.
        /// </summary>
        /// <param name="hSystem">The h system.</param>
        /// <param name="szIniFile">The sz ini file.</param>
        /// <param name="i32Type">The i32 type.</param>
        /// <param name="pConfig">The p config.</param>
        /// <returns></returns>
        [DllImport("CsAppSupport.dll")]
        public static extern Int32 CsAs_LoadConfiguration(IntPtr hSystem, String szIniFile, Int32 i32Type, ref AcquisitionConfig pConfig);

        /// <summary>
        /// Loads the config.
        /// </summary>
        /// <param name="hSystem">The h system.</param>
        /// <param name="szIniFile">The sz ini file.</param>
        /// <param name="i32Type">The i32 type.</param>
        /// <param name="pConfig">The p config.</param>
        /// <returns></returns>
        [DllImport("CsAppSupport.dll")]
        public static extern Int32 CsAs_LoadConfiguration(IntPtr hSystem, String szIniFile, Int32 i32Type, ref ChannelConfig pConfig);

        /// <summary>
        /// Loads the config.
        /// </summary>
        /// <param name="hSystem">The h system.</param>
        /// <param name="szIniFile">The sz ini file.</param>
        /// <param name="i32Type">The i32 type.</param>
        /// <param name="pConfig">The p config.</param>
        /// <returns></returns>
        [DllImport("CsAppSupport.dll")]
        public static extern Int32 CsAs_LoadConfiguration(IntPtr hSystem, String szIniFile, Int32 i32Type, ref TriggerConfig pConfig);

        /// <summary>
        /// Calculates the channel index increment.
        /// </summary>
        /// <param name="pAcqConfig">The p acq config.</param>
        /// <param name="pSysInfo">The p sys info.</param>
        /// <returns></returns>
        [DllImport("CsAppSupport.dll")]
        public static extern UInt32 CsAs_CalculateChannelIndexIncrement(ref AcquisitionConfig pAcqConfig, ref SystemInfo pSysInfo);

        /// <summary>
        /// Configures the system.
        /// </summary>
        /// <param name="hSystem">The h system.</param>
        /// <param name="nChannelCount">The n channel count.</param>
        /// <param name="nTriggerCount">The n trigger count.</param>
        /// <param name="szIniFile">The sz ini file.</param>
        /// <param name="pu32Mode">The pu32 mode.</param>
        /// <returns></returns>
        [DllImport("CsAppSupport.dll")]
        public static extern Int32 CsAs_ConfigureSystem(IntPtr hSystem, Int32 nChannelCount, Int32 nTriggerCount, String szIniFile, ref UInt32 pu32Mode);

        /// <summary>
        /// Sets the application defaults.
        /// </summary>
        /// <param name="pAppData">The p app data.</param>
        [DllImport("CsAppSupport.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern void CsAs_SetApplicationDefaults(out ApplicationData pAppData);

        /// <summary>
        /// Converts to volts.
        /// </summary>
        /// <param name="i64Depth">The i64 depth.</param>
        /// <param name="u32InputRange">The u32 input range.</param>
        /// <param name="u32SampleSize">Size of the u32 sample.</param>
        /// <param name="i32SampleOffset">The i32 sample offset.</param>
        /// <param name="i32SampleResolution">The i32 sample resolution.</param>
        /// <param name="i32DcOffset">The i32 dc offset.</param>
        /// <param name="pBuffer">The p buffer.</param>
        /// <param name="pVBuffer">The p v buffer.</param>
        /// <returns></returns>
        [DllImport("CsAppSupport.dll")]
        public static extern Int32 CsAs_ConvertToVolts(Int64 i64Depth, UInt32 u32InputRange, UInt32 u32SampleSize, Int32 i32SampleOffset, Int32 i32SampleResolution, Int32 i32DcOffset, byte[] pBuffer,
           float[] pVBuffer);

        /// <summary>
        /// Converts to volts.
        /// </summary>
        /// <param name="i64Depth">The i64 depth.</param>
        /// <param name="u32InputRange">The u32 input range.</param>
        /// <param name="u32SampleSize">Size of the u32 sample.</param>
        /// <param name="i32SampleOffset">The i32 sample offset.</param>
        /// <param name="i32SampleResolution">The i32 sample resolution.</param>
        /// <param name="i32DcOffset">The i32 dc offset.</param>
        /// <param name="pBuffer">The p buffer.</param>
        /// <param name="pVBuffer">The p v buffer.</param>
        /// <returns></returns>
        [DllImport("CsAppSupport.dll")]
        public static extern Int32 CsAs_ConvertToVolts(Int64 i64Depth, UInt32 u32InputRange, UInt32 u32SampleSize, Int32 i32SampleOffset, Int32 i32SampleResolution, Int32 i32DcOffset, short[] pBuffer, float[] pVBuffer);

        /// <summary>
        /// Converts to volts.
        /// </summary>
        /// <param name="i64Depth">The i64 depth.</param>
        /// <param name="u32InputRange">The u32 input range.</param>
        /// <param name="u32SampleSize">Size of the u32 sample.</param>
        /// <param name="i32SampleOffset">The i32 sample offset.</param>
        /// <param name="i32SampleResolution">The i32 sample resolution.</param>
        /// <param name="i32DcOffset">The i32 dc offset.</param>
        /// <param name="pBuffer">The p buffer.</param>
        /// <param name="pVBuffer">The p v buffer.</param>
        /// <returns></returns>
        [DllImport("CsAppSupport.dll")]
        public static extern Int32 CsAs_ConvertToVolts(Int64 i64Depth, UInt32 u32InputRange, UInt32 u32SampleSize, Int32 i32SampleOffset, Int32 i32SampleResolution, Int32 i32DcOffset, int[] pBuffer, float[] pVBuffer);

        /// <summary>
        /// Saves file.
        /// </summary>
        /// <param name="szFileName">Name of the sz file.</param>
        /// <param name="pBuffer">The p buffer.</param>
        /// <param name="i32Type">The i32 type.</param>
        /// <param name="pHeader">The p header.</param>
        /// <returns></returns>
        [DllImport("CsAppSupport.dll")]
        public static extern Int32 CsAs_SaveFile(String szFileName, byte[] pBuffer, Int32 i32Type, ref FileHeaderStruct pHeader);

        /// <summary>
        /// Saves file.
        /// </summary>
        /// <param name="szFileName">Name of the sz file.</param>
        /// <param name="pBuffer">The p buffer.</param>
        /// <param name="i32Type">The i32 type.</param>
        /// <param name="pHeader">The p header.</param>
        /// <returns></returns>
        [DllImport("CsAppSupport.dll")]
        public static extern Int32 CsAs_SaveFile(String szFileName, short[] pBuffer, Int32 i32Type, ref FileHeaderStruct pHeader);

        /// <summary>
        /// Saves file.
        /// </summary>
        /// <param name="szFileName">Name of the sz file.</param>
        /// <param name="pBuffer">The p buffer.</param>
        /// <param name="i32Type">The i32 type.</param>
        /// <param name="pHeader">The p header.</param>
        /// <returns></returns>
        [DllImport("CsAppSupport.dll")]
        public static extern Int32 CsAs_SaveFile(String szFileName, int[] pBuffer, Int32 i32Type, ref FileHeaderStruct pHeader);

        /// <summary>
        /// Saves file.
        /// </summary>
        /// <param name="szFileName">Name of the sz file.</param>
        /// <param name="pBuffer">The p buffer.</param>
        /// <param name="i32Type">The i32 type.</param>
        /// <param name="pHeader">The p header.</param>
        /// <returns></returns>
        [DllImport("CsAppSupport.dll")]
        public static extern Int32 CsAs_SaveFile(String szFileName, float[] pBuffer, Int32 i32Type, ref FileHeaderStruct pHeader);

        /// <summary>
        /// Gets the last file error.
        /// </summary>
        /// <returns></returns>
        [DllImport("CsAppSupport.dll")]
        public static extern String CsAs_GetLastFileError();
    }
}
#pragma warning restore CA1416
