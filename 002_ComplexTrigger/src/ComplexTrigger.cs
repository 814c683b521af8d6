using System;
using System.Runtime.InteropServices;
using AldaRix;

namespace ComplexTrigger 
{
    /// <summary>
    /// The ComplexTrigger program uses a special capability of the CompuScope driver to transfer data in a "Define
    /// Segment" acquisition. After the board performs the acquisition to memory, the program verifies the start 
    /// location and length of the data to be transfered. It configures the "Transfer" structure and calls CsTransfer.
    /// Upon successful return from CsTransfer, the "Actual" data transfer parameters are returned in the Transfer structure. 
    /// </summary>
    class ComplexTrigger
    {
        static nint hSystem = new nint(0);
        static int i32Result;

        static string szIniFile = "ComplexTrigger.ini";

        static SystemInfo SystemInfo;
        static ApplicationData ApplicationData;
        static AcquisitionConfig AcquisitionConfig;                         
        static ChannelConfig ChannelConfig;

        [STAThread]
        static void Main ()
        {
            try
            {
                // Initialize the CompuScope driver
                i32Result = NorrevelApi.CSInitialize();
                if (i32Result < 0)
                {
                    System.Console.Write("\n" + NorrevelMisc.GetErrorMessage(i32Result));
                    return;
                }

                // Get a handle to the system, and get the system information 
                i32Result = NorrevelApi.CSGetSystem(out hSystem, 0, 0, 0, 0);
                if (i32Result < 0)                                          
                {
                    System.Console.Write("\n" + NorrevelMisc.GetErrorMessage(i32Result));
                    return;
                }

                // Fill SystemInfo structure with the system configuration
                SystemInfo = new SystemInfo();
                SystemInfo.Size = Marshal.SizeOf(SystemInfo);
                i32Result = NorrevelApi.CSGetSystemInfo(hSystem, ref SystemInfo);
                if (i32Result < 0)
                {
                    System.Console.Write("\n" + NorrevelMisc.GetErrorMessage(i32Result));
                    NorrevelApi.CSFreeSystem(hSystem);
                    return;
                }

                // Print System name
                System.Console.Write("\nBoard Name: " + SystemInfo.BoardName + "\n");

                ChannelConfig = new ChannelConfig();
                ApplicationData = new ApplicationData();

                // Load the application data from the INI
                i32Result = NorrevelMisc.CsAs_LoadConfiguration(hSystem, szIniFile, (int)IniData.Application, ref ApplicationData);   
                // A missing INI file is not fatal; the defaults already in ApplicationData are
                // kept and the run continues.
                if (i32Result < 0)
                {
                    // Entry does not exist in INI, so use defaults for application parameters
                    if (i32Result == NorrevelMisc.CsInvalidFilename)                        
                    {
                        System.Console.Write("\nCannot find " + szIniFile + " - using default application parameters");
                    }
                    else
                    {
                        // Error occurred
                        System.Console.Write("\n" + NorrevelMisc.GetErrorMessage(i32Result));
                        NorrevelApi.CSFreeSystem(hSystem);
                        return;
                    }
                }                                                                    
                else if (i32Result == NorrevelMisc.CsUsingDefaultAppData)                 
                {
                    // There is no application data in the INI file, so default values are used for application parameters
                    System.Console.Write("\nNo ini entry for application data. Using defaults");
                }

                /********************************************************************
                    Fill CSSystemcon structure with the desired acquisition parameters
                *********************************************************************/
                int i32Mode = 0;
                // Configure the CompuScope system using the CS_MISC_CONFIG structure
                i32Result = NorrevelMisc.CsAs_ConfigureSystem(hSystem, SystemInfo.ChannelCount, SystemInfo.TriggerMachineCount, szIniFile, ref i32Mode);
                if (i32Result < 0)
                {
                    // Configuration file was not found
                    if (i32Result == NorrevelMisc.CsInvalidFilename)                      
                    {
                        System.Console.Write("\nCannot find " + szIniFile + " - using default parameters.\n");
                    }
                    else
                    {
                        // Error occurred
                        System.Console.Write("\n" + NorrevelMisc.GetErrorMessage(i32Result));
                        NorrevelApi.CSFreeSystem(hSystem);
                        return;
                    }
                }

                // The configure result is a bit mask, so several missing entries can be reported
                // together and each flag is tested on its own.
                if ((NorrevelMisc.CsUsingDefaultAcqData & i32Result) == NorrevelMisc.CsUsingDefaultAcqData)                
                {
                    // Entry does not exist in INI, so use default acquisition parameters
                    System.Console.Write("\nNo ini entry for acquisition. Using defaults.");
                }

                if ((NorrevelMisc.CsUsingDefaultChannelData & i32Result) == NorrevelMisc.CsUsingDefaultChannelData)                              
                {   
                    // Entry does not exist in INI, so use default
                    System.Console.Write("\nNo ini entry for one or more channels. Using defaults for missing items.");
                }

                if ((NorrevelMisc.CsUsingDefaultTriggerData & i32Result) == NorrevelMisc.CsUsingDefaultTriggerData)                                            
                {
                    // Entry does not exist in INI, so use default
                    System.Console.Write("\nNo ini entry for one or more triggers. Using defaults for missing items.");
                }

                // Commit the configuration to the system
                i32Result = NorrevelApi.CSDo(hSystem, (short)AldaRix.Action.Commit);
                if (i32Result < 0)
                {
                    System.Console.Write("\n" + NorrevelMisc.GetErrorMessage(i32Result));
                    NorrevelApi.CSFreeSystem(hSystem);
                    return;
                }

                // Get the Actual Acquistion configuration values
                AcquisitionConfig = new AcquisitionConfig();
                AcquisitionConfig.Size = Marshal.SizeOf(AcquisitionConfig);
                // The values read back are the ones the driver committed, which may differ from
                // the INI requests; the transfer checks rely on them.
                NorrevelApi.CSGet(hSystem, (int)GetSet.Acquisition, (int)GetSetConf.AcquisitionConfiguration, ref AcquisitionConfig);

                // Do the Acquisition
                i32Result = NorrevelApi.CSDo(hSystem, (short)AldaRix.Action.Start);
                if (i32Result < 0)
                {
                    System.Console.Write("\n" + NorrevelMisc.GetErrorMessage(i32Result));
                    NorrevelApi.CSFreeSystem(hSystem);
                    return;
                }

                // Polls until the status is Ready, taken as the end of the acquisition; there is no
                // timeout, so a trigger that never fires keeps this loop running.
                do
                {
                    i32Result = NorrevelApi.CSGetStatus(hSystem);   
                }
                while (i32Result != (int)Status.Ready);

                i32Result = TransferData();

                /******************
                    Cleanup 
                ******************/
                NorrevelApi.CSFreeSystem(hSystem);

                // Only a positive result from TransferData counts as success; 0 and negative codes
                // print nothing further here.
                if (i32Result > 0)
                {
                    // Acquisition has completed
                    if ((int)SaveType.Sig == ApplicationData.SaveFormat)
                    {
                        System.Console.Write("\n\nAcquisition completed.\nAll channels are saved as NorrevelScope SIG files in the current working directory.");
                    }
                    else
                    {
                        System.Console.Write("\nAcquisition completed.\nAll channels are saved as ASCII data files in the current working directory.");
                    }
                    System.Console.WriteLine();
                }
            }
            catch(System.Exception ex)
            {
                // Frees the system handle here too, so an exception after CSGetSystem does not
                // leave the board held.
                System.Console.Write ("\nCaught unexpected exception " + ex.Message + "\n");
                NorrevelApi.CSFreeSystem(hSystem);
            }
        }

        //*********************************************************************************
        // The TransferData function transfers all the channels for the requested transfer
        // parameters.
        //*********************************************************************************
        private static int TransferData ()
        {
            int returnCode = 1;
            // Extra samples are requested because the driver may start the transfer earlier than
            // asked; the surplus lets the requested range still fit after the leading samples are
            // skipped.
            const int EXTRA_SAMPLES_TO_TRANSFER = 64;
            int i32SamplesToTransfer;
            int i32SamplesToSave;
            long i64MaxBufferSize;
            long i64PreTriggerSamples;
            long i64StartOffset;

            // If Transfer Start Position is before the last [(pretrigger samples + posttrigger samples) - segment size]  
            // Tell the user that this is an invalid parameter, and then correct it
            i64PreTriggerSamples = AcquisitionConfig.TriggerDelay + AcquisitionConfig.Depth - AcquisitionConfig.SegmentSize;
            // A start before the earliest sample in the segment is raised to that earliest sample
            // rather than rejected.
            if (ApplicationData.TransferStartPosition < i64PreTriggerSamples)
            {
                System.Console.Write("\nInvalid Start Address was changed from {0} to {1}\n", ApplicationData.TransferStartPosition, i64PreTriggerSamples);
                ApplicationData.TransferStartPosition = i64PreTriggerSamples;
            }

            // Verify the transfer length.  Given the chosen start position, what is the maximum number of samples
            // that can be transferred for a complete transfer?
            // The limit is taken from the requested start; a start past the end leaves no samples.
            i64MaxBufferSize = Math.Max(0, AcquisitionConfig.TriggerDelay + AcquisitionConfig.Depth - ApplicationData.TransferStartPosition);
            if (ApplicationData.TransferLength > i64MaxBufferSize)
            {
                // Tell the user that the transfer length is invalid, and correct it.
                System.Console.Write("\nInvalid Transfer Length was changed from {0} to {1}\n", ApplicationData.TransferLength, i64MaxBufferSize);
                ApplicationData.TransferLength = i64MaxBufferSize;
            }

            // Transfer the requested amount of extra sample to start at the requested start
            // address.  Will deal with the discrepency later
            unchecked
            {
                // Summed in 64 bits to check for 32bit overflow
                if ((ApplicationData.TransferLength + EXTRA_SAMPLES_TO_TRANSFER) > int.MaxValue)
                {
                    i32SamplesToTransfer = int.MaxValue;
                }
                else
                {
                    i32SamplesToTransfer = (int)ApplicationData.TransferLength + EXTRA_SAMPLES_TO_TRANSFER;
                }
            }

            // Declare and define structures
            InParamsTransferData InParamsTransfer;
            OutParamsTransferData OutParamsTransfer;
            int i32ChannelIndexIncrement = 0;

            InParamsTransfer = new InParamsTransferData();
            OutParamsTransfer = new OutParamsTransferData();

            InParamsTransfer.Mode = Convert.ToInt32(Txfer.Default);      
            InParamsTransfer.Segment = 1;                               // Segment Number
            InParamsTransfer.StartAddress = ApplicationData.TransferStartPosition;
            InParamsTransfer.Length = i32SamplesToTransfer;        // Transfer Length

            // Allocate memory for the transfer
            try
            {
                // The byte count is samples times SampleSize computed in 64 bits, so a very large
                // sample count cannot overflow here; the buffer is shared by all channels and freed
                // on every exit path of this method.
                InParamsTransfer.DataBuffer = Marshal.AllocHGlobal ((IntPtr)((long)i32SamplesToTransfer * AcquisitionConfig.SampleSize));
            }
            catch (OutOfMemoryException ex)                                 // Allocation failed
            {
                System.Console.Write("\nAllocation error occurred: '{0}'\n", ex);
                returnCode = 0;
                return returnCode;
            }

            //  Create a corresponding data buffer of floats for CS_SAVEFILE_VOLTS mode.
            //  Not utilized for int8, int16 and int32 sample sizes.
            float[] pfBuffer = new float[i32SamplesToTransfer];

            // Calculate the Channel Index Increment
            i32ChannelIndexIncrement = NorrevelMisc.CsAs_CalculateChannelIndexIncrement(ref AcquisitionConfig, ref SystemInfo);

            int index;
            unchecked
            {
                // Transfer the acquired data for each channel
                for (index = 1; index <= SystemInfo.ChannelCount; index += i32ChannelIndexIncrement)
                {
                    // Convert.ToSByte throws for channel numbers above 127; such an exception
                    // reaches the catch in Main.
                    InParamsTransfer.Channel = Convert.ToSByte(index);
                    string szFilename = string.Format ("{0}_CH{1}.dat", ApplicationData.SaveFileName, index);
                    // Transfer the data
                    i32Result = NorrevelApi.CSTransfer(hSystem, ref InParamsTransfer, out OutParamsTransfer);
                    if (i32Result < 0)
                    {
                        System.Console.Write("\n" + NorrevelMisc.GetErrorMessage(i32Result));
                        Marshal.FreeHGlobal(InParamsTransfer.DataBuffer);
                        return i32Result;
                    }

                    // Get the current channel configuration values
                    ChannelConfig.Size = Marshal.SizeOf(ChannelConfig);
                    ChannelConfig.ChannelIndex = index;
                    // The channel settings are read after the transfer, per channel, because the
                    // input range and DC offset differ between channels and go into the file
                    // header and volts conversion.
                    i32Result = NorrevelApi.CSGet(hSystem, (int)GetSet.Channel, (int)GetSetConf.AcquisitionConfiguration, ref ChannelConfig);

                    // Compensate for start mismatches
                    i64StartOffset = InParamsTransfer.StartAddress - OutParamsTransfer.ActualStart;
                    // A negative offset means the driver began after the requested address; the
                    // offset is cleared and the header start follows the actual start instead.
                    if (i64StartOffset < 0)
                    {
                        // the driver has to transfer at least i32SamplesToTransfer, and the ActualStart
                        // cannot be later than the requested InParamsTransfer.StartAddress
                        i64StartOffset = 0;
                        // This also changes the start address sent for every later channel, since
                        // InParamsTransfer is reused across the loop.
                        InParamsTransfer.StartAddress = OutParamsTransfer.ActualStart;
                    }

                    // Adjust for actual transfer length vs bytes requested.
                    OutParamsTransfer.ActualLength -= i64StartOffset;

                    // Limit the amount of data transferred to save time.
                    if (ApplicationData.TransferLength <= OutParamsTransfer.ActualLength)
                    {
                        // Convert.ToInt32 throws if the length exceeds int range; the earlier
                        // clamp keeps the transfer count within int.
                        i32SamplesToSave = Convert.ToInt32(ApplicationData.TransferLength);
                    }
                    else
                    {
                        i32SamplesToSave = Convert.ToInt32(OutParamsTransfer.ActualLength);
                    }

                    FileHeaderStruct FileHeader;
                
                    FileHeader = new FileHeaderStruct();

                    // Fill FileHeader struct            
                    FileHeader.Start = InParamsTransfer.StartAddress;
                    FileHeader.Length = i32SamplesToSave;
                    FileHeader.SampleRate = AcquisitionConfig.SampleRate;
                    FileHeader.TimeStamp = NorrevelMisc.NoTimeStampValue;
                    FileHeader.SampleSize = AcquisitionConfig.SampleSize;
                    FileHeader.SampleBits = AcquisitionConfig.SampleBits;
                    FileHeader.SampleOffset = AcquisitionConfig.SampleOffset;
                    FileHeader.SampleRes = AcquisitionConfig.SampleRes;
                    FileHeader.InputRange = ChannelConfig.InputRange;
                    FileHeader.DCOffset = ChannelConfig.DCOffset;
                    // Binary files always record one segment numbered 1; other formats carry the
                    // configured segment count and the transferred segment.
                    FileHeader.SegmentCount = ((int)SaveType.Sig == ApplicationData.SaveFormat) ? 1 : ApplicationData.TransferSegmentCount;
                    FileHeader.SegmentNumber = ((int)SaveType.Sig == ApplicationData.SaveFormat) ? 1 : InParamsTransfer.Segment;
                    FileHeader.AverageCount = 0;
                    // Only 1, 2 and 4 byte samples are handled; any other size frees the buffer
                    // and ends the transfer with 0.
                    switch (AcquisitionConfig.SampleSize)
                    {
                        case 1:
                        {
                            byte[] pi8Buffer = new byte[i32SamplesToSave];
                            //  Copy data from InParamsTransfer.DataBuffer (unmanaged memory) to szBuffer (managed memory)
                            Marshal.Copy (new System.IntPtr(InParamsTransfer.DataBuffer.ToInt64() + (i64StartOffset * AcquisitionConfig.SampleSize)), pi8Buffer, 0, i32SamplesToSave);
                                                    
                            if ((int)SaveType.Float == ApplicationData.SaveFormat)
                            {
                                NorrevelMisc.CsAs_ConvertToVolts(
                                    i32SamplesToSave,
                                    ChannelConfig.InputRange,
                                    AcquisitionConfig.SampleSize,
                                    AcquisitionConfig.SampleOffset,
                                    AcquisitionConfig.SampleRes,
                                    ChannelConfig.DCOffset,
                                    pi8Buffer,
                                    pfBuffer);

                                i32Result = NorrevelMisc.CsAs_SaveFile(szFilename, pfBuffer, (int)SaveType.Float, ref FileHeader);
                            }
                            else
                            {
                                i32Result = NorrevelMisc.CsAs_SaveFile(szFilename, pi8Buffer, ApplicationData.SaveFormat, ref FileHeader);
                            }
                        }
                        break;

                        case 2:
                        {
                            short[]  pi16Buffer = new short[i32SamplesToSave];
                            //  Copy data from InParamsTransfer.DataBuffer (unmanaged memory) to szBuffer (managed memory)
                            Marshal.Copy (new System.IntPtr(InParamsTransfer.DataBuffer.ToInt64() + (i64StartOffset * AcquisitionConfig.SampleSize)), pi16Buffer, 0, i32SamplesToSave);
                            if ((int)SaveType.Float == ApplicationData.SaveFormat)
                            {
                                NorrevelMisc.CsAs_ConvertToVolts(
                                    i32SamplesToSave,
                                    ChannelConfig.InputRange,
                                    AcquisitionConfig.SampleSize,
                                    AcquisitionConfig.SampleOffset,
                                    AcquisitionConfig.SampleRes,
                                    ChannelConfig.DCOffset,
                                    pi16Buffer,
                                    pfBuffer);

                                i32Result = NorrevelMisc.CsAs_SaveFile(szFilename, pfBuffer, (int)SaveType.Float, ref FileHeader);
                            }
                            else
                            {
                                i32Result = NorrevelMisc.CsAs_SaveFile(szFilename, pi16Buffer, ApplicationData.SaveFormat, ref FileHeader);
                            }
                        }
                        break;

                        case 4:
                        {
                            int[]  pi32Buffer = new Int32[i32SamplesToSave];
                            //  Copy data from InParamsTransfer.DataBuffer (unmanaged memory) to szBuffer (managed memory)
                            Marshal.Copy (new System.IntPtr(InParamsTransfer.DataBuffer.ToInt64() + (i64StartOffset * AcquisitionConfig.SampleSize)), pi32Buffer, 0, i32SamplesToSave);
                            if ((int)SaveType.Float == ApplicationData.SaveFormat)
                            {
                                NorrevelMisc.CsAs_ConvertToVolts(
                                    i32SamplesToSave,
                                    ChannelConfig.InputRange,
                                    AcquisitionConfig.SampleSize,
                                    AcquisitionConfig.SampleOffset,
                                    AcquisitionConfig.SampleRes,
                                    ChannelConfig.DCOffset,
                                    pi32Buffer,
                                    pfBuffer);

                                i32Result = NorrevelMisc.CsAs_SaveFile(szFilename, pfBuffer, (int)SaveType.Float, ref FileHeader);
                            }
                            else
                            {
                                i32Result = NorrevelMisc.CsAs_SaveFile(szFilename, pi32Buffer, ApplicationData.SaveFormat, ref FileHeader);
                            }
                        }
                        break;

                        default:
                        {
                            System.Console.Write("\nSampleSize not supported\n");
                            Marshal.FreeHGlobal(InParamsTransfer.DataBuffer);
                            return 0;
                        }
                    }

                    // A save failure clears the return code but the loop goes on, so the remaining
                    // channels are still written.
                    if (i32Result < 0)
                    {
                        // A result of 0 is what Main treats as no completed acquisition, so it
                        // prints no completion message.
                        returnCode = 0;
                        if (NorrevelMisc.CsMiscError == i32Result)
                        {
                            System.Console.Write("\nFile Error: " + NorrevelMisc.CsAs_GetLastFileError());
                        }
                        else
                        {
                            System.Console.Write("\n" + NorrevelMisc.GetErrorMessage(i32Result));
                        }
                    }
                }

                Marshal.FreeHGlobal(InParamsTransfer.DataBuffer);
            }

            return returnCode;
        }                                
    }
}
