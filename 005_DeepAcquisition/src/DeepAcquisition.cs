using System;
using System.Runtime.InteropServices;

using AldaRix;

namespace DeepAcquisition
{
    class DeepAcquisition
    {
        const int CS_PARMS_INI_APPLICATION = 4;
        const int CS_INT_INI_FILE_NOT_FOUND = -15;
        const int CS_INT_INI_ENTRY_NOT_FOUND = 16;
        const int CS_TRIGGER_SOURCES = 1;
        const int CS_INT_INI_ACQUISITION = 2;
        const int CS_INT_INI_CHANNEL = 4;
        const int CS_INT_INI_TRIGGER = 8;
        const short ACTION_COMMIT = 1;
        const short ACTION_START = 2;
        const int CS_CHANNEL = 4;
        const int CS_ACQUISITION = 6;
        const int CS_GET_ACTUAL = 2;
        const int ACQ_STATUS_READY = 0;
        const int SAVE_FORMAT_VOLTS = 2;
        const int SAVE_FORMAT_SIG_FILE = 3;
        const int CS_GAGESCOPE_FILE_ERROR = -32767;

        static int i32Result;

        static AldaRix.SystemInfo SystemInfo;
        static AldaRix.ApplicationData ApplicationData;
        static AldaRix.AcquisitionConfig AcquisitionConfig;
        static AldaRix.ChannelConfig ChannelConfig;

        static IntPtr hSystem = new IntPtr(0);
        static String szIniFile = "DeepAcquisition.ini";

        [STAThread]
        static void Main()
        {
            try
            {
                // Initialize the driver. This function must be called before any other functions.
                i32Result = AldaRix.NorrevelApi.CSInitialize();
                if (0 > i32Result)
                {
                    Console.Write("\n" + NorrevelMisc.GetErrorMessage(i32Result));

                    return;
                }

                // Create a system. This call will return a handle for the system desired. If only
                // one system is installed, the parameters can be set to zero.
                i32Result = AldaRix.NorrevelApi.CSGetSystem(out hSystem, 0, 0, 0, 0);
                if (0 > i32Result)
                {
                    Console.Write("\n" + NorrevelMisc.GetErrorMessage(i32Result));

                    return;
                }

                // Get the new system's information
                SystemInfo = new AldaRix.SystemInfo();
                // The driver uses Size to tell which version of the structure it was given, so it
                // must be set before the call.
                SystemInfo.Size = Marshal.SizeOf(SystemInfo);

                i32Result = AldaRix.NorrevelApi.CSGetSystemInfo(
                    hSystem,
                    ref SystemInfo);
                if (0> i32Result)
                {
                    Console.Write("\n" + NorrevelMisc.GetErrorMessage(i32Result));

                    NorrevelApi.CSFreeSystem(hSystem);
                    return;
                }

                // Print the board name.
                Console.Write("\nBoard Name: " + SystemInfo.BoardName + "\n");

                ChannelConfig= new AldaRix.ChannelConfig();
                ApplicationData = new AldaRix.ApplicationData();

                i32Result = NorrevelMisc.CsAs_LoadConfiguration(
                    hSystem,
                    szIniFile,
                    CS_PARMS_INI_APPLICATION,
                    ref ApplicationData);
                if (0 > i32Result)
                {
                    if (CS_INT_INI_FILE_NOT_FOUND == i32Result)
                    {
                        Console.Write("\nCannot find " + szIniFile + " - using default application parameters");
                    }
                    else
                    {
                        Console.Write("\n" + NorrevelMisc.GetErrorMessage(i32Result));
                        NorrevelApi.CSFreeSystem(hSystem);
                        return;
                    }
                }
                else if (CS_INT_INI_ENTRY_NOT_FOUND == i32Result)
                {
                    Console.Write("\nNo ini entry for application data. Using defaults");
                }

				/* make sure the call to CsAs_ConfigureSystem specifies the correct number of channels
                 */

                int mode = 0;

                i32Result = AldaRix.NorrevelMisc.CsAs_ConfigureSystem(
                    hSystem,
                    SystemInfo.ChannelCount,
                    CS_TRIGGER_SOURCES,
                    szIniFile,
                    ref mode);
                if (0 > i32Result)
                {
                    // A missing ini file is not fatal here, so the driver's default configuration
                    // is kept and the run continues.
                    if (CS_INT_INI_FILE_NOT_FOUND == i32Result)
                    {
                        Console.Write("\nCannot find " + szIniFile + " - using default parameters.\n");
                    }
                    else
                    {
                        Console.Write("\n" + NorrevelMisc.GetErrorMessage(i32Result));
                        NorrevelApi.CSFreeSystem(hSystem);
                        return;
                    }
                }

                // In this step the return value is a set of flags: each set bit marks an ini
                // section that was missing and filled with defaults.
                if (CS_INT_INI_ACQUISITION == (CS_INT_INI_ACQUISITION & i32Result))
                {
                    Console.Write("\nNo ini entry for acquisition. Using defaults.");
                }
                if (CS_INT_INI_CHANNEL == (CS_INT_INI_CHANNEL & i32Result))
                {
                    Console.Write("\nNo ini entry for one or more channels. Using defaults for missing items.");
                }
                if (CS_INT_INI_TRIGGER == (CS_INT_INI_TRIGGER & i32Result))
                {
                    Console.Write("\nNo ini entry for one or more triggers. Using defaults for missing items.");
                }

                //Commit the configuration
                i32Result= NorrevelApi.CSDo(
                    hSystem,
                    ACTION_COMMIT);
                if (0 > i32Result)
                {
                    Console.Write("\n" + NorrevelMisc.GetErrorMessage(i32Result));
                    NorrevelApi.CSFreeSystem(hSystem);
                    return;
                }

                AcquisitionConfig = new AcquisitionConfig();
                AcquisitionConfig.Size = Marshal.SizeOf(AcquisitionConfig);

                // The actual values, after the driver has applied its own limits, decide the
                // depth, sample size and rate that TransferData uses.
                NorrevelApi.CSGet(
                    hSystem,
                    CS_ACQUISITION,
                    CS_GET_ACTUAL,
                    ref AcquisitionConfig);

                // Start the acquisition and wait for it to finish
                i32Result = NorrevelApi.CSDo(
                    hSystem, 
                    ACTION_START);
                if (0 > i32Result)
                {
                    Console.Write("\n" + NorrevelMisc.GetErrorMessage(i32Result));
                    NorrevelApi.CSFreeSystem(hSystem);
                    return;
                }

                // Wait for data
                do
                {
                    i32Result = NorrevelApi.CSGetStatus(hSystem);
                }
                while (ACQ_STATUS_READY != i32Result);

                i32Result = TransferData();

				// The system is released before the result is reported. TransferData must
				// therefore have finished all driver calls by this point.
				NorrevelApi.CSFreeSystem(hSystem);
                if (0 < i32Result)
				{
					if (SAVE_FORMAT_SIG_FILE == ApplicationData.SaveFormat)
					{
						Console.Write("\n\nAcquisition completed.\nAll channels are saved as NorrevelScope SIG files in the current working directory.");
					}
					else
					{
						Console.Write("\nAcquisition completed.\nAll channels are saved as ASCII data files in the current working directory.");
					}
                    Console.WriteLine();
				}
            }
            catch (Exception ex)
            {
                Console.Write("\nCaught unexpected exception " + ex.Message + "\n");
                // The handle may still be zero here if the failure came before CSGetSystem
                // returned.
                NorrevelApi.CSFreeSystem(hSystem);
            }
        }

        /// <summary>
        /// Reads each channel back in padded pages and writes one file per page. Returns 1 if every
        /// checked save succeeded, 0 on an allocation failure, an unsupported sample size or a
        /// failed save, and a negative driver code if a transfer fails.
        /// </summary>
        static int TransferData()
        {
            // Create an input params structure
            AldaRix.InParamsTransferData inParams = new AldaRix.InParamsTransferData();

            // And an output params structure
            AldaRix.OutParamsTransferData outParams = new AldaRix.OutParamsTransferData();

            // Get the actual depth of acquisition to know how much data to read back
            long minStartAddress;
            long maxTransferLength;
            int pageSize = ApplicationData.PageSize;

            // Buffer of floats to convert raw data values to volts
            float[] VoltsBuffer;

            // Handles extraData overlap issue
            int extraData = 32;
            VoltsBuffer = new float[pageSize + extraData];

            // Determine the earliest valid start address.
            minStartAddress = AcquisitionConfig.TriggerDelay + AcquisitionConfig.Depth - AcquisitionConfig.SegmentSize;

            if (ApplicationData.TransferStartPosition < minStartAddress)
            {
                Console.Write("\nInvalid Start Address was changed from {0} to {1}\n", ApplicationData.TransferStartPosition, minStartAddress);
                ApplicationData.TransferStartPosition = minStartAddress;
            }

            // Determine the maximum possible length of the channel from the start address.
            maxTransferLength = Math.Max(0, AcquisitionConfig.TriggerDelay + AcquisitionConfig.Depth - ApplicationData.TransferStartPosition);

            if (ApplicationData.TransferLength > maxTransferLength)
            {
                Console.Write("\nInvalid Transfer Length was changed from {0} to {1}\n", ApplicationData.TransferLength, maxTransferLength);
                ApplicationData.TransferLength = maxTransferLength;
            }

            // Determine the total number of pages being transferred. This is simply the TransferLength 
            // divided by the page size.
            String numberString = String.Format("{0}", (ApplicationData.TransferLength + pageSize - 1) / pageSize);
            Int32 numPageNumChars = numberString.Length;

            // Determine the number of channels being transferred. This will be used to compute the
            // number of leading zeros for the channel number
            numberString = String.Format("{0}", SystemInfo.ChannelCount);
            Int32 numChannelNumChars = numberString.Length;

            // Create a format string with the appropriate number of leading zeros.
            String formatString = String.Format("{{0}}_CH{{1:D{0}}}-{{2:D{1}}}.dat", numChannelNumChars, numPageNumChars);

            // Specify the default transfer mode
            inParams.Mode = Convert.ToInt32(AldaRix.Txfer.Default);

            // Transfer the first segment
            inParams.Segment = 1;

            // Determine the channel index increment based on the number of channels
            // interleaved in memory
            Int32 channelIndexIncrement = NorrevelMisc.CsAs_CalculateChannelIndexIncrement(ref AcquisitionConfig, ref SystemInfo);

            // Specify a pageNumber variable to be inserted into a filename
            Int32 pageNumber;

            bool successfulSaveFile = true;
            int channelIndex;
            // Channel indexes are 1-based and run up to ChannelCount inclusive.
            for (channelIndex = 1; channelIndex <= SystemInfo.ChannelCount; channelIndex += channelIndexIncrement)
            {
                // Each channel restarts at the same clamped start position, because the page loop
                // advances StartAddress.
                inParams.StartAddress = ApplicationData.TransferStartPosition;

                // Setup the page size
                inParams.Length = pageSize;

                inParams.Channel = 1;

                // Start the pageNumber
                pageNumber = 1;

                // Setup the total length to transfer
                long transferLength = ApplicationData.TransferLength;

                // Set up the raw data buffer. If multiple transfers occur, the same buffer will be used.
                try
                {
                    // One unmanaged buffer per channel is sized for a padded page in bytes and
                    // reused for every page. It is freed on each exit path that leaves after
                    // allocation.
                    inParams.DataBuffer = Marshal.AllocHGlobal((IntPtr)((long)(pageSize + extraData) * AcquisitionConfig.SampleSize));
                }
                catch (OutOfMemoryException MemEx)
                {
                    Console.Write("\nAllocation error occurred: '{0}'\n", MemEx);
                    // A return of 0 tells Main the saves did not succeed, so no completion message
                    // is printed.
                    return 0;
                }


                while (transferLength > 0)
                {
                    long savedLength = 0, startOffset = 0;

                    if (transferLength >= pageSize)
                    {
                        inParams.Length = pageSize;
                    }
                    else
                    {
                        inParams.Length = transferLength;
                    }

                    // Every request asks for extraData samples beyond the page, so a shifted
                    // actual start still leaves a full page past the skip. The raw buffer and
                    // VoltsBuffer are both sized pageSize + extraData to hold this.
                    inParams.Length += extraData;

                    // Stop once the start address is past the end of the acquisition
                    if (inParams.StartAddress >= AcquisitionConfig.TriggerDelay + AcquisitionConfig.Depth)
                    {
                        break;
                    }

                    // The c# compile will fail unless an explicit conversion of a signed 
                    // integer value to a signed short value is made.
                    inParams.Channel = Convert.ToInt16(channelIndex);

                    // Perform the actual transfer
                    i32Result = NorrevelApi.CSTransfer(
                        hSystem,
                        ref inParams,
                        out outParams);

                    if (0 > i32Result)
                    {
                        // An error occurred trying to transfer data to the application buffer
                        Console.Write("\n" + NorrevelMisc.GetErrorMessage(i32Result));

                        // Free the raw buffer
                        Marshal.FreeHGlobal(inParams.DataBuffer);
                        // A negative driver code goes back to Main. Main treats anything not above
                        // zero as no completion, the same as 0.
                        return i32Result;
                    }


                    // Samples kept for this page: the returned length, capped at one page, because
                    // the transfer asks for the page plus extraData extra samples. With PageSize
                    // 4096 and a full return, savedLength is 4096.
                    savedLength = (outParams.ActualLength < ApplicationData.PageSize) ? outParams.ActualLength : ApplicationData.PageSize;
                    // The driver may begin the transfer earlier than the requested address. The
                    // gap between the two is the number of leading samples to skip in the buffer.
                    // Example: a requested start of 1000 and an actual start of 992 give a skip of
                    // 8.
                    startOffset = inParams.StartAddress - outParams.ActualStart;
                    // A negative gap means the driver started later than requested. Nothing is
                    // skipped, and the header start moves to where the data really begins.
                    if (startOffset < 0)
                    {
                        startOffset = 0;
                        inParams.StartAddress = outParams.ActualStart;
                    }

                    // This applies only to a short final page. There the skipped leading samples
                    // are not valid page data, so they come off the count. A full page keeps
                    // pageSize samples, because the extraData padding already covers the skip.
                    if (savedLength < ApplicationData.PageSize)
                    {
                        savedLength -= startOffset;
                    }

                    // Generate the name of the file to save
                    String filename = String.Format(formatString, ApplicationData.SaveFileName, channelIndex, pageNumber);

                    // Get the actual configuration of the channel
                    ChannelConfig.Size = Marshal.SizeOf(ChannelConfig);
                    // The channel config is read for every page because the file header and the
                    // voltage conversion need this channel's input range and DC offset.
                    ChannelConfig.ChannelIndex = channelIndex;
                    i32Result = NorrevelApi.CSGet(
                        hSystem,
                        CS_CHANNEL,
                        CS_GET_ACTUAL,
                        ref ChannelConfig);

                    // Create the file header
                    FileHeaderStruct FileHeader = new FileHeaderStruct();

                    // Fill out the file header. This information will be written in the NorrevelScope SIG file header.
                    // Current information includes: Start location, length of data (page size), sample rate,
                    // timestamp, sample size, sample bits, sample offset, sample resolution,
                    // input range (from channel config), DC offset (from channel config), segment
                    // count, segment number and average count.
                    FileHeader.Start = inParams.StartAddress;
                    FileHeader.Length = savedLength;
                    FileHeader.SampleRate = AcquisitionConfig.SampleRate;
                    // No time stamp is written to the header.
                    FileHeader.TimeStamp = NorrevelMisc.NoTimeStampValue;
                    FileHeader.SampleSize = AcquisitionConfig.SampleSize;
                    FileHeader.SampleBits = AcquisitionConfig.SampleBits;
                    FileHeader.SampleOffset = AcquisitionConfig.SampleOffset;
                    FileHeader.SampleRes = AcquisitionConfig.SampleRes;
                    FileHeader.InputRange = ChannelConfig.InputRange;
                    FileHeader.DCOffset = ChannelConfig.DCOffset;
                    // SIG files always carry one segment numbered 1. Other formats record the
                    // configured segment count and the transferred segment.
                    FileHeader.SegmentCount = (SAVE_FORMAT_SIG_FILE == ApplicationData.SaveFormat) ? 1 : ApplicationData.TransferSegmentCount;
                    FileHeader.SegmentNumber = (SAVE_FORMAT_SIG_FILE == ApplicationData.SaveFormat) ? 1 : inParams.Segment;

                    // No averaging
                    FileHeader.AverageCount = 0;

                    // Save the transferred data to a file
                    switch (AcquisitionConfig.SampleSize)
                    {
                        // If the data is 8-bit or less.
                        case 1:
                            // Create a byte buffer with by-passed start length
                            byte[] ByteBuffer = new byte[savedLength];

                            // Copy the raw data from the acquisition buffer starting at
                            // the transfer start to the end of that buffer.
                            Marshal.Copy(
                                new IntPtr(inParams.DataBuffer.ToInt64() + (startOffset * AcquisitionConfig.SampleSize)),
                                ByteBuffer,
                                0,
                                Convert.ToInt32(savedLength));

                            // Check to see if the data is saved as voltages or as raw values
                            if (SAVE_FORMAT_VOLTS == ApplicationData.SaveFormat)
                            {
                                NorrevelMisc.CsAs_ConvertToVolts(
                                        savedLength,                      // Length of byte buffer
                                        ChannelConfig.InputRange,
                                        AcquisitionConfig.SampleSize,     // Number of bytes per sample
                                        AcquisitionConfig.SampleOffset,   // Code value for MINIMUM signed value.
                                        AcquisitionConfig.SampleRes,      // Used to scale raw data to volts
                                        ChannelConfig.DCOffset,
                                        ByteBuffer,                       // Buffer of raw data values (8 bits is a Byte)
                                        VoltsBuffer);                     // Buffer of calculated voltage values
                                i32Result = NorrevelMisc.CsAs_SaveFile(
                                              filename,                      // File name
                                              VoltsBuffer,                   // Voltage values to save
                                              SAVE_FORMAT_VOLTS,             // Save the file as voltage values
                                              ref FileHeader);               // Data about the capture
                            }
                            else
                            {
                                i32Result = NorrevelMisc.CsAs_SaveFile(
                                              filename,                      // File name
                                              ByteBuffer,                    // Raw data to save
                                              ApplicationData.SaveFormat,   // Save the file as a CSV file or SIG file
                                              ref FileHeader);               // Data about the capture
                            }
                            break;

                        // If the data is 16-bit or less.
                        case 2:
                            // Create a 16-bit buffer
                            short[] ShortBuffer = new short[savedLength];

                            // Copy the raw data from the acquisition buffer starting at
                            // the transfer start to the end of that buffer.
                            Marshal.Copy(
                                new IntPtr(inParams.DataBuffer.ToInt64() + (startOffset * AcquisitionConfig.SampleSize)),
                                ShortBuffer,
                                0,
                                Convert.ToInt32(savedLength));

                            // Check to see if the data is saved as voltages or as raw values
                            if (SAVE_FORMAT_VOLTS == ApplicationData.SaveFormat)
                            {
                                NorrevelMisc.CsAs_ConvertToVolts(
                                        savedLength,                      // Length of byte buffer
                                        ChannelConfig.InputRange,
                                        AcquisitionConfig.SampleSize,     // Number of bytes per sample
                                        AcquisitionConfig.SampleOffset,   // Code value for MINIMUM signed value.
                                        AcquisitionConfig.SampleRes,      // Used to scale raw data to volts
                                        ChannelConfig.DCOffset,
                                        ShortBuffer,                      // Buffer of raw data values (16 bits is a Short)
                                        VoltsBuffer);                     // Buffer of calculated voltage values
                                i32Result = NorrevelMisc.CsAs_SaveFile(
                                              filename,                    // File name
                                              VoltsBuffer,                 // Voltage values to save
                                              SAVE_FORMAT_VOLTS,           // Save the file as voltage values
                                              ref FileHeader);             // Data about the capture
                            }
                            else
                            {
                                i32Result = NorrevelMisc.CsAs_SaveFile(
                                              filename,                    // File name
                                              ShortBuffer,                 // Raw data to save
                                              ApplicationData.SaveFormat, // Save the file as a CSV file or SIG file
                                              ref FileHeader);             // Data about the capture
                            }
                            break;

                        // If the data is 32-bit or less.
                        case 4:
                            // Create a 32-bit buffer
                            int[] IntBuffer = new int[savedLength];

                            // Copy the raw data from the acquisition buffer starting at
                            // the transfer start to the end of that buffer.
                            Marshal.Copy(
                                new IntPtr(inParams.DataBuffer.ToInt64() + (startOffset * AcquisitionConfig.SampleSize)),
                                IntBuffer,
                                0,
                                Convert.ToInt32(savedLength));

                            // Check to see if the data is saved as voltages or as raw values
                            if (SAVE_FORMAT_VOLTS == ApplicationData.SaveFormat)
                            {
                                NorrevelMisc.CsAs_ConvertToVolts(
                                        savedLength,                      // Length of byte buffer
                                        ChannelConfig.InputRange,
                                        AcquisitionConfig.SampleSize,     // Number of bytes per sample
                                        AcquisitionConfig.SampleOffset,   // Code value for MINIMUM signed value.
                                        AcquisitionConfig.SampleRes,      // Used to scale raw data to volts
                                        ChannelConfig.DCOffset,
                                        IntBuffer,                        // Buffer of raw data values (32 bits is an Int)
                                        VoltsBuffer);                     // Buffer of calculated voltage values
                                i32Result = NorrevelMisc.CsAs_SaveFile(
                                              filename,                    // File name
                                              VoltsBuffer,                 // Voltage values to save
                                              SAVE_FORMAT_VOLTS,           // Save the file as voltage values
                                              ref FileHeader);             // Data about the capture
                            }
                            else
                            {
                                i32Result = NorrevelMisc.CsAs_SaveFile(
                                              filename,                    // File name
                                              IntBuffer,                   // Raw data to save
                                              ApplicationData.SaveFormat, // Save the file as a CSV file or SIG file
                                              ref FileHeader);             // Data about the capture
                            }
                            break;

                        // If the data is larger than 32-bits
                        default:
                            Console.Write("\nSampleSize not supported\n");
                            Marshal.FreeHGlobal(inParams.DataBuffer);

                            return 0;
                    }



                    // Each page's save result is checked. A failed page is reported and the
                    // remaining pages and channels are still tried.
                    if (0 > i32Result)
                    {
                        successfulSaveFile = false;

                        // File errors carry their own message from the file layer rather than from the
                        // driver error table.
                        if (CS_GAGESCOPE_FILE_ERROR == i32Result)
                        {
                            Console.Write("\nFile Error: " + NorrevelMisc.CsAs_GetLastFileError());
                        }
                        else
                        {
                            Console.Write("\n" + NorrevelMisc.GetErrorMessage(i32Result));
                        }
                    }

                    pageNumber += 1;
                    // The remaining length drops by the samples kept, while the address below
                    // always moves by a whole page. A short page therefore ends the loop only once
                    // transferLength reaches zero or below.
                    transferLength -= savedLength;
                    // Pages are addressed on fixed pageSize steps from the start position,
                    // whatever the driver returned, so page N always begins at start + (N-1) *
                    // pageSize.
                    inParams.StartAddress += pageSize;
                }

                // Free the raw buffer
                Marshal.FreeHGlobal(inParams.DataBuffer);
            }
            // A return of 1 means every checked save succeeded. Main prints the completion text
            // only when the result is above zero.
            return successfulSaveFile ? 1 : 0;
        }
    }
}
