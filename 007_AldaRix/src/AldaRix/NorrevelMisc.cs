/*
 * Holds driver status constants and static wrappers that forward each call to NativeMethods and
 * return its status. A status below zero means failure, and CsSuccess is 1; GetErrorMessage turns
 * a status into text. Some wrappers convert between int and uint with System.Convert, which throws
 * OverflowException instead of wrapping. ConvertToVolts and SaveFile each have one overload per
 * buffer element type.
 */
using System;
using System.Text;

namespace AldaRix
{
    public sealed class NorrevelMisc
    {
        #region Public Constants

        /// <summary>
        /// -1f is a float literal, and it widens exactly to -1.0 here.
        /// </summary>
        public const double NoTimeStampValue = -1f;

        // Number of constants for Get/Set
        public const int CsAcquisitionData = 1;
        /// <summary>
        /// CsAcquisitionData through CsApplicationData hold 1 to 4, the same values as the IniData
        /// members Acquisition, Channel, Trigger and Application.
        /// </summary>
        public const int CsChannelData = 2;
        public const int CsTriggerData = 3;
        public const int CsApplicationData = 4;

        /// <summary>
        /// Each flag below is a distinct single bit from 0x2 to 0x20, so they can be OR-ed and
        /// tested independently; for example, 0x2 | 0x8 gives 0xA.
        /// </summary>
        public const int CsUsingDefaultAcqData = 0x00000002;
        public const int CsUsingDefaultChannelData = 0x00000004;
        public const int CsUsingDefaultTriggerData = 0x00000008;
        public const int CsUsingDefaultAppData = 0x00000010;
        public const int CsUsingDefaults = 0x00000020;

        // Misc Error (used if error code is not in error message parse list)
        public const int CsInvalidTransferMode = -58;
        /// <summary>
        /// All four error codes are negative, so NorrevelFailed reports each of them as a failure.
        /// </summary>
        public const int CsInvalidChannel = -23;
        public const int CsInvalidFilename = -15;
        public const int CsMiscError = -32767;

        // The driver's status for a call that succeeded
        public const int CsSuccess = 1;
        #endregion

        /// <summary>
        /// The private constructor and the sealed modifier together leave only the static members
        /// usable.
        /// </summary>
        private NorrevelMisc()
        {
        }

        /// <summary>
        /// Every failed call returns a negative status.
        /// </summary>
        public static bool NorrevelFailed(int status)
        {
            // Zero also counts as success: NorrevelFailed(1) and NorrevelFailed(0) are false, and
            // NorrevelFailed(-23) is true.
            return status < 0;
        }

        public static string GetErrorMessage(int errorCode)
        {
            // The same 260 is the builder's capacity and the length passed to the native call;
            // keep the two equal so both sides agree on the buffer size.
            StringBuilder sb = new StringBuilder(260);
            NativeMethods.CsGetErrorString(errorCode, sb, 260);
            return sb.ToString();
        }

        #region C# uses static methods instead of DLLImports, which need to be reimplemented here

        #region CsAppSupport.dll Wrappers

        // Load Configuration
        public static int CsAs_LoadConfiguration(IntPtr system, string iniFile, int type, ref ApplicationData applicationData)
        {
            // The struct type picks the overload at compile time, and the struct goes by ref so
            // that whatever the native call writes comes back to the caller.
            return NativeMethods.CsAs_LoadConfiguration(system, iniFile, type, ref applicationData);
        }

        public static int CsAs_LoadConfiguration(IntPtr system, string iniFile, int type, ref AcquisitionConfig acquisitionConfig)
        {
            return NativeMethods.CsAs_LoadConfiguration(system, iniFile, type, ref acquisitionConfig);
        }

        public static int CsAs_LoadConfiguration(IntPtr system, string iniFile, int type, ref ChannelConfig channelConfig)
        {
            return NativeMethods.CsAs_LoadConfiguration(system, iniFile, type, ref channelConfig);
        }

        public static int CsAs_LoadConfiguration(IntPtr system, string iniFile, int type, ref TriggerConfig triggerConfig)
        {
            return NativeMethods.CsAs_LoadConfiguration(system, iniFile, type, ref triggerConfig);
        }

        // Acquisition Methods

        // Get index increment - output adjusted from uint to int for symmetry with rest of code
        public static int CsAs_CalculateChannelIndexIncrement(ref AcquisitionConfig acqConfig, ref SystemInfo sysInfo)
        {
            // Convert.ToInt32 throws OverflowException if the native uint is larger than
            // int.MaxValue.
            return Convert.ToInt32(NativeMethods.CsAs_CalculateChannelIndexIncrement(ref acqConfig, ref sysInfo));
        }

        // Configure System - output adjusted from uint to int for symmetry with rest of code
        public static int CsAs_ConfigureSystem(IntPtr system, int i32ChannelCount, int i32TriggerCount, string szIniFile, ref int p32Mode)
        {
            // The caller's incoming p32Mode is never passed on; u32Mode starts at 0, and only its
            // value after the call is copied back.
            uint u32Mode = 0;
            int result = NativeMethods.CsAs_ConfigureSystem(system, i32ChannelCount, i32TriggerCount, szIniFile, ref u32Mode);
            // A returned mode with bit 0x80000000 set, the bit of Modes.User2, is 2147483648 as a
            // uint and makes Convert.ToInt32 throw OverflowException.
            p32Mode = Convert.ToInt32(u32Mode);
            return result;
        }

        // File Methods

        // Setup App
        public static void CsAs_SetApplicationDefaults(out ApplicationData pAppData)
        {
            NativeMethods.CsAs_SetApplicationDefaults(out pAppData);
        }

        // Convert To Volts - i32InputRange, i32SampleSize were adjusted from uint to int for symmetry with rest of code

        public static int CsAs_ConvertToVolts(Int64 i64Depth, int i32InputRange, int i32SampleSize, int i32SampleOffset, int i32SampleResolution, int i32DcOffset, byte[] pBuffer, float[] pVBuffer)
        {
            // A negative input range or sample size, such as -1, makes Convert.ToUInt32 throw
            // OverflowException before the native call; the offset, resolution and DC offset pass
            // through as signed values.
            uint i32InputRangeUnsigned = Convert.ToUInt32(i32InputRange); 
            uint i32SampleSizeUnsigned = Convert.ToUInt32(i32SampleSize);
            return NativeMethods.CsAs_ConvertToVolts(i64Depth, i32InputRangeUnsigned, i32SampleSizeUnsigned, i32SampleOffset, i32SampleResolution, i32DcOffset, pBuffer, pVBuffer);
        }
        // 16-bit data overload
        public static int CsAs_ConvertToVolts(Int64 i64Depth, int i32InputRange, int i32SampleSize, int i32SampleOffset, int i32SampleResolution, int i32DcOffset, short[] pBuffer, float[] pVBuffer)
        {
            uint i32InputRangeUnsigned = Convert.ToUInt32(i32InputRange);
            uint i32SampleSizeUnsigned = Convert.ToUInt32(i32SampleSize);
            return NativeMethods.CsAs_ConvertToVolts(i64Depth, i32InputRangeUnsigned, i32SampleSizeUnsigned, i32SampleOffset, i32SampleResolution, i32DcOffset, pBuffer, pVBuffer);
        }
        // 32-bit data overload
        public static int CsAs_ConvertToVolts(Int64 i64Depth, int i32InputRange, int i32SampleSize, int i32SampleOffset, int i32SampleResolution, int i32DcOffset, int[] pBuffer, float[] pVBuffer)
        {
            uint i32InputRangeUnsigned = Convert.ToUInt32(i32InputRange);
            uint i32SampleSizeUnsigned = Convert.ToUInt32(i32SampleSize);
            return NativeMethods.CsAs_ConvertToVolts(i64Depth, i32InputRangeUnsigned, i32SampleSizeUnsigned, i32SampleOffset, i32SampleResolution, i32DcOffset, pBuffer, pVBuffer);
        }

        // Save File
        public static int CsAs_SaveFile(string szFileName, byte[] pBuffer, int i32Type, ref FileHeaderStruct pHeader)
        {
            return NativeMethods.CsAs_SaveFile(szFileName, pBuffer, i32Type, ref pHeader);
        }
        // 16-bit data overload
        public static int CsAs_SaveFile(string szFileName, short[] pBuffer, int i32Type, ref FileHeaderStruct pHeader)
        {
            return NativeMethods.CsAs_SaveFile(szFileName, pBuffer, i32Type, ref pHeader);
        }
        // 32-bit data overload
        public static int CsAs_SaveFile(string szFileName, int[] pBuffer, int i32Type, ref FileHeaderStruct pHeader)
        {
            return NativeMethods.CsAs_SaveFile(szFileName, pBuffer, i32Type, ref pHeader);
        }
        // Float data overload
        public static int CsAs_SaveFile(string szFileName, float[] pBuffer, int i32Type, ref FileHeaderStruct pHeader)
        {
            return NativeMethods.CsAs_SaveFile(szFileName, pBuffer, i32Type, ref pHeader);
        }

        /// <summary>
        /// Takes no arguments and returns the native library's last file error text, unlike
        /// GetErrorMessage, which needs a status code.
        /// </summary>
        public static string CsAs_GetLastFileError()
        {
            return NativeMethods.CsAs_GetLastFileError();
        }

        #endregion

        #endregion
    }
}
