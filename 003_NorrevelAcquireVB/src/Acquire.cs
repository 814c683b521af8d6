/*
 * Runs one capture on a digitizer and saves each channel's samples to disk. Main initializes the
 * driver, gets a system handle and loads application and hardware settings from Acquire.ini, using
 * defaults when the file or a section is missing. It then commits the settings, starts the capture
 * and polls the status until it is ready. TransferData then reads each channel into one unmanaged
 * buffer and writes one .dat file per channel. The two methods share static fields, chiefly the
 * handle, SystemInfo, AppData and Result; TransferData relies on Main having filled SystemInfo and
 * AppData first.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using AldaRix;

namespace NorrevelAcquireVB
{
    class Acquire
    {
        /// <summary>
        /// Returned when Acquire.ini is absent; both ini loads treat it as non-fatal and carry on
        /// with defaults.
        /// </summary>
        const int CS_FILE_NOT_FOUND = -15;
        /// <summary>
        /// Picked out at save time only to put a "File Error:" prefix on the message.
        /// </summary>
        const int CS_FILE_ACCESS_ERROR = -32767;
        const int APP_DATA_CONFIG = 4;
        /// <summary>
        /// Action codes for CSDo; Main commits the configuration before it starts the capture.
        /// </summary>
        const short ACTION_COMMIT = 1;
        const short ACTION_START = 2;
        const int CS_CURRENT_CONFIGURATION = 1;
        /// <summary>
        /// The second CSGet argument chooses which structure is read (channel or acquisition), and
        /// CS_CURRENT_CONFIGURATION chooses which copy of it.
        /// </summary>
        const int CS_CHANNEL = 4;
        const int CS_ACQUISITION = 6;
        /// <summary>
        /// Compared with AppData.SaveFormat: the volt format converts raw samples to floats before
        /// saving, and the Norrevel format forces single-segment header fields and changes the
        /// final message.
        /// </summary>
        const int SAVE_AS_FORMAT_VOLT = 2;
        const int SAVE_AS_FORMAT_NORREVEL = 3;

        /// <summary>
        /// Shared status of the most recent API call; each call overwrites it, and the polling loop
        /// in Main reuses it for status values.
        /// </summary>
        static int Result;
        /// <summary>
        /// Handle from CSGetSystem used by every later driver call; released by CSFreeSystem at the
        /// end of Main.
        /// </summary>
        static IntPtr hSystem;
        static int Mode;
        
        // declare message string for error message
        static StringBuilder szMsg = new StringBuilder(256);

        // data structures defined in the AldaRix API
        static AldaRix.SystemInfo SystemInfo = new AldaRix.SystemInfo();
        /// <summary>
        /// Filled from Acquire.ini or left at its defaults; TransferData clamps its
        /// TransferStartPosition and TransferLength in place.
        /// </summary>
        static AldaRix.ApplicationData AppData = new AldaRix.ApplicationData();
        static AldaRix.AcquisitionConfig AcquisitionConfig = new AldaRix.AcquisitionConfig();
        /// <summary>
        /// Reused for every channel; TransferData sets ChannelIndex before each read.
        /// </summary>
        static AldaRix.ChannelConfig ChannelConfig = new AldaRix.ChannelConfig();
        static AldaRix.TriggerConfig TriggerConfig = new AldaRix.TriggerConfig();
        /// <summary>
        /// Read twice: once for application data and once for the hardware settings.
        /// </summary>
        const string szIniFile = "Acquire.ini";

        [STAThread]
        public static void Main()
        {
            // No handle exists yet, so a failure here or in CSGetSystem just prints the message
            // and exits; each later failure in Main frees the handle before returning.
            Result = NorrevelApi.CSInitialize();
            if( Result < 0 )
            {
                Console.WriteLine(NorrevelMisc.GetErrorMessage(Result));
                return;
            }
            
            // get system handle
            Result = NorrevelApi.CSGetSystem(out hSystem, 0, 0, 0, 0);
            if( Result < 0 )
            {
                Console.WriteLine(NorrevelMisc.GetErrorMessage(Result));
                return;
            }
			
            // get system information from the driver
            SystemInfo.Size = Marshal.SizeOf(SystemInfo);
            // ChannelCount and SampleSize from this structure later size the configuration, the
            // transfer loop and the buffer.
            Result = NorrevelApi.CSGetSystemInfo(hSystem, ref SystemInfo);
            if(Result<0)
            {
                Console.WriteLine(NorrevelMisc.GetErrorMessage(Result));
                NorrevelApi.CSFreeSystem(hSystem);
                return;
            }
            Console.WriteLine();
            Console.WriteLine("Board Name: " + SystemInfo.BoardName);

            // load the application data from the initialization file Acquire.ini
            Result = NorrevelMisc.CsAs_LoadConfiguration(hSystem, szIniFile, APP_DATA_CONFIG, ref AppData);
            // A missing ini file is tolerated; any other negative result is fatal.
            if( Result < 0 )
            {
                if(CS_FILE_NOT_FOUND == Result)
                {
                    Console.WriteLine("Cannot find Acquire.ini - using default application parameters");
                }
                else
                {
                    Console.WriteLine(NorrevelMisc.GetErrorMessage(Result));
                    // Free system is required before existing the program
                    NorrevelApi.CSFreeSystem(hSystem);
                    return;
                }
            }
            else
            {
				// A non-negative result of CsUsingDefaultAppData means the file exists but holds
				// no application data section.
				if(NorrevelMisc.CsUsingDefaultAppData == Result)
					Console.WriteLine("No ini entry found for application data - using defaults");
            }
            // Loads acquisition, channel and trigger settings for SystemInfo.ChannelCount
            // channels, with the same tolerance for a missing file.
            Result = NorrevelMisc.CsAs_ConfigureSystem(hSystem,SystemInfo.ChannelCount,1,szIniFile,ref Mode);
            if(Result<0)
            {
                if(CS_FILE_NOT_FOUND == Result)
                {
                    Console.WriteLine("Cannot find Acquire.ini - using default parameters.");
                }
                else
                {
                    Console.WriteLine(NorrevelMisc.GetErrorMessage(Result));
                    // Free system is required before existing the program
                    NorrevelApi.CSFreeSystem(hSystem);
                    return;
                }
            }
            
            
            // On success the result is a bit mask of the acquisition, channel and trigger entries
            // missing, each filled with defaults.
            if((Result & NorrevelMisc.CsUsingDefaultAcqData) == NorrevelMisc.CsUsingDefaultAcqData)	// the CsAs_ConfigureSystem function returns a integer.
            {								// Each bit informatin is explained in the API 
                Console.WriteLine("No ini entry for acquisition. Using defaults.");
            }
            // Each test requires every bit of the mask to be set in Result, so the three messages
            // can appear independently of one another.
            if((Result & NorrevelMisc.CsUsingDefaultChannelData) == NorrevelMisc.CsUsingDefaultChannelData)
            {
                Console.WriteLine("No ini entry for one or more channels. Using defaults for missing items.");
            }
            if((Result & NorrevelMisc.CsUsingDefaultTriggerData) == NorrevelMisc.CsUsingDefaultTriggerData)
            {
                Console.WriteLine("No ini entry for one or more triggers. Using defaults for missing items.");
            }

            // commit the configuration to the system
            Result = NorrevelApi.CSDo(hSystem, ACTION_COMMIT);
            // Settings go to the hardware only on commit, so starting before this would use the
            // previous configuration.
            if( Result < 0 )
            {
                Console.WriteLine(NorrevelMisc.GetErrorMessage(Result));
                // Free system is required before existing the program
                NorrevelApi.CSFreeSystem(hSystem);
                return;
            }

            // begin acquisition
            Result = NorrevelApi.CSDo(hSystem, ACTION_START);
            if( Result < 0 )
            {
                Console.WriteLine(NorrevelMisc.GetErrorMessage(Result));
                // Free system is required before existing the program
                NorrevelApi.CSFreeSystem(hSystem);
                return;
            }

            //  wait until acquisition is completed.
            while( (int)Status.Ready != Result )
                Result = NorrevelApi.CSGetStatus(hSystem);

            // The per-sample byte size from the driver sets the size of the transfer buffer; Main
            // frees the handle afterwards even when TransferData returns early.
            TransferData((uint)SystemInfo.SampleSize);

            // Free system is required before existing the program
            NorrevelApi.CSFreeSystem(hSystem);
        }

        
        /// <summary>
        /// Reads every channel of segment 1, trims the data to the requested window, then saves
        /// each channel in the format given by AppData.SaveFormat.
        /// </summary>
        public static void TransferData( UInt32 SampleSize )
        {
            string szFileName;
            Int32 Channel;
            IntPtr ptrMemBuffer = IntPtr.Zero;
            AldaRix.InParamsTransferData InParams = new AldaRix.InParamsTransferData();
            AldaRix.OutParamsTransferData OutParams;
			Byte[] pbtData = null;
			Int16[] pi16Data = null;
			Int32[] pi32Data = null;
			// Stays empty unless the volt format is chosen, in which case it is reallocated per
			// channel.
			Single[] pfVoltData = { };
			AldaRix.FileHeaderStruct FileHeader = new AldaRix.FileHeaderStruct();
            //  0 : fail, 1 : success
            Int32 AcquisitionStatus = 1;
            // Added to the read length so that the requested samples still fit alongside the
            // header space the transfer includes.
            Int32 HeaderSize = 64;


            // obtain the current acquisition system configurations from the driver.
            AcquisitionConfig.Size = Marshal.SizeOf(AcquisitionConfig);
            // what is the current acquisition parameters
            Result = NorrevelApi.CSGet(hSystem, CS_ACQUISITION, CS_CURRENT_CONFIGURATION, ref AcquisitionConfig);
            if( Result < 0 )
            {
                NorrevelApi.CSGetErrorString(Result, szMsg, szMsg.Capacity);
                Console.WriteLine(szMsg);
                return;
            }

            try
            {
                // Reset acquisition task flag
                AcquisitionStatus = 1;

                // Setup the parameters to read the acquired data

                //  '*******' NOTE '*******'
                //  Acquisition start position = AcquisitionConfig.TriggerDelay + AcquisitionConfig.Depth - AcquisitionConfig.SegmentSize
                //  Acquisition end position = AcquisitionConfig.TriggerDelay + AcquisitionConfig.Depth
                //  '***********************'

                long lAcqStartPos = AcquisitionConfig.TriggerDelay + AcquisitionConfig.Depth - AcquisitionConfig.SegmentSize;
                // Raises the start to the first captured sample; e.g. delay 100, depth 4096 and
                // segment size 4096 give a start of 100, so a requested start of 0 becomes 100.
                if (AppData.TransferStartPosition < lAcqStartPos)
                    AppData.TransferStartPosition = lAcqStartPos;

                // The transfer length is capped at the samples between the start position and the
                // end of the captured window (trigger delay plus depth); e.g. delay 0, depth 8192,
                // segment size 8192 gives a start of 0 and a cap of 8192; past the end, a cap of 0.
                long lMaxTransferLength = Math.Max(0, AcquisitionConfig.TriggerDelay + AcquisitionConfig.Depth - AppData.TransferStartPosition);
                if (AppData.TransferLength > lMaxTransferLength)
                    AppData.TransferLength = lMaxTransferLength;

                // HeaderSize must be added because of the HeaderSize included in data structure.
                int nPointsToRead;
                // Caps the read length at Int32.MaxValue so the sum cannot overflow the int; e.g.
                // a transfer length of 4096 reads 4160 points.
                if (AppData.TransferLength + HeaderSize > Int32.MaxValue)
                {
                    nPointsToRead = Int32.MaxValue;
                }
                else
                {
                    nPointsToRead = (int)(AppData.TransferLength + HeaderSize);
                }

                InParams.Mode = Convert.ToInt32(Txfer.Default);
                InParams.Segment = 1;
                InParams.Length = nPointsToRead;
                InParams.StartAddress = AppData.TransferStartPosition;
                // Buffer bytes equal points times bytes per sample, e.g. 4160 × 2 = 8320. The
                // finally block frees it even when a return inside the try block exits early.
                ptrMemBuffer = Marshal.AllocHGlobal((IntPtr)(nPointsToRead * Convert.ToInt64(SampleSize)));
                InParams.DataBuffer = ptrMemBuffer;

                // The loop steps the channel index by this value; e.g. 4 channels with an
                // increment of 2 transfer channels 1 and 3.
                int nChannelIncrement = NorrevelMisc.CsAs_CalculateChannelIndexIncrement(ref AcquisitionConfig, ref SystemInfo);
                int nNumberOfTransfer = Convert.ToInt16(SystemInfo.ChannelCount);

                for (Channel = 1; Channel <= nNumberOfTransfer; Channel += nChannelIncrement)
                {
                    InParams.Channel = Convert.ToInt16(Channel);
                    // Fills the shared buffer and reports through OutParams where the data
                    // actually starts and how many samples it holds; each channel overwrites the
                    // previous one.
                    Result = NorrevelApi.CSTransfer(hSystem, ref InParams, out OutParams);
                    if (Result < 0)
                    {
                        NorrevelApi.CSGetErrorString(Result, szMsg, szMsg.Capacity);
                        Console.WriteLine(szMsg);
                        // Returning here still runs the finally block, so the buffer is freed.
                        return;
                    }

                    // check vertical configurations for CsAs_ConvertToVolts function.
                    ChannelConfig.Size = Marshal.SizeOf(ChannelConfig);
                    ChannelConfig.ChannelIndex = Channel;
                    // Reads this channel's input range and DC offset for the header and for volt
                    // conversion.
                    Result = NorrevelApi.CSGet(
                        hSystem,
                        CS_CHANNEL,
                        CS_CURRENT_CONFIGURATION,
                        ref ChannelConfig);
                    if (Result < 0)
                    {
                        NorrevelApi.CSGetErrorString(Result, szMsg, szMsg.Capacity);
                        Console.WriteLine(szMsg);
                        return;
                    }

                    // Save data to a file.
                    szFileName = AppData.SaveFileName + "_CH" + Channel.ToString() + ".dat";

                    // Calculate start pointer by using start offset
                    Int64 startOffset = InParams.StartAddress - OutParams.ActualStart;
                    // If the data starts after the requested address, nothing is skipped and the
                    // header start moves to the actual start. Otherwise the gap is skipped; e.g.
                    // requested 100, actual 96 gives an offset of 4 samples.
                    if (startOffset < 0)
                    {
                        startOffset = 0;
                        InParams.StartAddress = OutParams.ActualStart;
                    }
                    // Drops the skipped samples from the count, so with an offset of 4 a length of
                    // 4160 becomes 4156.
                    OutParams.ActualLength -= startOffset;
                    // Saves the smaller of the requested length and what remains after the offset.
                    int nPointsToSave;

                    // Calculate size of transferred data
                    if (AppData.TransferLength > OutParams.ActualLength)
                        nPointsToSave = (int)OutParams.ActualLength;
                    else
                        nPointsToSave = (int)AppData.TransferLength;

                    // Built-in file header for Norrevel raw file(.sig)
                    FileHeader.Start = InParams.StartAddress;
                    FileHeader.Length = nPointsToSave;
                    FileHeader.TimeStamp = NorrevelMisc.NoTimeStampValue;
                    FileHeader.SampleRate = AcquisitionConfig.SampleRate;
                    FileHeader.SampleSize = AcquisitionConfig.SampleSize;
                    FileHeader.SampleBits = AcquisitionConfig.SampleBits;
                    FileHeader.SampleOffset = AcquisitionConfig.SampleOffset;
                    FileHeader.SampleRes = AcquisitionConfig.SampleRes;
                    FileHeader.InputRange = ChannelConfig.InputRange;
                    FileHeader.DCOffset = ChannelConfig.DCOffset;
                    // The Norrevel format always records segment 1 of 1; other formats copy the
                    // segment count and the segment that was read.
                    if (SAVE_AS_FORMAT_NORREVEL == AppData.SaveFormat)
                    {
                        FileHeader.SegmentCount = 1;
                        FileHeader.SegmentNumber = 1;
                    }
                    else
                    {
                        FileHeader.SegmentCount = AcquisitionConfig.SegmentCount;
                        FileHeader.SegmentNumber = InParams.Segment;
                    }
                    FileHeader.AverageCount = 0;

                    // Sized one element longer than the point count, like the raw arrays below.
                    if (SAVE_AS_FORMAT_VOLT == AppData.SaveFormat)
                        pfVoltData = new float[nPointsToSave + 1];

                    // Chooses the element type by bytes per sample (1, 2 or 4); any other size
                    // writes no file for that channel.
                    switch (Convert.ToInt16(SystemInfo.SampleSize))
                    {
                        case 1:
                            pbtData = new Byte[nPointsToSave + 1];
                            // Copying begins startOffset samples past the buffer start and copies
                            // only nPointsToSave elements, so the extra last array element stays
                            // zero.
                            Marshal.Copy(new IntPtr(InParams.DataBuffer.ToInt64() + (startOffset * AcquisitionConfig.SampleSize)), pbtData, 0, nPointsToSave);
                            if (SAVE_AS_FORMAT_VOLT == AppData.SaveFormat)
                            {
                                NorrevelMisc.CsAs_ConvertToVolts(nPointsToSave, ChannelConfig.InputRange, AcquisitionConfig.SampleSize, AcquisitionConfig.SampleOffset, AcquisitionConfig.SampleRes, ChannelConfig.DCOffset, pbtData, pfVoltData);
                                Result = NorrevelMisc.CsAs_SaveFile(szFileName, pfVoltData, SAVE_AS_FORMAT_VOLT, ref FileHeader);
                            }
                            else
                                Result = NorrevelMisc.CsAs_SaveFile(szFileName, pbtData, AppData.SaveFormat, ref FileHeader);
                            break;
                        case 2:
                            pi16Data = new Int16[nPointsToSave + 1];
                            Marshal.Copy(new IntPtr(InParams.DataBuffer.ToInt64() + (startOffset * AcquisitionConfig.SampleSize)), pi16Data, 0, nPointsToSave);
                            if (SAVE_AS_FORMAT_VOLT == AppData.SaveFormat)
                            {
                                NorrevelMisc.CsAs_ConvertToVolts(nPointsToSave, ChannelConfig.InputRange, AcquisitionConfig.SampleSize, AcquisitionConfig.SampleOffset, AcquisitionConfig.SampleRes, ChannelConfig.DCOffset, pi16Data, pfVoltData);
                                Result = NorrevelMisc.CsAs_SaveFile(szFileName, pfVoltData, SAVE_AS_FORMAT_VOLT, ref FileHeader);
                            }
                            else
                                Result = NorrevelMisc.CsAs_SaveFile(szFileName, pi16Data, AppData.SaveFormat, ref FileHeader);
                            break;
                        case 4:
                            pi32Data = new Int32[nPointsToSave + 1];
                            Marshal.Copy(new IntPtr(InParams.DataBuffer.ToInt64() + (startOffset * AcquisitionConfig.SampleSize)), pi32Data, 0, nPointsToSave);
                            if (SAVE_AS_FORMAT_VOLT == AppData.SaveFormat)
                            {
                                NorrevelMisc.CsAs_ConvertToVolts(nPointsToSave, ChannelConfig.InputRange, AcquisitionConfig.SampleSize, AcquisitionConfig.SampleOffset, AcquisitionConfig.SampleRes, ChannelConfig.DCOffset, pi32Data, pfVoltData);
                                Result = NorrevelMisc.CsAs_SaveFile(szFileName, pfVoltData, SAVE_AS_FORMAT_VOLT, ref FileHeader);
                            }
                            else
                                Result = NorrevelMisc.CsAs_SaveFile(szFileName, pi32Data, AppData.SaveFormat, ref FileHeader);
                            break;
                    }
                    // A failed save marks the run as failed, but the loop goes on to the remaining
                    // channels.
                    if (Result < 0)
                    {
                        AcquisitionStatus = 0;
                        if (CS_FILE_ACCESS_ERROR == Result)
                            Console.WriteLine("File Error: " + NorrevelMisc.CsAs_GetLastFileError());
                        else
                            Console.WriteLine(NorrevelMisc.CsAs_GetLastFileError());
                    }
                }
                
                // Printed after the loop even when a save failed; the success line below appears
                // only if every save succeeded.
                Console.WriteLine("Acquisition completed.");
                if (AcquisitionStatus == 1)
                {
                    if (SAVE_AS_FORMAT_NORREVEL == AppData.SaveFormat)
                        Console.WriteLine("All channels are saved as NorrevelScope SIG files in the current working directory.");
                    else
                        Console.WriteLine("All channels are saved as ASCII data files in the current working directory.");
                }
            }
            catch(System.Exception)
            {
                // Show error messages
                Console.WriteLine("Acquisition Aborted.");
            }
            finally
            {
                // free data buffer
                if (!InParams.DataBuffer.Equals(IntPtr.Zero))
                {
                    // Zeroing the pointer after freeing it means the memory cannot be freed a
                    // second time through InParams.
                    Marshal.FreeHGlobal(InParams.DataBuffer);
                    InParams.DataBuffer = IntPtr.Zero;
                }
            }
        }
    }
}
