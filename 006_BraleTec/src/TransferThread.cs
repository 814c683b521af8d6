using System;
using System.Threading;
using AldaRix;
using System.Runtime.InteropServices;

namespace BraleTec
{
/// <summary>
/// All fields are static and shared across instances. Each instance's ThreadFunc allocates its own
/// DataBuffer and frees it when the loop ends.
/// </summary>
class TransferThread {
	private static nint hSystem = new IntPtr(0);
	static class Constants
	{
		public const uint Commit = 0x1000;
		public const uint PageReadWrite = 0x04;
		public const uint MemRelease = 0x8000;
	}

	/// <summary>
	/// Only the count is checked before restarting, so raising this value repeats the
	/// Start/Acquiring cycle that many times before Completed is set.
	/// </summary>
	const int NumberOfCapture = 1; /* Modify this if you want to continuously acquire data without the software stoping it */

	/// <summary>
	/// Samples asked for past the length, so a transfer that starts earlier than asked still holds
	/// the whole length after its leading samples are skipped.
	/// </summary>
	internal const int ExtraSamples = 64;

	private static int i32Result;
	private static ManualResetEvent eventAbort;
	private static ManualResetEvent eventCompleted;
	private static AutoResetEvent eventAcquiring;

	private static int transferLength;
	private static int transferStart;
	private static string saveFileName;
	private static int saveFormat;

	private static AldaRix.SystemInfo systemInfo;
	private static AldaRix.AcquisitionConfig acqConfig;

	private static int captureCount;
	private static long StartOffset;
	private static int SavedLength;

	private static float[] VoltBuffer;

	[DllImport("kernel32.dll", EntryPoint = "VirtualAlloc", SetLastError = true)]
	private static extern nint VirtualAlloc(nint lpAddress, uint dwSize, uint lAllocationType, uint flProtect);

	[DllImport("kernel32.dll", EntryPoint = "VirtualFree", SetLastError = true)]
	private static extern bool VirtualFree(nint lpAddress, uint dwSize, uint dwFreeType);

	/// <summary>
	/// Constructor to initialize the data used during transfer and saving
	/// </summary>
	/// <param name="handle"> System handle </param>
	/// <param name="Abort"> Abort Event </param>
	/// <param name="Completed"> Completed Event </param>
	/// <param name="Acquiring"> Acquiring Event </param>
	/// <param name="Start"> Transfer Start Position </param>
	/// <param name="Length"> Transfer Length </param>
	/// <param name="Format"> Save Format </param>
	/// <param name="fileName"> Save File Name </param>
	/// <param name="paramSystemInfo"> System Information </param>
	/// <param name="acquisitionConfig"> Acquisition Information </param>
	public TransferThread(nint handle, ManualResetEvent Abort, ManualResetEvent Completed, AutoResetEvent Acquiring, int Start, int Length, int Format, string fileName, AldaRix.SystemInfo paramSystemInfo, AldaRix.AcquisitionConfig acquisitionConfig) {
		hSystem = handle;
		eventAbort = Abort;
		eventCompleted = Completed;
		eventAcquiring = Acquiring;
		transferLength = Length;
		transferStart = Start;
		saveFormat = Format;
		captureCount = 1;
		saveFileName = fileName;
		systemInfo = paramSystemInfo;
		acqConfig = acquisitionConfig;
	}

	/// <summary>
	/// Wait for Acquisition Event to end. Transfer data when it is ready.
	/// </summary>
	public void ThreadFunc() {
		// The driver signals this event at EndOfAcquisition. If registration fails, Abort is set
		// so the trigger thread and Main stop too.
		ManualResetEvent transferEvent = new ManualResetEvent(false);
		i32Result = AldaRix.NorrevelApi.CSGetEventHandle(hSystem, (int)AldaRix.CSEvents.EndBusy, transferEvent);
		if (0 > i32Result) {
			if (-59 == i32Result) {
				Console.Write("\tEvents are not supported with this system\n");
			}
			eventAbort.Set();
			return;
		}
		WaitHandle[] handles = new WaitHandle[2];
		handles[0] = eventAbort;
		handles[1] = transferEvent;

		/* Initialize transfer parameters */
		InParamsTransferData inParamsTransferData = new InParamsTransferData();
		OutParamsTransferData outParamsTransferData = new OutParamsTransferData();
		string szFileName;

		try {
			/* Get buffer for transfer */
			inParamsTransferData.DataBuffer =
			VirtualAlloc(System.IntPtr.Zero, (uint)((transferLength + ExtraSamples) * acqConfig.SampleSize), Constants.Commit, Constants.PageReadWrite);
		} catch (OutOfMemoryException ex) {
			Console.Write("Allocation error occurred: '{0}'\n", ex);
			NorrevelApi.CSFreeSystem(hSystem);

			return;
		}
		// One buffer sized (transferLength + ExtraSamples) * SampleSize bytes is reused for every
		// channel and capture. With 2-byte samples and a length of 8192, that is 16512 bytes.
		inParamsTransferData.Mode = Convert.ToInt32(AldaRix.Txfer.DataAnalogOnly);
		inParamsTransferData.Segment = 1;
		inParamsTransferData.StartAddress = transferStart;
		inParamsTransferData.Length = transferLength + ExtraSamples;

		// VoltBuffer is allocated only for the volts format, and it holds one channel at a time.
		if (saveFormat == (int)SaveType.Float) {
			VoltBuffer = new float[transferLength];
		}

		bool aborted = false;
		bool failed = false;
		while (true) {
			/* Wait until the Acquisition Event or the Abort Event is signaled */
			WaitHandle.WaitAny(handles);

			// transferEvent is manual-reset, so it must be cleared here, or the next WaitAny would
			// return at once for a capture that has not ended.
			transferEvent.Reset();

			/* Calculate which channels to transfer */
			int incrementValue = NorrevelMisc.CsAs_CalculateChannelIndexIncrement(ref acqConfig, ref systemInfo);
			int i = 1; /* channel index */
			for (; i <= systemInfo.ChannelCount; i += incrementValue) {
				/* Check for abort*/
				if (handles[0].WaitOne(0, false))
					break;
				/* Transfer channel i */
				inParamsTransferData.Channel = Convert.ToInt16(i);
				i32Result = NorrevelApi.CSTransfer(hSystem, ref inParamsTransferData, out outParamsTransferData);
				if (0 > i32Result) {
					Console.Write("\n" + NorrevelMisc.GetErrorMessage(i32Result));
					failed = true;
					break;
				}

				/* Check Channel Gain and DCOffset */
				ChannelConfig tempChannelConfig = new ChannelConfig();
				tempChannelConfig.Size = Marshal.SizeOf(tempChannelConfig);
				tempChannelConfig.ChannelIndex = i;
				NorrevelApi.CSGet(hSystem, (int)GetSet.Channel, (int)GetSetConf.AcquisitionConfiguration, ref tempChannelConfig);

				/*Check if StartOffset is less than 0 */
				StartOffset = inParamsTransferData.StartAddress - outParamsTransferData.ActualStart;
				if (StartOffset < 0) {
					StartOffset = 0;
					inParamsTransferData.StartAddress = outParamsTransferData.ActualStart;
				}
				/* Subtract any start offset from actual length to avoid transferring extra data when saving */
				outParamsTransferData.ActualLength -= StartOffset;

				// The saved length is the smaller of the request and what was actually returned. A
				// request of 8192 with 8000 returned saves 8000 samples.
				if (transferLength <= outParamsTransferData.ActualLength) {
					SavedLength = transferLength;
				}
				else {
					SavedLength = Convert.ToInt32(outParamsTransferData.ActualLength);
				}

				/* Create file name for the channel */
				szFileName = string.Format("{0}_CH{1}_Acq{2}.dat", saveFileName, i, captureCount);

				FileHeaderStruct fileHeader = new FileHeaderStruct();

				/*Generate Header */
				fileHeader.Start = inParamsTransferData.StartAddress;
				fileHeader.Length = SavedLength;
				fileHeader.SampleRate = acqConfig.SampleRate;
				// No time stamp is written, because none is read from the driver here.
				fileHeader.TimeStamp = NorrevelMisc.NoTimeStampValue;
				fileHeader.SampleSize = acqConfig.SampleSize;
				fileHeader.SampleBits = acqConfig.SampleBits;
				fileHeader.SampleOffset = acqConfig.SampleOffset;
				fileHeader.SampleRes = acqConfig.SampleRes;
				fileHeader.InputRange = tempChannelConfig.InputRange;
				fileHeader.DCOffset = tempChannelConfig.DCOffset;
				fileHeader.SegmentCount = 1;
				fileHeader.SegmentNumber = inParamsTransferData.Segment;
				fileHeader.AverageCount = 0;
				/* Now save data */
				switch (acqConfig.SampleSize) {
					case 1:
						byte[] pDataBuffer1 = new byte[SavedLength];
						Marshal.Copy(
							new IntPtr(inParamsTransferData.DataBuffer.ToInt64() + StartOffset * acqConfig.SampleSize), pDataBuffer1, 0,
							SavedLength);
						/* Convert to Volts before saving */
						if (saveFormat == (int)SaveType.Float) {
							NorrevelMisc.CsAs_ConvertToVolts(SavedLength, tempChannelConfig.InputRange, acqConfig.SampleSize, acqConfig.SampleOffset, acqConfig.SampleRes, tempChannelConfig.DCOffset, pDataBuffer1, VoltBuffer);

							i32Result = NorrevelMisc.CsAs_SaveFile(szFileName, VoltBuffer, (int)SaveType.Float, ref fileHeader);
						}
						else {
							i32Result = NorrevelMisc.CsAs_SaveFile(szFileName, pDataBuffer1, saveFormat, ref fileHeader);
						}
						break;
					case 2:
						short[] pDataBuffer2 = new short[SavedLength];
						Marshal.Copy(
							new IntPtr(inParamsTransferData.DataBuffer.ToInt64() + StartOffset * acqConfig.SampleSize), pDataBuffer2, 0,
							SavedLength);
						/* Convert to Volts before saving */
						if (saveFormat == (int)SaveType.Float) {
							NorrevelMisc.CsAs_ConvertToVolts(SavedLength, tempChannelConfig.InputRange, acqConfig.SampleSize, acqConfig.SampleOffset, acqConfig.SampleRes, tempChannelConfig.DCOffset, pDataBuffer2, VoltBuffer);
							i32Result = NorrevelMisc.CsAs_SaveFile(szFileName, VoltBuffer, (int)SaveType.Float, ref fileHeader);
						}
						else {
							i32Result = NorrevelMisc.CsAs_SaveFile(szFileName, pDataBuffer2, saveFormat, ref fileHeader);
						}
						break;
					case 4:
						int[] pDataBuffer4 = new int[SavedLength];
						Marshal.Copy(
							new IntPtr(inParamsTransferData.DataBuffer.ToInt64() + StartOffset * acqConfig.SampleSize), pDataBuffer4, 0,
							SavedLength);
						/* Convert to Volts before saving */
						if (saveFormat == (int)SaveType.Float) {
							NorrevelMisc.CsAs_ConvertToVolts(SavedLength, tempChannelConfig.InputRange, acqConfig.SampleSize, acqConfig.SampleOffset, acqConfig.SampleRes, tempChannelConfig.DCOffset, pDataBuffer4, VoltBuffer);
							i32Result = NorrevelMisc.CsAs_SaveFile(szFileName, VoltBuffer, (int)SaveType.Float, ref fileHeader);
						}
						else {
							i32Result = NorrevelMisc.CsAs_SaveFile(szFileName, pDataBuffer4, saveFormat, ref fileHeader);
						}
						break;
					default:
						Console.Write("Samplesize not supported\n");
						eventAbort.Set();
						VirtualFree(inParamsTransferData.DataBuffer, 0, Constants.MemRelease);
						return;
				}
				if (0 > i32Result) {
					failed = true;
					// CsMiscError marks a file-layer failure, whose text comes from
					// CsAs_GetLastFileError rather than the driver's error messages.
					if (NorrevelMisc.CsMiscError == i32Result) {
						Console.Write("\nFile Error: " + NorrevelMisc.CsAs_GetLastFileError());
					}
					else {
						Console.Write("\n" + NorrevelMisc.GetErrorMessage(i32Result));
					}
				}
			}
			/* If Abort was set exit */
			if (handles[0].WaitOne(0, false)) {
				aborted = true;
				break;
			}
			/* Increment capture and trigger next acquisition */
			captureCount++;
			if (captureCount > NumberOfCapture) {
				break;
			}

			// The capture is restarted before Acquiring is set, so the trigger thread only begins
			// its 3-second timeout once the hardware is armed.
			NorrevelApi.CSDo(hSystem, (short)AldaRix.Action.Start);
			eventAcquiring.Set();
		}

		// Completed is set only when every channel was transferred and saved; a failure sets
		// Abort, so Main's WaitAny reports which of the two ended the run.
		if (failed) {
			eventAbort.Set();
		}
		else if (!aborted) {
			eventCompleted.Set();
		}
		VirtualFree(inParamsTransferData.DataBuffer, 0, Constants.MemRelease);
	}
}

}
