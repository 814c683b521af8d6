using System;
using AldaRix;

namespace Acquire
{
	class Acquire
	{
		//-----------------------------------------------------------------
		//                       Global definitions
		//-----------------------------------------------------------------
		static IntPtr hSystem = (IntPtr)0;
		static int i32Result;
		static SystemInfo SystemInfo;
		static ApplicationData ApplicationData;
		static AcquisitionConfig AcquisitionConfig;
		static ChannelConfig ChannelConfig;
		static string szIniFile = "Acquire.ini";		// Acquire.INI File

        /// <summary>
        /// Norrevel Acquisition Example:
        /// 
        /// Single acquisition and transfer to disk with calibrated data
        /// For this example the system will be configured using the Acquire.INI file
        /// which contains the application's parameters.
        /// </summary>
        /// 
        [STAThread]
		static void Main()
		{
			try
			{
				// before starting, make sure the PC is equipped with a Norrevel board, if not, then programm will be pended.
				i32Result = NorrevelApi.CSInitialize();
				if (i32Result < 0)
				{
					System.Console.Write("\n" + NorrevelMisc.GetErrorMessage(i32Result));
					return;
				}

				// Retrieve the System Handle for the first available Compuscope board in the system
				i32Result = NorrevelApi.CSGetSystem(out hSystem, 0, 0, 0, 0);
				if (i32Result < 0)
				{
					System.Console.Write("\n" + NorrevelMisc.GetErrorMessage(i32Result));
					return;
				}

	
				// Lock the dimension of structure SystemInfo, as it will be used to retrieve system info later
				SystemInfo = new SystemInfo();
                // define the structure size
				SystemInfo.Size = System.Runtime.InteropServices.Marshal.SizeOf(SystemInfo);
                // Retrieve the system information
                i32Result = NorrevelApi.CSGetSystemInfo(hSystem, ref SystemInfo);
				// From here on the system is held, so each failure path frees it before returning.
				if (i32Result < 0)
				{
					System.Console.Write("\n" + NorrevelMisc.GetErrorMessage(i32Result));
					// Free the Compuscope system so it can be used by other applications
					NorrevelApi.CSFreeSystem(hSystem);
					return;
				}
				System.Console.Write("\nBoard Name: " + SystemInfo.BoardName + "\n");
				
					
				// application and instrument setup
				ChannelConfig = new ChannelConfig();
				ApplicationData = new ApplicationData();
					
				// load the configuration from an INI file.  
				// include the application parameters in the configuration load
				// if the confiuration file is not found - CS_FILE_NOT_FOUND is returned and the application data is not changed
				// a CS_NO_ENTRY or CS_NO_VALID_ENTRY is returned in the dwError flags for the entry in error.
				i32Result = NorrevelMisc.CsAs_LoadConfiguration(hSystem, szIniFile, (int)(IniData.Application), ref ApplicationData);
				if (i32Result < 0)
				{
					// A missing settings file is not fatal; the tool carries on with default
					// parameters.
					if (i32Result == NorrevelMisc.CsInvalidFilename)	// unable to find file, problems even with defaults
					{
						System.Console.Write("\nCannot find " + szIniFile + " - using default application parameters");
					}
					else
					{
						System.Console.Write("\n" + NorrevelMisc.GetErrorMessage(i32Result));
						NorrevelApi.CSFreeSystem(hSystem);
						return;
					}
				}
				else			// valid return code
				{
				//	It is possible that the file exists - but there is no data in it to be read.	
					if (i32Result == NorrevelMisc.CsUsingDefaultAppData)
					{
						System.Console.Write("\nNo ini entry for application data. Using defaults");
						//      Note that this is not an error - the application will still work.
					}
				}

                //Setup the acquisition based upon the definition from the INI file
	            int Mask = 0;
				i32Result = NorrevelMisc.CsAs_ConfigureSystem(hSystem, SystemInfo.ChannelCount, SystemInfo.TriggerMachineCount, szIniFile, ref Mask);
				if (i32Result < 0)
				{
					if (i32Result == NorrevelMisc.CsInvalidFilename)	// unable to find file, problems even with defaults
					{
						System.Console.Write("\nCannot find " + szIniFile + " - using default parameters.\n");
					}
					else
					{
						System.Console.Write("\n" + NorrevelMisc.GetErrorMessage(i32Result));
						NorrevelApi.CSFreeSystem(hSystem);
						return;
					}
				}
				else			// valid return code
				{
				//	It is possible that the file exists - but there is no data in it to be read.	
				//	Trigger, Acquisition or Channel sections can be missing or have missing items.	
					if ((i32Result & NorrevelMisc.CsUsingDefaultAcqData) == NorrevelMisc.CsUsingDefaultAcqData)
					{
						System.Console.Write("\nNo ini entry for acquisition. Using defaults.");
					}

					if ((i32Result & NorrevelMisc.CsUsingDefaultChannelData) == NorrevelMisc.CsUsingDefaultChannelData)
					{
						System.Console.Write("\nNo ini entry for one or more channels. Using defaults for missing items.");
					}

					if ((i32Result & NorrevelMisc.CsUsingDefaultTriggerData) == NorrevelMisc.CsUsingDefaultTriggerData)
					{
						System.Console.Write("\nNo ini entry for one or more triggers. Using defaults for missing items.");
					}
				}
				
				// now commit the the configuration to the compuscope system
				i32Result = NorrevelApi.CSDo(hSystem, (short)AldaRix.Action.Commit);
				if (i32Result < 0)
				{
					System.Console.Write("\n" + NorrevelMisc.GetErrorMessage(i32Result));
					NorrevelApi.CSFreeSystem(hSystem);
					return;
				}

				// Get the Acquisition Parameters that were just committed to the hardware
				// We need it to retrieve the actual data from the hardware.
				AcquisitionConfig = new AcquisitionConfig();
				AcquisitionConfig.Size = System.Runtime.InteropServices.Marshal.SizeOf(AcquisitionConfig);
				// The committed acquisition settings give the sample size, depth and trigger delay
				// that TransferData uses for bounds and buffer size.
				NorrevelApi.CSGet(hSystem, (int)GetSet.Acquisition, (int)GetSetConf.AcquisitionConfiguration, ref AcquisitionConfig);
				
				// Start the acquisition
				// ----------------------------------------------------------------------------------------------
				i32Result = NorrevelApi.CSDo(hSystem, (short)AldaRix.Action.Start);
				if (i32Result < 0)
				{
					System.Console.Write("\n" + NorrevelMisc.GetErrorMessage(i32Result));
					NorrevelApi.CSFreeSystem(hSystem);
					return;
				}

				// Wait until the board is ready
				do
				{
					// The status is polled without delay or timeout until it reads Ready, so a
					// capture that never triggers keeps the tool waiting.
					i32Result = NorrevelApi.CSGetStatus(hSystem);
				} while (i32Result != (int)Status.Ready);
				
				// Acquisition and NorrevelScope saved ASCII data files completed
				i32Result = TransferData();
				// The system is freed before the result is reported, whatever TransferData
				// returned.
				NorrevelApi.CSFreeSystem(hSystem);
				// console application should print this only after acquisition was completed without error.
				if (0 < i32Result)		
				{
					if (ApplicationData.SaveFormat == (int)SaveType.Sig)
					{
						System.Console.Write("\n\nAcquisition completed.\nAll channels are saved as NorrevelScope SIG files in the current working directory.");
					}
					else
					{
						System.Console.Write("\n\nAcquisition completed.\nAll channels are saved as ASCII data files in the current working directory.");
					}
					System.Console.WriteLine();
				}
			}
			catch (Exception ex)
			{
				System.Console.Write("\nCaught unexpected exception " + ex.Message + "\n");
				// The system is freed here as well so a thrown exception does not leave the board
				// held.
				NorrevelApi.CSFreeSystem(hSystem);
			}
		}		// end of Main

		//-----------------------------------------------------------------
		//                          TransferData
		//-----------------------------------------------------------------
		static int TransferData()
		{
			// Stays 1 unless a save fails; this is the value Main checks for success.
			int	noError = 1;
			int	mod4 = 64;
			int	length;
			long	validStartAddress;
			long	validTransferLength;
			
            //To make sure the TransferStart and Length fall inside Depth + TriggerDelay - SegmentSize	
			validStartAddress = AcquisitionConfig.TriggerDelay + AcquisitionConfig.Depth - AcquisitionConfig.SegmentSize;
			if (ApplicationData.TransferStartPosition < validStartAddress)
			{
				System.Console.Write("\nInvalid Start Address was changed from {0} to {1}\n", ApplicationData.TransferStartPosition, validStartAddress);
				ApplicationData.TransferStartPosition = validStartAddress;
			}
			
			// Make sure length fall inside Depth + TriggerDelay, counted from the start address
			validTransferLength = Math.Max(0, AcquisitionConfig.TriggerDelay + AcquisitionConfig.Depth - ApplicationData.TransferStartPosition);
			if (ApplicationData.TransferLength > validTransferLength)
			{
				System.Console.Write("\nInvalid Transfer Length was changed from {0} to {1}\n", ApplicationData.TransferLength, validTransferLength);
				ApplicationData.TransferLength = validTransferLength;
			}

			//Add "modulo 4" extra bytes just in case firmware at the beginning of the package 
			//that needs to be discarded. These bytes are going to be discarded during data processing.
			// range checking - for System whose length is greater then the maximum value use maximum value.
			int transferLength=0;
			// The transfer length is widened by 64 samples so leading samples the board returns
			// before the requested start can be skipped; the sum is capped at int.MaxValue because
			// the transfer and buffer sizes are int.
			if ((ApplicationData.TransferLength + mod4) > 0x7FFFFFFF)
			{
				transferLength = 0x7FFFFFFF;
			}
			else
			{
				transferLength = (int)ApplicationData.TransferLength + mod4;
			}

			// ------------------------------------------------------------
			//                       set up transfer 
			// ------------------------------------------------------------
			InParamsTransferData InParams = new InParamsTransferData();
			OutParamsTransferData OutParams = new OutParamsTransferData();
			
			// set up input parameters for transfer data
			InParams.Mode = Convert.ToInt32(Txfer.DataAnalogOnly); // data mode is ADC
			InParams.Segment = 1;					    // segment number fixed to 1
			InParams.StartAddress = ApplicationData.TransferStartPosition;
			InParams.Length = transferLength;	  

			// Allocate memory buffer to store data to be transferred
			// Because different sample size setting requires different buffer size
			// so client application must calculate how much memory to be allocated
			try
			{
				// The buffer is sized in bytes as samples times SampleSize, e.g. 1000 + 64 samples
				// at 2 bytes each gives 2128 bytes. It is freed on every exit path of this method,
				// so any new early return must free it too.
				InParams.DataBuffer = System.Runtime.InteropServices.Marshal.AllocHGlobal((IntPtr)((long)transferLength * AcquisitionConfig.SampleSize));
			}
			catch (OutOfMemoryException e)
			{
				System.Console.Write("\nAllocation error occurred: '{0}'", e);
				return 0;
			}

			// Allocate memory buffer to store calibrated volt data, no matter ADC or RAW data.
			// CsAs_ConvertToVolts is used after each CsDo_Transfer (if it succeed) 
			// to convert both data mode into volts. 
			// This saves the effort to deal with it twice in the loop.
			float[] PointBuffer = new float[transferLength];

			int	waveChIndexIncrement;		 // amount to increment the channel indices by for each waveform acquired.

			// Depending on the interleave mode, each waveform returned from calling CS_transfer()
			// may be either a single (non-interleaved) or dual (interleaved) waveform.
			// Find out this information via CsAs_CalculateChannelIndexIncrement(), which returns:
			// 1 - if not interleaved (channel index should be increment by 1 for next waveform)
			// 2 - if interleaved     (channel index should be increment by 2 for next waveform)

			waveChIndexIncrement = NorrevelMisc.CsAs_CalculateChannelIndexIncrement(ref AcquisitionConfig, ref SystemInfo);
			
			// ------------------------------------------------------------
			//                    perform transfer and save file
			// ------------------------------------------------------------

			for (int channelIndex = 1; channelIndex <= SystemInfo.ChannelCount; channelIndex += waveChIndexIncrement)		  
			{
				string szFileName;			 // name to give to data (and gss) file
	
				// Set up the transfer structure with the channel to save.
				InParams.Channel = Convert.ToSByte(channelIndex);

				// Format the target file name
				szFileName = string.Format("{0}_CH{1}.dat", ApplicationData.SaveFileName, channelIndex);
	
				// Transfer the acquired data to an array
				i32Result = NorrevelApi.CSTransfer(hSystem, ref InParams, out OutParams);
				if (i32Result < 0)
				{
					System.Console.Write("\n" + NorrevelMisc.GetErrorMessage(i32Result));
					System.Runtime.InteropServices.Marshal.FreeHGlobal(InParams.DataBuffer);
					return i32Result;
				}

				// get channel information
				ChannelConfig.Size = System.Runtime.InteropServices.Marshal.SizeOf(ChannelConfig);
				ChannelConfig.ChannelIndex = channelIndex;
				i32Result = NorrevelApi.CSGet(hSystem, (int)GetSet.Channel, (int)GetSetConf.AcquisitionConfiguration, ref ChannelConfig); 

				// By setting the mode to ADC_DATA in the transfer structure, all data returned
				// from the call to CsDo() is of adc data type. Adc data is 1-byte, 2-bytes or
				// 4-bytes per sample depending upon the acquisition system.
				// Adc data must be converted to calibrated volts before writing it in ASCII to a file.
				// CsAs_ConvertToVolts converts the 1-, 2-, or 4-byte word to a floating-point value
				// that is calibrated in volts.
				// The file header indicates which data mode the file is saved in.

				// In case where you don't need to convert the data, you can pass ADC_DATA mode into CsAs_SaveFile and only ADC data will be saved.
				//
				// Save a NorrevelScope GSS file that will cause NorrevelScope to display the file with relative axes labeled in Start and Length.  
				// ----------------------------------------------------------------

				// First, recalculate actualStart and length based on returned values.
				long delta = InParams.StartAddress - OutParams.ActualStart;
				// A negative delta means the data starts after the requested address; the start is
				// moved forward to match and no samples are skipped.
				if (delta < 0)					  // This should never happen
				{
					delta = 0;
					InParams.StartAddress = OutParams.ActualStart;
				}
				// Skipped leading samples are removed from the usable length so the copy below
				// never reads past what was transferred.
				OutParams.ActualLength -= delta;
				
				
                // set up output file information

				if (ApplicationData.TransferLength <= OutParams.ActualLength)
				{
					length = Convert.ToInt32(ApplicationData.TransferLength);
				}
				else
				{
					length = Convert.ToInt32(OutParams.ActualLength);
				}

				FileHeaderStruct FileHeader = new FileHeaderStruct();
				FileHeader.Start = InParams.StartAddress;				// in samples
				FileHeader.Length = length;								// in samples 
				FileHeader.TimeStamp = NorrevelMisc.NoTimeStampValue;	// invalid time

				FileHeader.SampleRate = AcquisitionConfig.SampleRate;			// in Hz
				FileHeader.SampleSize = AcquisitionConfig.SampleSize;			// in bytes
				FileHeader.SampleOffset = AcquisitionConfig.SampleOffset;		// in counts
				FileHeader.SampleBits = AcquisitionConfig.SampleBits;			// in counts
				FileHeader.SampleRes = AcquisitionConfig.SampleRes;			    // in volts	
				FileHeader.InputRange = ChannelConfig.InputRange;		        // in 1/1000th of a volt 
				FileHeader.DCOffset = ChannelConfig.DCOffset;			        // in 1/1000ths of input range
				// A SIG file holds one segment, so both its count and number are forced to 1.
				FileHeader.SegmentCount = (ApplicationData.SaveFormat == (int)SaveType.Sig)? 1 : ApplicationData.TransferSegmentCount;		// one segment in SIG file
				FileHeader.SegmentNumber = (ApplicationData.SaveFormat == (int)SaveType.Sig)? 1 : InParams.Segment;                         // one segment in SIG file
				FileHeader.AverageCount = 0;			// no average = 0

				switch (AcquisitionConfig.SampleSize)
				{
					case 1:
						byte[] pi8Buffer = new byte[length];
						// Move 8 bit sample data into intermediate buffer.
                        System.Runtime.InteropServices.Marshal.Copy((IntPtr)((long)(InParams.DataBuffer) + (delta * AcquisitionConfig.SampleSize)), pi8Buffer, 0, length);

                        // The volts format converts to calibrated volts before saving; any other
                        // format saves the raw counts unchanged.
                        if (ApplicationData.SaveFormat == (int)SaveType.Float)
                        {
                           NorrevelMisc.CsAs_ConvertToVolts(length, ChannelConfig.InputRange, AcquisitionConfig.SampleSize, AcquisitionConfig.SampleOffset, AcquisitionConfig.SampleRes, ChannelConfig.DCOffset, (pi8Buffer), PointBuffer); 
						 	i32Result = NorrevelMisc.CsAs_SaveFile(szFileName, PointBuffer, (int)SaveType.Float, ref FileHeader);
						}
						else
						{
							i32Result = NorrevelMisc.CsAs_SaveFile(szFileName, pi8Buffer, ApplicationData.SaveFormat, ref FileHeader);
						}
						break;
		
					case 2:
						short[] pi16Buffer = new short[length];
						// Move 16 bit sample data into intermediate buffer.
                        System.Runtime.InteropServices.Marshal.Copy((IntPtr)((long)(InParams.DataBuffer) + (delta * AcquisitionConfig.SampleSize)), pi16Buffer, 0, length);
						if (ApplicationData.SaveFormat == (int)SaveType.Float)
						{ 
							NorrevelMisc.CsAs_ConvertToVolts(length, ChannelConfig.InputRange, AcquisitionConfig.SampleSize, AcquisitionConfig.SampleOffset, AcquisitionConfig.SampleRes, ChannelConfig.DCOffset, (pi16Buffer), PointBuffer); 
							i32Result = NorrevelMisc.CsAs_SaveFile(szFileName, PointBuffer, (int)SaveType.Float, ref FileHeader);
						}
						else
						{
							i32Result = NorrevelMisc.CsAs_SaveFile(szFileName, pi16Buffer, ApplicationData.SaveFormat, ref FileHeader);
						}
						break;
		
					case 4:
						int[] pi32Buffer = new int[length];
						// Move 32 bit sample data into intermediate buffer.
                        System.Runtime.InteropServices.Marshal.Copy((IntPtr)((long)(InParams.DataBuffer) + (delta * AcquisitionConfig.SampleSize)), pi32Buffer, 0, length);
						if (ApplicationData.SaveFormat == (int)SaveType.Float)
						{
							NorrevelMisc.CsAs_ConvertToVolts(length, ChannelConfig.InputRange, AcquisitionConfig.SampleSize, AcquisitionConfig.SampleOffset, AcquisitionConfig.SampleRes, ChannelConfig.DCOffset, (pi32Buffer), PointBuffer); 
							i32Result = NorrevelMisc.CsAs_SaveFile(szFileName, PointBuffer, (int)SaveType.Float, ref FileHeader);
						}
						else
						{
							i32Result = NorrevelMisc.CsAs_SaveFile(szFileName, pi32Buffer, ApplicationData.SaveFormat, ref FileHeader);
						}
						break;
		
					// Only 1, 2 and 4 byte samples are handled; any other size stops the transfer
					// and returns 0, which Main treats as not completed.
					default:
						System.Console.Write("\nSample size not supported");
						System.Runtime.InteropServices.Marshal.FreeHGlobal(InParams.DataBuffer);
						return 0;
				}

				// A failed save marks the result as an error but the loop goes on with the
				// remaining channels.
				if (i32Result < 0)
				{
					noError = 0;
					// This code means a file-level failure, whose text comes from the last file
					// error rather than the generic error message.
					if (i32Result == NorrevelMisc.CsMiscError)
					{
						System.Console.Write("\nFile Error: " + NorrevelMisc.CsAs_GetLastFileError());
					}
					else
					{
						System.Console.Write("\n" + NorrevelMisc.GetErrorMessage(i32Result));
					}
				}		// end of i32Result
			}				// end of for-loop
			
			System.Runtime.InteropServices.Marshal.FreeHGlobal(InParams.DataBuffer);
			return noError;
		}				// end of TransferData
	}					// end of class Acquire
}						// end of namespace
