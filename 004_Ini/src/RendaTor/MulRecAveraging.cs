using System; 
using System.IO;
using AldaRix;
using System.Runtime.InteropServices;
using Ini;

namespace RendaTor
{
    class MulRecAveraging
    {
        #region member data
        static IntPtr hSystem = new IntPtr(0);
        static int i32Result;
        public const int _DefaultNumOfAverages = 50;
        static int NumOfAverages = _DefaultNumOfAverages;
        static string szIniFile = "SignalAveraging.ini";
        static AldaRix.SystemInfo SystemInfo;
        static AldaRix.ApplicationData ApplicationData;
        static AldaRix.AcquisitionConfig AcquisitionConfig;
        static AldaRix.ChannelConfig ChannelConfig;
        #endregion

        #region public methods



        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // Initializes the CompuScope Instrument
            i32Result = NorrevelApi.CSInitialize();

            if (AldaRix.NorrevelMisc.NorrevelFailed(i32Result))
            {
                Console.Write(string.Concat("\n", AldaRix.NorrevelMisc.GetErrorMessage(i32Result)));
                return;
            }

            // Creates a handle to the system that was just initialized. This function can also scan for
            // a range of systems or a range of adapters or both.
            i32Result = NorrevelApi.CSGetSystem(out hSystem, 0, 0, 0, 0);
            if (AldaRix.NorrevelMisc.NorrevelFailed(i32Result))
            {
                Console.Write(string.Concat("\n", AldaRix.NorrevelMisc.GetErrorMessage(i32Result)));
                return;
            }

            // Obtain the CompuScope system information
            SystemInfo = new SystemInfo();
            SystemInfo.Size = Marshal.SizeOf(SystemInfo);
            i32Result = NorrevelApi.CSGetSystemInfo(hSystem, ref SystemInfo);
            if (AldaRix.NorrevelMisc.NorrevelFailed(i32Result))
            {
                Console.Write(string.Concat("\n", AldaRix.NorrevelMisc.GetErrorMessage(i32Result)));
                NorrevelApi.CSFreeSystem(hSystem);
                return;
            }
            Console.Write("\nBoard Name: " + SystemInfo.BoardName + "\n");

            ChannelConfig = new ChannelConfig();
            ApplicationData = new ApplicationData();

            i32Result = AldaRix.NorrevelMisc.CsAs_LoadConfiguration(hSystem, szIniFile, (int)AldaRix.IniData.Application, ref ApplicationData);
            if (AldaRix.NorrevelMisc.NorrevelFailed(i32Result))
            {
                if (AldaRix.NorrevelMisc.CsInvalidFilename == i32Result)
                    Console.Write("\nCannot find " + szIniFile + " - using default application parameters");
                else
                {
                    Console.Write(string.Concat("\n", AldaRix.NorrevelMisc.GetErrorMessage(i32Result)));
                    NorrevelApi.CSFreeSystem(hSystem);
                    return;
                }
            }
            else if (AldaRix.NorrevelMisc.CsUsingDefaultAppData == i32Result)
                Console.Write("\nNo ini entry for application data. Using defaults");

            //To simplify the display of multiple channels we force the save format to volts (float), not ADC (signed integer)
            //The .NET interpretation of ADC (signed integer) ISN'T signed, its unsigned. This prevents correct viewing
            if ((int)AldaRix.SaveType.Float != ApplicationData.SaveFormat)
            {
                Console.Write("\nError: Wrong save file format");
                Console.Write("\nThis program only saves data as voltages in float format\n");
                NorrevelApi.CSFreeSystem(hSystem);
                return;
            }

            //CsAs_ConfigureSystem function can be used to configure the CompuScope system with
            //all the parameters in the [System] section of ini file . If the CsAs_ConfigureSystem function is
            //successfully executed, the CompuScope is ready for data acquisition. CsAs_ConfigureSystem
            //combines all the necessary configuration functions in one top level routine.
            int i32Mode = 0;
            i32Result = AldaRix.NorrevelMisc.CsAs_ConfigureSystem(hSystem, SystemInfo.ChannelCount, 1, szIniFile, ref i32Mode);
            if (AldaRix.NorrevelMisc.NorrevelFailed(i32Result))
            {
                if (AldaRix.NorrevelMisc.CsInvalidFilename == i32Result)
                    Console.Write("\nCannot find " + szIniFile + " - using default parameters.\n");
                else
                {
                    Console.Write(string.Concat("\n", AldaRix.NorrevelMisc.GetErrorMessage(i32Result)));
                    NorrevelApi.CSFreeSystem(hSystem);
                    return;
                }
            }

            // These bits are warning flags in a successful result. Each one marks a separate ini
            // section that fell back to its defaults.
            if ((AldaRix.NorrevelMisc.CsUsingDefaultAcqData & i32Result) == AldaRix.NorrevelMisc.CsUsingDefaultAcqData)
                Console.Write("\nNo ini entry for acquisition. Using defaults.");
            if ((AldaRix.NorrevelMisc.CsUsingDefaultChannelData & i32Result) == AldaRix.NorrevelMisc.CsUsingDefaultChannelData)
                Console.Write("\nNo ini entry for one or more channels. Using defaults for missing items.");
            if ((AldaRix.NorrevelMisc.CsUsingDefaultTriggerData & i32Result) == AldaRix.NorrevelMisc.CsUsingDefaultTriggerData)
                Console.Write("\nNo ini entry for one or more triggers. Using defaults for missing items.");

            //Load Multiple Record averging parameters
            i32Result = GetNumberOfAverages(ref NumOfAverages);
            // GetNumberOfAverages reports a missing section as CsUsingDefaultAppData and a missing
            // file as CsUsingDefaults.
            if (AldaRix.NorrevelMisc.CsUsingDefaultAppData == i32Result)
                Console.Write("\nNo ini entry for application data in {0}. Using defaults.", szIniFile);
            else if (AldaRix.NorrevelMisc.CsUsingDefaults == i32Result)
                Console.Write("\nCannot find or read {0}. Using defaults.", szIniFile);

            //Configure Multi record Averaging Mode and number of averages
            i32Result = ConfigureMulRecAveraging(NumOfAverages);
            if (AldaRix.NorrevelMisc.NorrevelFailed(i32Result))
            {
                NorrevelApi.CSFreeSystem(hSystem);
                return;
            }

            //Commits the new parameters to the driver and the instrument.
            i32Result = NorrevelApi.CSDo(hSystem, (short)AldaRix.Action.Commit);
            if (AldaRix.NorrevelMisc.NorrevelFailed(i32Result))
            {
                Console.Write(string.Concat("\n", AldaRix.NorrevelMisc.GetErrorMessage(i32Result)));
                NorrevelApi.CSFreeSystem(hSystem);
                return;
            }

            //Verify the input parameters . If a problem is found update the AcquisitionConfig structure
            AcquisitionConfig = new AcquisitionConfig();
            AcquisitionConfig.Size = Marshal.SizeOf(AcquisitionConfig);
            // The values are read back after commit because the driver may have adjusted them.
            // TransferData relies on these values for its address limits.
            i32Result = NorrevelApi.CSGet(hSystem, (int)AldaRix.GetSet.Acquisition, (int)AldaRix.GetSetConf.AcquisitionConfiguration, ref AcquisitionConfig);
            if (AldaRix.NorrevelMisc.NorrevelFailed(i32Result))
            {
                Console.Write(string.Concat("\n", AldaRix.NorrevelMisc.GetErrorMessage(i32Result)));
                NorrevelApi.CSFreeSystem(hSystem);
                return;
            }

            //Start the acquisition
            i32Result = NorrevelApi.CSDo(hSystem, (short)AldaRix.Action.Start);
            if (AldaRix.NorrevelMisc.NorrevelFailed(i32Result))
            {
                Console.Write(string.Concat("\n", AldaRix.NorrevelMisc.GetErrorMessage(i32Result)));
                NorrevelApi.CSFreeSystem(hSystem);
                return;
            }

            //Wait for the acquisition to be complete
            do
                i32Result = NorrevelApi.CSGetStatus(hSystem);
            while ((int)AldaRix.Status.Ready != i32Result);


            // Transfer the waveform data to files
            i32Result = TransferData();

            NorrevelApi.CSFreeSystem(hSystem);

            // Display the system status
            if (i32Result > 0)
            {
                Console.Write("\nAcquisition completed.\nAll channels are saved as ASCII data files in the current working directory.");
                Console.WriteLine();
            }
        }

        //To select Multiple Record Averaging parameters it may be necessary to get additional info. Load the number of averages from the ini file
        private static int GetNumberOfAverages(ref int NumOfAverages)
        {
            int i32Status;
            string MulrecAverageIniSection = "MulRecAveraging";

            // The default is set first, so the caller gets a valid count on every return path.
            NumOfAverages = _DefaultNumOfAverages;

            //Do we even have an INI File?
            IniFile cIniFile = new IniFile(szIniFile);
            // A missing file returns CsUsingDefaults and a missing section returns
            // CsUsingDefaultAppData. In both cases NumOfAverages keeps its default.
            if (!File.Exists(szIniFile))
                i32Status = AldaRix.NorrevelMisc.CsUsingDefaults;
            else if (cIniFile.IniDoesSectionExist(MulrecAverageIniSection) == 0)
                i32Status = AldaRix.NorrevelMisc.CsUsingDefaultAppData;
            else
            {
                // The key is read as "NumOfAverage", without an s. If the section exists but the
                // key does not, the default is returned.
                NumOfAverages = cIniFile.IniReadInt(MulrecAverageIniSection, "NumOfAverage", _DefaultNumOfAverages);
                i32Status = AldaRix.NorrevelMisc.CsSuccess;
            }
            return i32Status;
        }

        //Configure Multiple Record Averaging parameters
        private static int ConfigureMulRecAveraging(int MulrecAverageCount)
        {
            Int64 i64value = 0;
            int i32Status;

            //Get the acquisition configuration
            AcquisitionConfig = new AcquisitionConfig();
            AcquisitionConfig.Size = Marshal.SizeOf(AcquisitionConfig);
            NorrevelApi.CSGet(hSystem, (int)GetSet.Acquisition, (int)GetSetConf.CurrentConfiguration, ref AcquisitionConfig);

            //Get system capabilities to determine is MulRec Averaging TD is possible
            NorrevelApi.CSGet(hSystem, (int)GetSet.System, (int)GetSet.ExtendedBoardOptions, ref i64value);

            //Which averaging mode should we use?
            string MulrecAveragingModeName = "MulRec Averaging TD";
            // The low 32 bits of the capability word describe image 1 and the high 32 bits
            // describe image 2. Image 1 is checked first, so it wins when both images offer the
            // mode.
            if ((i64value & (long)Expert.BBOptionsMulRecAvgTd) != 0)
            {
                Console.Write("\nSelecting {0} from image 1.\n", MulrecAveragingModeName);
                // The image flag is ORed into the existing mode, so the loaded acquisition
                // settings are kept.
                AcquisitionConfig.Mode |= (int)Modes.User1;
            }
            else if (((i64value >> 32) & (long)Expert.BBOptionsMulRecAvgTd) != 0)
            {
                Console.Write("\nSelecting {0} from image 2.\n", MulrecAveragingModeName);
                AcquisitionConfig.Mode |= (int)Modes.User2;
            }
            else
            {
                //9870 Series and other boards don't supports Mulrec Averaging TD. Do we have a standard Mulrec mode (Average or PreMulrec processing?)
                Console.Write("\n{0} is not support on the current system.", MulrecAveragingModeName);
                MulrecAveragingModeName = "MulRec Averaging";
                Console.Write("\n looking for {0}.", MulrecAveragingModeName);
                if ((i64value & (long)Expert.BBOptionsMulRecAvg) != 0)
                {
                    Console.Write("\nSelecting {0} from image 1.\n", MulrecAveragingModeName);
                    AcquisitionConfig.Mode |= (int)Modes.User1;
                }
                else if (((i64value >> 32) & (long)Expert.BBOptionsMulRecAvg) != 0)
                {
                    Console.Write("\nSelecting {0} from image 2.\n", MulrecAveragingModeName);
                    AcquisitionConfig.Mode |= (int)Modes.User2;
                }
                else
                {
                    Console.Write("\n{0} is not supported on the current system.", MulrecAveragingModeName);
                    Console.Write("\nApplication terminated.\n");
                    // A -1 return counts as failure to the caller, which then frees the system and
                    // exits.
                    return -1;
                }
            }

            // Set the configuration
            i32Status = NorrevelApi.CSSet(hSystem, (int)GetSet.Acquisition, ref AcquisitionConfig);
            if (AldaRix.NorrevelMisc.NorrevelFailed(i32Status))
            {
                Console.Write(string.Concat("\n", AldaRix.NorrevelMisc.GetErrorMessage(i32Status)));
                return i32Status;
            }

            // The averaging count is set after the acquisition mode has been set. Main commits
            // both values together afterwards.
            i32Status = NorrevelApi.CSSet(hSystem, (int)GetSet.MulRecAverageCount, ref NumOfAverages);
            if (AldaRix.NorrevelMisc.NorrevelFailed(i32Status))
            {
                Console.Write(string.Concat("\n", AldaRix.NorrevelMisc.GetErrorMessage(i32Status)));
                return i32Status;
            }

            return AldaRix.NorrevelMisc.CsSuccess;
        }

        /// <summary>
        /// Retransfer the block of data to the host system and save the data to file. 
        /// All the channels in the system are saved as individual files.
        /// the number of segments saved in each channel based on the number containe in the ini file
        /// </summary>
        /// <returns>1 if all files were saved. If an error occurred return 0 or the error code</returns> 
        private static int  TransferData()
        {
            int i32TransferResult = 1;
            int i32MinBufferSize = 64;


            int i32TransferLength;
            int i32SaveLength;
            
            InParamsTransferData InParams;
            OutParamsTransferData OutParams = new OutParamsTransferData();
            long i64BufferOffset;

            // Start of transfer address must be >= Trigger Address + Trigger Delay + (pre-trigger depth)
            long PreTriggerDepth = AcquisitionConfig.TriggerDelay + AcquisitionConfig.Depth - AcquisitionConfig.SegmentSize;
            // A start position earlier than the pre-trigger depth falls outside the segment, so it
            // is raised to the earliest valid address.
            if (ApplicationData.TransferStartPosition < PreTriggerDepth)
            {
                Console.Write("\nInvalid Start Address was changed from {0} to {1}\n", ApplicationData.TransferStartPosition, PreTriggerDepth);
                ApplicationData.TransferStartPosition = PreTriggerDepth;
            }

            // Transfer acquisition data from the start position to the end of the post trigger section
            long i64DataLengthFromTrigger = Math.Max(0, AcquisitionConfig.TriggerDelay + AcquisitionConfig.Depth - ApplicationData.TransferStartPosition);
            if (ApplicationData.TransferLength > i64DataLengthFromTrigger)
            {
                Console.Write("\nInvalid Transfer Length was changed from {0} to {1}\n", ApplicationData.TransferLength, i64DataLengthFromTrigger);
                ApplicationData.TransferLength = i64DataLengthFromTrigger;
            }

            // Modify the actual length that we transfer by adding a small amount of padding to the front end of
            // the buffer. This is to ensure the NorrevelMisc.CsAs_ConvertToVoltsdata (used in saving to voltage files)
            // doesnt chop off the start of the table

            // Transfer Buffer
            if ((ApplicationData.TransferLength + i32MinBufferSize) > Int32.MaxValue)
                i32TransferLength = Int32.MaxValue;
            else
                i32TransferLength = (int)ApplicationData.TransferLength + i32MinBufferSize;

            // Allocate memory for transfer buffer
            InParams = new InParamsTransferData();
            InParams.Mode = Convert.ToInt32(Txfer.Data32);

            // The buffer is sized in bytes as samples times sample size, computed in 64 bits. It is
            // shared by every segment and channel, and freed on every exit path from this method.
            try { InParams.DataBuffer = Marshal.AllocHGlobal((IntPtr)((long)i32TransferLength * AcquisitionConfig.SampleSize)); }
            catch (OutOfMemoryException err) { Console.Write("\nAllocation error occurred: '{0}'\n", err); return 0; }

            // This holds the converted volts for one save at a time, so it is reused across
            // channels and segments.
            float[] fTransferBuffer = new float[i32TransferLength];

            // Channel Index
            int ChannelIndexStepSize = AldaRix.NorrevelMisc.CsAs_CalculateChannelIndexIncrement(ref AcquisitionConfig, ref SystemInfo);

            // Determine number of digits in name.
            string szPaddedDigits = string.Format("{0}", ApplicationData.TransferSegmentStart + ApplicationData.TransferSegmentCount - 1);
            int iSegmentDigits = szPaddedDigits.Length;
            szPaddedDigits = string.Format("{0}", SystemInfo.ChannelCount);
            int iChannelDigits = szPaddedDigits.Length;

            // This builds a format string whose channel and segment fields are zero-padded to the
            // width of their largest value. For example, with 4 channels and segments 1..12 it
            // gives "{0}_CH{1:D1}-{2:D2}.dat", producing names such as "Data_CH1-05.dat".
            szPaddedDigits = string.Format("{{0}}_CH{{1:D{0}}}-{{2:D{1}}}.dat", iChannelDigits, iSegmentDigits);

            // Read from segment n to n+z
            for (int Segment = ApplicationData.TransferSegmentStart; Segment < ApplicationData.TransferSegmentStart + ApplicationData.TransferSegmentCount; Segment++)
            {
                // Specify the segment before we transfer any channels
                InParams.Segment = Segment;

                // Read from channel n to n+z, skip if only want every other channel
                for (int Channel = 1; Channel <= SystemInfo.ChannelCount; Channel += ChannelIndexStepSize)
                {
                    // Create Filename
                    string szFileName = string.Format(szPaddedDigits, ApplicationData.SaveFileName, Channel, Segment);

                    // Can we continue transferring from last location
                    InParams.StartAddress = ApplicationData.TransferStartPosition;

                    // The actual length transferred may vary from the requested length. Assume worst case and buffer accordingly.
                    InParams.Length = i32TransferLength;

                    // Channel to transfer
                    InParams.Channel = Convert.ToInt16(Channel);

                    // Transfer data from digitizer to memory buffer
                    i32Result = NorrevelApi.CSTransfer(hSystem, ref InParams, out OutParams);

                    if (AldaRix.NorrevelMisc.NorrevelFailed(i32Result))
                    {
                        Console.Write(string.Concat("\n", AldaRix.NorrevelMisc.GetErrorMessage(i32Result)));
                        // The buffer is freed before returning the error so that an early exit
                        // does not leak it.
                        Marshal.FreeHGlobal(InParams.DataBuffer);
                        return i32Result;
                    }

                    // Get input range, dc offset and other Channel information for data conversion.      
                    ChannelConfig.Size = Marshal.SizeOf(ChannelConfig);
                    ChannelConfig.ChannelIndex = Channel;
                    i32Result = NorrevelApi.CSGet(hSystem, (int)GetSet.Channel, (int)GetSetConf.AcquisitionConfiguration, ref ChannelConfig);

                    // Find the offset that CompuScope actually transferred
                    i64BufferOffset = InParams.StartAddress - OutParams.ActualStart;

                    // stop (i64BufferOffset) from becoming a negative number (although its unlikely to if
                    // we've built the buffer with padding)
                    if (i64BufferOffset < 0)
                    {
                        i64BufferOffset = 0;
                        InParams.StartAddress = OutParams.ActualStart;
                    }

                    // Actual length transferred has to be in an "i64" variable too
                    OutParams.ActualLength = OutParams.ActualLength - i64BufferOffset;

                    // Smaller of the top two items must be in a "i32" type container
                    if (ApplicationData.TransferLength <= OutParams.ActualLength)
                        i32SaveLength = Convert.ToInt32(ApplicationData.TransferLength);
                    else
                        i32SaveLength = Convert.ToInt32(OutParams.ActualLength);

                    // File header for data , Current SDK version supports CSV format (FMT_ADC or FMT_VOLTS)
                    FileHeaderStruct uFileLayout = new FileHeaderStruct();
                    uFileLayout.Start = InParams.StartAddress;
                    uFileLayout.Length = i32SaveLength;
                    uFileLayout.SampleRate = AcquisitionConfig.SampleRate;
                    uFileLayout.TimeStamp = AldaRix.NorrevelMisc.NoTimeStampValue;
                    uFileLayout.SampleSize = AcquisitionConfig.SampleSize;
                    uFileLayout.SampleBits = AcquisitionConfig.SampleBits;
                    uFileLayout.SampleOffset = AcquisitionConfig.SampleOffset;
                    uFileLayout.SampleRes = AcquisitionConfig.SampleRes;
                    uFileLayout.InputRange = ChannelConfig.InputRange;
                    uFileLayout.DCOffset = ChannelConfig.DCOffset;
                    // A wave-format file holds one segment, so its count and number are forced to
                    // 1. Other formats keep the real segment count and number.
                    uFileLayout.SegmentCount = (int)AldaRix.SaveType.Sig == ApplicationData.SaveFormat ? 1 : ApplicationData.TransferSegmentCount;
                    uFileLayout.SegmentNumber = (int)AldaRix.SaveType.Sig == ApplicationData.SaveFormat ? 1 : Segment;
                    uFileLayout.AverageCount = NumOfAverages;

                    // The averaged samples hold the sum of NumOfAverages records, so the DC offset
                    // is scaled by the same count before the conversion to volts.
                    int DcOffsetForMulrecAveraging = ChannelConfig.DCOffset * NumOfAverages;

                    // Each sample width needs a managed array of matching element size so that
                    // Marshal.Copy reads the right number of bytes.
                    switch (AcquisitionConfig.SampleSize)
                    {
                        case 1:
                            {
                                byte[] bTransferBuffer = new byte[i32SaveLength];

                                //Since I plan on saving as voltages in float format, I'll convert inside AldaRix.NorrevelMisc.CsAs_ConvertToVolts
                                Marshal.Copy(new IntPtr(InParams.DataBuffer.ToInt64() + i64BufferOffset * AcquisitionConfig.SampleSize), bTransferBuffer, 0, i32SaveLength);

                                if ((int)AldaRix.SaveType.Float == ApplicationData.SaveFormat)
                                {
                                    AldaRix.NorrevelMisc.CsAs_ConvertToVolts(i32SaveLength, ChannelConfig.InputRange, AcquisitionConfig.SampleSize, AcquisitionConfig.SampleOffset, AcquisitionConfig.SampleRes, DcOffsetForMulrecAveraging, bTransferBuffer, fTransferBuffer);
                                    i32Result = AldaRix.NorrevelMisc.CsAs_SaveFile(szFileName, fTransferBuffer, (int)AldaRix.SaveType.Float, ref uFileLayout);
                                }
                                else
                                    i32Result = AldaRix.NorrevelMisc.CsAs_SaveFile(szFileName, bTransferBuffer, ApplicationData.SaveFormat, ref uFileLayout);
                            }
                            break;
                        case 2:
                            {
                                short[] iTransferBuffer = new short[i32SaveLength];

                                Marshal.Copy(new IntPtr(InParams.DataBuffer.ToInt64() + i64BufferOffset * AcquisitionConfig.SampleSize), iTransferBuffer, 0, i32SaveLength);

                                if ((int)AldaRix.SaveType.Float == ApplicationData.SaveFormat)
                                {
                                    AldaRix.NorrevelMisc.CsAs_ConvertToVolts(i32SaveLength, ChannelConfig.InputRange, AcquisitionConfig.SampleSize, AcquisitionConfig.SampleOffset, AcquisitionConfig.SampleRes, DcOffsetForMulrecAveraging, iTransferBuffer, fTransferBuffer);
                                    i32Result = AldaRix.NorrevelMisc.CsAs_SaveFile(szFileName, fTransferBuffer, (int)AldaRix.SaveType.Float, ref uFileLayout);
                                }
                                else
                                    i32Result = AldaRix.NorrevelMisc.CsAs_SaveFile(szFileName, iTransferBuffer, ApplicationData.SaveFormat, ref uFileLayout);
                            }
                            break;
                        case 4:
                            {
                                int[] iTransferBuffer = new int[i32SaveLength];

                                Marshal.Copy(new IntPtr(InParams.DataBuffer.ToInt64() + i64BufferOffset * AcquisitionConfig.SampleSize), iTransferBuffer, 0, i32SaveLength);

                                if ((int)AldaRix.SaveType.Float == ApplicationData.SaveFormat)
                                {
                                    AldaRix.NorrevelMisc.CsAs_ConvertToVolts(i32SaveLength, ChannelConfig.InputRange, AcquisitionConfig.SampleSize, AcquisitionConfig.SampleOffset, AcquisitionConfig.SampleRes, DcOffsetForMulrecAveraging, iTransferBuffer, fTransferBuffer);
                                    i32Result = AldaRix.NorrevelMisc.CsAs_SaveFile(szFileName, fTransferBuffer, (int)AldaRix.SaveType.Float, ref uFileLayout);
                                }
                                else
                                    i32Result = AldaRix.NorrevelMisc.CsAs_SaveFile(szFileName, iTransferBuffer, ApplicationData.SaveFormat, ref uFileLayout);
                            }
                            break;
                        default:
                            // The buffer is freed here because this return skips the free at the
                            // end of the method.
                            Console.Write("\nSampleSize not supported\n");
                            Marshal.FreeHGlobal(InParams.DataBuffer);
                            return 0;
                    }

                    // A save failure on one file does not stop the loop. It only makes the method
                    // return 0 instead of 1 once every channel and segment has been tried.
                    if (AldaRix.NorrevelMisc.NorrevelFailed(i32Result))
                    {
                        i32TransferResult = 0;
                        if (AldaRix.NorrevelMisc.CsMiscError == i32Result)
                            Console.Write("\nFile Error: " + AldaRix.NorrevelMisc.CsAs_GetLastFileError());
                        else
                            Console.Write(string.Concat("\n", AldaRix.NorrevelMisc.GetErrorMessage(i32Result)));
                    }
                }
            }
            Marshal.FreeHGlobal(InParams.DataBuffer);
            return i32TransferResult;
        }
        #endregion
    }
}
