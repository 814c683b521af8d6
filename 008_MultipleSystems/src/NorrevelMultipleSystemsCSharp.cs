/*
 * Runs one acquisition per digitizer system, each on its own thread, and saves every captured
 * channel to a file. Main initializes the driver, takes up to MAX_SYSTEM system handles, and gives
 * each to a ThreadFunction along with an ini name built from the system's 1-based number. Main
 * then starts and joins the threads. Each thread reads board info and loads settings from its ini
 * file, then commits them, starts capture and polls until ready. TransferData then copies each
 * channel through one native buffer into a header-plus-samples file. Each thread frees its own
 * handle; Main never does.
 */
using System;
using System.Threading;
using AldaRix;

namespace MultipleSystems
{
    /// <summary>
    /// Per-system worker whose fields carry state from ThreadFunc to TransferData. TransferData
    /// reads SystemInfo, AcquisitionConfig and ApplicationData as ThreadFunc left them, so it must
    /// run only after those have been filled.
    /// </summary>
    class ThreadFunction
    {
        /// <summary>
        /// Written by both methods; TransferData overwrites it once per channel, so ThreadFunc must
        /// not rely on it after that call.
        /// </summary>
        private int i32Result;
        /// <summary>
        /// The handle comes from Main and belongs to this instance from then on; ThreadFunc passes
        /// it to CSFreeSystem before returning.
        /// </summary>
        private IntPtr hSystem;
        private string szIniFile;
        private int iSystem;

        /// <summary>
        /// These structs are filled by API calls passed by ref, and TransferData then reads them.
        /// </summary>
        AldaRix.SystemInfo SystemInfo;
        AldaRix.ApplicationData ApplicationData;
        AldaRix.AcquisitionConfig AcquisitionConfig;
        AldaRix.ChannelConfig ChannelConfig;

        /// <summary>
        /// The text argument is a composite format string whose {0} takes the number, so
        /// "System{0}.ini" with 2 gives "System2.ini".
        /// </summary>
        public ThreadFunction(IntPtr handle, String text, int number)
        {
            hSystem = handle;
            szIniFile = String.Format(text, number);
            iSystem = number;
        }

        /// <summary>
        /// Runs the steps for one system in order: read info, load settings, configure, commit,
        /// read back, start, wait, transfer. Any hard failure writes a message, frees the handle
        /// and returns.
        /// </summary>
        public void ThreadFunc()
        {
            try
            {
                SystemInfo = new SystemInfo();
                // The struct carries its own marshalled size, set before it is handed to the API
                // by ref; the same is done for AcquisitionConfig below.
                SystemInfo.Size = System.Runtime.InteropServices.Marshal.SizeOf(SystemInfo);
                i32Result = NorrevelApi.CSGetSystemInfo(hSystem, ref SystemInfo);
                if (NorrevelMisc.NorrevelFailed(i32Result))
                {
                    Console.Write("\n" + NorrevelMisc.GetErrorMessage(i32Result));
                    NorrevelApi.CSFreeSystem(hSystem);
                    return;
                }
                Console.Write("\nSystem Found: {0}\n", SystemInfo.BoardName);

                ChannelConfig = new ChannelConfig();
                ApplicationData = new AldaRix.ApplicationData();
                // Fills ApplicationData from the Application section of the ini file. A missing
                // file is tolerated and the defaults stay in place, but any other failure ends the
                // thread.
                i32Result = NorrevelMisc.CsAs_LoadConfiguration(hSystem, szIniFile, (int)IniData.Application, ref ApplicationData);
                if (NorrevelMisc.NorrevelFailed(i32Result))
                {
                    if(NorrevelMisc.CsInvalidFilename == i32Result)
                        Console.Write("\n[{0}] Cannot find "+ szIniFile +" - using default application parameters", SystemInfo.BoardName);
                    else
                    {
                        System.Text.StringBuilder szError = new System.Text.StringBuilder(255);
                        NorrevelApi.CSGetErrorString(i32Result, szError, 255);
                        Console.Write("\n[{0}] {1}", SystemInfo.BoardName, szError);
                        NorrevelApi.CSFreeSystem(hSystem);
                        return;
                    }
                }

                // This default-data code is compared by equality. The configure call below returns
                // flags that are tested by mask instead.
                if (NorrevelMisc.CsUsingDefaultAppData == i32Result)
                {
                    Console.Write("\n[{0}] No ini entry for application data. Using defaults", SystemInfo.BoardName);
                }

                int iMode = 0;
                // Configures acquisition, channels and triggers from the same ini file. A
                // non-failing result may combine several "using defaults" bits, so each bit is
                // tested separately below.
                i32Result = NorrevelMisc.CsAs_ConfigureSystem(hSystem, SystemInfo.ChannelCount, 1, szIniFile, ref iMode);
                if (NorrevelMisc.NorrevelFailed(i32Result))
                {
                    if (NorrevelMisc.CsInvalidFilename == i32Result)
                        Console.Write("\nCannot find " + szIniFile + " - using default parameters.\n");
                    else
                    {
                        Console.Write("\n" + NorrevelMisc.GetErrorMessage(i32Result));
                        NorrevelApi.CSFreeSystem(hSystem);
                        return;
                    }
                }

                if ((i32Result & NorrevelMisc.CsUsingDefaultAcqData) == NorrevelMisc.CsUsingDefaultAcqData)
                    Console.Write("\nNo ini entry for acquisition. Using defaults.");
                if ((i32Result & NorrevelMisc.CsUsingDefaultChannelData) == NorrevelMisc.CsUsingDefaultChannelData)
                    Console.Write("\nNo ini entry for one or more channels. Using defaults for missing items.");
                if ((i32Result & NorrevelMisc.CsUsingDefaultTriggerData) == NorrevelMisc.CsUsingDefaultTriggerData)
                    Console.Write("\nNo ini entry for one or more triggers. Using defaults for missing items.");

                // The configured values are committed before the acquisition settings are read
                // back at the next CSGet. That way AcquisitionConfig holds what the driver
                // accepted, not what the ini requested.
                i32Result = NorrevelApi.CSDo(hSystem, (short)AldaRix.Action.Commit); // commit parameters
                if (NorrevelMisc.NorrevelFailed(i32Result))
                {
                    Console.Write("\n" + NorrevelMisc.GetErrorMessage(i32Result));
                    NorrevelApi.CSFreeSystem(hSystem);
                    return;
                }

                AcquisitionConfig = new AcquisitionConfig();
                AcquisitionConfig.Size = System.Runtime.InteropServices.Marshal.SizeOf(AcquisitionConfig);
                NorrevelApi.CSGet(hSystem, (int)GetSet.Acquisition, (int)GetSetConf.AcquisitionConfiguration, ref AcquisitionConfig);

                // Capture begins only after the commit succeeded. A start failure reports the
                // driver's error string for this board.
                i32Result = NorrevelApi.CSDo(hSystem, (short)AldaRix.Action.Start); // start acquisition
                if (NorrevelMisc.NorrevelFailed(i32Result))
                {
                    System.Text.StringBuilder szError = new System.Text.StringBuilder(255);
                    NorrevelApi.CSGetErrorString(i32Result, szError, 255);
                    Console.Write("\n[{0}] {1}", SystemInfo.BoardName, szError);
                    NorrevelApi.CSFreeSystem(hSystem);
                    return;
                }

                // Busy-polls until the status reads Ready; this never times out, so a missing
                // trigger keeps the thread here.
                do
                {
                    i32Result = NorrevelApi.CSGetStatus(hSystem);
                } while ((int)Status.Ready != i32Result);

                // Returns 1 when every channel was saved. It returns 0 after an allocation
                // failure, an unsupported sample size or any failed save, and the transfer's own
                // code if a transfer fails.
                i32Result = TransferData();

                // The info is read once more and then the handle is freed. The messages below use
                // only this local copy and make no further API calls.
                NorrevelApi.CSGetSystemInfo(hSystem, ref SystemInfo);
                NorrevelApi.CSFreeSystem(hSystem);

                // Only a positive result prints the completion message, so any partial failure
                // inside TransferData suppresses it.
                if (0 < i32Result)
                {
                    if ((int)SaveType.Sig == ApplicationData.SaveFormat) // NorrevelScope SIG files
                    {
                        Console.Write("\n[{0}] Acquisition completed.", SystemInfo.BoardName);
                        Console.Write("\n[{0}] All the channels are saved as NorrevelScope SIG files in the current working directory.", SystemInfo.BoardName);
                    }
                    else // ASCII, Binary, or Binary Interleaved
                    {
                        Console.Write("\n[{0}] Acquisition completed.", SystemInfo.BoardName);
                        Console.Write("\n[{0}] All the channels are saved as ASCII data files in the current working directory.", SystemInfo.BoardName);
                    }
                    Console.WriteLine();
                }
            }
            catch (Exception e)
            {
                // The handle is freed here as well, so an exception part way through still
                // releases the system.
                Console.Write("\n[{0}] Caught unexpected exception "+e.Message+"\n", SystemInfo.BoardName);
                NorrevelApi.CSFreeSystem(hSystem);
            }
        }

        /// <summary>
        /// Clamps the requested window to captured data, sizes and allocates one native buffer,
        /// then transfers, converts and saves each selected channel. The buffer is freed before
        /// each return that follows the allocation.
        /// </summary>
        private int TransferData()
        {
            int i32TransferResult = 1;
            int i32HeaderSize = 64; // 64 bytes required for header file
            long TransferableLength;
            int i32BufferSize = 0;
            long i64MinStartAddress = 0;

            // The earliest valid start lies SegmentSize before the end of the post-trigger data.
            // With TriggerDelay 0, Depth 8192 and SegmentSize 16384, that is 0 + 8192 - 16384 =
            // -8192, so negative addresses denote pre-trigger samples.
            i64MinStartAddress = AcquisitionConfig.TriggerDelay + AcquisitionConfig.Depth - AcquisitionConfig.SegmentSize;
            if (ApplicationData.TransferStartPosition < i64MinStartAddress) //Start position is before trigger delay
            {
                Console.Write("\nInvalid Start Address was changed from {0} to {1}\n", ApplicationData.TransferStartPosition, i64MinStartAddress);
                ApplicationData.TransferStartPosition = i64MinStartAddress;
            }

            // Samples available from the start position to the end of the post-trigger data; with
            // the numbers above and the earliest start this is 16384, and past the end it is 0.
            TransferableLength = Math.Max(0, (AcquisitionConfig.TriggerDelay + AcquisitionConfig.Depth) - ApplicationData.TransferStartPosition);
            // A requested length past the end of the data is cut to what remains, and may be cut
            // to 0.
            if (ApplicationData.TransferLength > TransferableLength)
            {
                Console.Write("\nInvalid Transfer Length was changed from {0} to {1}\n", ApplicationData.TransferLength, TransferableLength);
                ApplicationData.TransferLength = TransferableLength;
            }

            // The size is kept within Int32 because the transfer length and the volts array both
            // take an int. A length of 16384 gives 16384 + 64 = 16448.
            if (ApplicationData.TransferLength + i32HeaderSize > Int32.MaxValue)
            {
                i32BufferSize = Int32.MaxValue;
            }
            else
            {
                i32BufferSize = (int)ApplicationData.TransferLength + i32HeaderSize;
            }

            long i64ActualLength;
            AldaRix.InParamsTransferData inparam = new AldaRix.InParamsTransferData();
            AldaRix.OutParamsTransferData outparam = new AldaRix.OutParamsTransferData();

            inparam.Mode = Convert.ToInt32(AldaRix.Txfer.Default);
            inparam.Segment = 1;
            inparam.StartAddress = ApplicationData.TransferStartPosition;
            inparam.Length = i32BufferSize;

            string szFileName;
            try
            {
                // The allocation is in bytes: samples times SampleSize, widened to long before
                // multiplying so it cannot overflow int. For example, 16448 two-byte samples need
                // 32896 bytes. AllocHGlobal reports failure by throwing OutOfMemoryException.
                inparam.DataBuffer = System.Runtime.InteropServices.Marshal.AllocHGlobal((IntPtr)((long)i32BufferSize * AcquisitionConfig.SampleSize));
            }
            catch (OutOfMemoryException e)
            {
                Console.Write("\nAllocation error occurred: '{0}'", e);
                return 0;
            }

            // Sized to the full buffer and reused for every channel; only the first
            // i64ActualLength entries are filled each time.
            float[] volts = new float[i32BufferSize];

            // Calculate the Channel Index Increment
            int i32ChannelIndexIncrement = NorrevelMisc.CsAs_CalculateChannelIndexIncrement(ref AcquisitionConfig, ref SystemInfo);

            // Channels are numbered from 1 and stepped by the computed increment. With 4 channels
            // and an increment of 2, channels 1 and 3 are saved.
            for (int i = 1; i <= SystemInfo.ChannelCount; i = i + i32ChannelIndexIncrement)
            {
                // The conversion through sbyte throws OverflowException for a channel index above
                // 127.
                inparam.Channel = Convert.ToInt16(Convert.ToSByte(i));

                szFileName = String.Format("{0}_CH{1}.dat", ApplicationData.SaveFileName, i);

                i32Result = NorrevelApi.CSTransfer(hSystem, ref inparam, out outparam);
                if (NorrevelMisc.NorrevelFailed(i32Result))
                {
                    Console.Write("\n" + NorrevelMisc.GetErrorMessage(i32Result));
                    System.Runtime.InteropServices.Marshal.FreeHGlobal(inparam.DataBuffer);
                    return i32Result;
                }

                // ChannelIndex selects the channel whose input range and DC offset are read for
                // the header and the volt conversion.
                ChannelConfig.Size = System.Runtime.InteropServices.Marshal.SizeOf(ChannelConfig);
                ChannelConfig.ChannelIndex = i;
                i32Result = NorrevelApi.CSGet(hSystem, (int)GetSet.Channel, (int)GetSetConf.AcquisitionConfiguration, ref ChannelConfig);

                // The driver may begin the transfer at a different address from the one requested.
                // This variable first holds the number of leading samples to skip: requested start
                // minus actual start. It then holds the length to save.
                i64ActualLength = inparam.StartAddress - outparam.ActualStart;

                // If the data actually starts later than requested, nothing is skipped, and the
                // header start moves to where the data really begins.
                if (i64ActualLength < 0)
                {
                    i64ActualLength = 0;
                    inparam.StartAddress = outparam.ActualStart;
                }

                // The skipped samples are removed from the returned length. For example, a
                // requested start of -8192 with an actual start of -8200 skips 8 samples, so 16448
                // becomes 16440.
                outparam.ActualLength -= i64ActualLength;

                // The saved length is the smaller of the requested length and what the driver
                // returned after the skip.
                if (ApplicationData.TransferLength <= outparam.ActualLength)
                {
                    i64ActualLength = Convert.ToInt32(ApplicationData.TransferLength);
                }
                else
                {
                    i64ActualLength = Convert.ToInt32(outparam.ActualLength);
                }

                AldaRix.FileHeaderStruct header = new AldaRix.FileHeaderStruct();

                header.Start = inparam.StartAddress;
                header.Length = i64ActualLength;
                // No time stamp is recorded, and AverageCount below is fixed at 0.
                header.TimeStamp = NorrevelMisc.NoTimeStampValue;
                header.SampleRate = AcquisitionConfig.SampleRate;
                header.SampleSize = AcquisitionConfig.SampleSize;
                header.SampleBits = AcquisitionConfig.SampleBits;
                header.SampleOffset = AcquisitionConfig.SampleOffset;
                header.SampleRes = AcquisitionConfig.SampleRes;
                header.InputRange = ChannelConfig.InputRange;
                header.DCOffset = ChannelConfig.DCOffset;
                // SIG files always record a single segment.
                header.SegmentCount = ((int)SaveType.Sig == ApplicationData.SaveFormat) ? 1 : ApplicationData.TransferSegmentCount;
                header.SegmentNumber = ((int)SaveType.Sig == ApplicationData.SaveFormat) ? 1 : inparam.Segment;
                header.AverageCount = 0;

                // Sample sizes of 1, 2 and 4 bytes are read into byte, short and int arrays. Any
                // other size frees the buffer and returns 0, leaving the remaining channels
                // unsaved.
                switch (AcquisitionConfig.SampleSize)
                {
                    case 1:
                        byte[] i8DataArray = new byte[i64ActualLength];
                        // Copying starts past the skipped samples: the skip count times SampleSize
                        // bytes, so 8 two-byte samples start 16 bytes in. After the clamp above,
                        // this offset is zero when the data started late.
                        System.Runtime.InteropServices.Marshal.Copy(new IntPtr((long)inparam.DataBuffer + (inparam.StartAddress - outparam.ActualStart) * AcquisitionConfig.SampleSize), i8DataArray, 0, (int)i64ActualLength);

                        // The volts format converts raw samples to volts and saves the float array;
                        // any other format saves the raw samples unchanged.
                        if ((int)SaveType.Float == ApplicationData.SaveFormat)
                        {
                            NorrevelMisc.CsAs_ConvertToVolts(i64ActualLength, ChannelConfig.InputRange, AcquisitionConfig.SampleSize, AcquisitionConfig.SampleOffset, AcquisitionConfig.SampleRes, ChannelConfig.DCOffset, i8DataArray, volts);
                            i32Result = NorrevelMisc.CsAs_SaveFile(szFileName, volts, (int)SaveType.Float, ref header);
                        }
                        else
                        {
                            i32Result = NorrevelMisc.CsAs_SaveFile(szFileName, i8DataArray, ApplicationData.SaveFormat, ref header);
                        }
                        break;

                    case 2:
                        short[] i16DataArray = new short[i64ActualLength];
                        System.Runtime.InteropServices.Marshal.Copy(new IntPtr((long)inparam.DataBuffer + (inparam.StartAddress - outparam.ActualStart) * AcquisitionConfig.SampleSize), i16DataArray, 0, (int)i64ActualLength);
                        if ((int)SaveType.Float == ApplicationData.SaveFormat)
                        {
                            NorrevelMisc.CsAs_ConvertToVolts(i64ActualLength, ChannelConfig.InputRange, AcquisitionConfig.SampleSize, AcquisitionConfig.SampleOffset, AcquisitionConfig.SampleRes, ChannelConfig.DCOffset, i16DataArray, volts);
                            i32Result = NorrevelMisc.CsAs_SaveFile(szFileName, volts, (int)SaveType.Float, ref header);
                        }
                        else
                        {
                            i32Result = NorrevelMisc.CsAs_SaveFile(szFileName, i16DataArray, ApplicationData.SaveFormat, ref header);
                        }
                        break;

                    case 4:
                        int[] i32DataArray = new int[i64ActualLength];
                        System.Runtime.InteropServices.Marshal.Copy(new IntPtr((long)inparam.DataBuffer + (inparam.StartAddress - outparam.ActualStart) * AcquisitionConfig.SampleSize), i32DataArray, 0, (int)i64ActualLength);
                        if ((int)SaveType.Float == ApplicationData.SaveFormat)
                        {
                            NorrevelMisc.CsAs_ConvertToVolts(i64ActualLength, ChannelConfig.InputRange, AcquisitionConfig.SampleSize, AcquisitionConfig.SampleOffset, AcquisitionConfig.SampleRes, ChannelConfig.DCOffset, i32DataArray, volts);
                            i32Result = NorrevelMisc.CsAs_SaveFile(szFileName, volts, (int)SaveType.Float, ref header);
                        }
                        else
                        {
                            i32Result = NorrevelMisc.CsAs_SaveFile(szFileName, i32DataArray, ApplicationData.SaveFormat, ref header);
                        }
                        break;

                    default:
                        Console.Write("\nSample size not supported");
                        System.Runtime.InteropServices.Marshal.FreeHGlobal(inparam.DataBuffer);
                        return 0;
                }

                // A failed save marks the whole transfer as failed, but the loop still goes on to
                // the next channel. CsMiscError reports the file layer's last error text instead
                // of a driver message.
                if (NorrevelMisc.NorrevelFailed(i32Result))
                {
                    i32TransferResult = 0;
                    if (NorrevelMisc.CsMiscError == i32Result)
                    {
                        Console.Write("\nFile Error: " + NorrevelMisc.CsAs_GetLastFileError());
                    }
                    else
                    {
                        Console.Write("\n" + NorrevelMisc.GetErrorMessage(i32Result));
                    }
                }
            }

            // Reached after every channel was tried; the single buffer is freed once here.
            System.Runtime.InteropServices.Marshal.FreeHGlobal(inparam.DataBuffer);

            return i32TransferResult;
        }
    }

    class MultipleSystems
    {
        /// <summary>
        /// Caps how many systems are used and sizes the thread array.
        /// </summary>
        static Int16 MAX_SYSTEM = 2;
        /// <summary>
        /// Each thread fills {0} with its 1-based system number to get its own ini file.
        /// </summary>
        static string szIniFile = "System{0}.ini";

        static int i32Result;

        [STAThread]
        static void Main()
        {
            int i32Systems;
            int i;

            IntPtr hSystem = new System.IntPtr(0);

            Thread[] thread;
            thread = new Thread[MAX_SYSTEM];

            // Initialize the CompuScope system
            i32Systems = NorrevelApi.CSInitialize();
            // CSInitialize returns either a failure code or the number of systems found. With zero
            // systems, both loops run no times and Main simply returns.
            if (NorrevelMisc.NorrevelFailed(i32Systems))
            {
                Console.WriteLine(NorrevelMisc.GetErrorMessage(i32Systems));
                return;
            }

            // Check for minimum number of systems
            if (1 == i32Systems)
            {
                Console.Write("\nThis example is designed to run with 2 or more CompuScope systems.");
                Console.Write("\nIf you have only one system, please use one of the other example programs.");
                Console.WriteLine();
                return;
            }

            // If more than MAX_SYSTEM CompuScope systems are installed, only the first MAX_SYSTEM will be used
            if (i32Systems > MAX_SYSTEM) i32Systems = MAX_SYSTEM;

            for (i = 0; i < i32Systems; i++)
            {
                // Get the next system
                i32Result = NorrevelApi.CSGetSystem(out hSystem, 0, 0, 0, 0);
                // On failure Main returns without joining. Threads already started keep running
                // because new threads are foreground threads by default.
                if (NorrevelMisc.NorrevelFailed(i32Result))
                {
                    Console.Write("\n" + NorrevelMisc.GetErrorMessage(i32Result));
                    return;
                }

                ThreadFunction Instance;
                // Systems are numbered from 1, so the first thread reads System1.ini.
                Instance = new ThreadFunction(hSystem, szIniFile, i + 1);

                // Start each thread
                thread[i] = new Thread(new ThreadStart(Instance.ThreadFunc));
                // The thread name is built from CSGetSystem's return value, not from the loop
                // index.
                thread[i].Name = String.Format("NorrevelSystem{0}", i32Result);
                thread[i].Start();
                // Don't overwrite values, let the thread extract them before the system is re-initialized
                Thread.Sleep(0);

            }

            for (i = 0; i < i32Systems; i++)
            {
                // Main waits for every started thread to finish; releasing each handle is left to
                // the threads themselves.
                thread[i].Join();
            }
        }//Main
    }//MultipleSystems
}
