using System;
using System.Runtime.InteropServices;
using System.Threading;
using AldaRix;

namespace BraleTec
{
	class Events {

		private static nint hSystem = new IntPtr(0);
		private static int i32Result;
		private static string szIniFile = "Events.ini";
		/// <summary>
		/// Index 0 is Abort and index 1 is Completed. Main's WaitAny result and both threads depend
		/// on this order.
		/// </summary>
		private static ManualResetEvent[] eventWaits = new ManualResetEvent[2];
		private static AldaRix.SystemInfo systemInfo;
		private static AldaRix.ApplicationData applicationData;
		private static AldaRix.AcquisitionConfig acquisitionConfig;

		public enum CtrlTypes {
			CTRL_C_EVENT = 0,
			CTRL_BREAK_EVENT = 1,
			CTRL_CLOSE_EVENT = 2,
			CTRL_LOGOFF_EVENT = 5,
			CTRL_SHUTDOWN_EVENT = 6
		}

		public delegate bool HandlerRoutine(CtrlTypes CtrlType);

		/// <summary>
		/// Kept referenced for the life of the process, since native code calls it at Ctrl-C.
		/// </summary>
		private static HandlerRoutine handlerRoutine = new HandlerRoutine(ControlHandler);

		[DllImport("Kernel32")]
		public static extern bool SetConsoleCtrlHandler(HandlerRoutine Handler, bool Add);

		/// <summary>
		/// Every console close or break signal sets Abort and stops the capture. Returning true
		/// keeps the process alive long enough for the threads to exit and the system to be freed.
		/// </summary>
		static bool ControlHandler(CtrlTypes ctrlType) {
		switch (ctrlType) {
			case CtrlTypes.CTRL_BREAK_EVENT:
			case CtrlTypes.CTRL_C_EVENT:
			case CtrlTypes.CTRL_LOGOFF_EVENT:
			case CtrlTypes.CTRL_SHUTDOWN_EVENT:
			case CtrlTypes.CTRL_CLOSE_EVENT:
				eventWaits[0].Set();
				NorrevelApi.CSDo(hSystem, (short)AldaRix.Action.Abort);
				return true;
			default:
				return false;
			}
		}

		static void Main() {
			try {
				i32Result = NorrevelApi.CSInitialize();
				if (0 > i32Result) {
					Console.Write("\n" + NorrevelMisc.GetErrorMessage(i32Result));

					return;
				}
				/* get a handle to the system. This code will look for any system. To get a handle to a specific system call the function CSGetSystem with a user defined board type */
				i32Result = NorrevelApi.CSGetSystem(out hSystem, 0, 0, 0, 0);
				if (0 > i32Result) {
					Console.Write("\n" + NorrevelMisc.GetErrorMessage(i32Result));

					return;
				}

				/*Create events */
				eventWaits[0] = new ManualResetEvent(false);
				eventWaits[1] = new ManualResetEvent(false);
				AutoResetEvent eventAcquiring = new AutoResetEvent(false);

				/* get the system information and save it in the elements of the system_info struct */
				systemInfo = new AldaRix.SystemInfo();
				systemInfo.Size = Marshal.SizeOf(systemInfo); /*get the size of the structure */
				i32Result = NorrevelApi.CSGetSystemInfo(hSystem, ref systemInfo);
				if (0 > i32Result) {
					Console.Write("\n" + NorrevelMisc.GetErrorMessage(i32Result));
					NorrevelApi.CSFreeSystem(hSystem);

					return;
				}

				Console.Write("\nBoard Name: " + systemInfo.BoardName);
				Console.Write("\n\nPress Ctrl-C to abort and quit if needed\n\n");
				/* Read the Application ReadData and trigger timeout values */
				applicationData = new AldaRix.ApplicationData();
				i32Result = NorrevelMisc.CsAs_LoadConfiguration(hSystem, szIniFile, (int) IniData.Application, ref applicationData);
				if (0 > i32Result) {
					if (NorrevelMisc.CsInvalidFilename == i32Result) {
						Console.Write("\nCannot find " + szIniFile + " - using default application parameters");
					}
					else {
						Console.Write("\n" + NorrevelMisc.GetErrorMessage(i32Result));
						NorrevelApi.CSFreeSystem(hSystem);

						return;
					}
				}
				else {
					// CsUsingDefaultAppData is a positive status, not an error: the ini file was
					// read but had no application section.
					if (NorrevelMisc.CsUsingDefaultAppData == i32Result) {
						Console.Write("\nNo ini entry for application data. Using defaults");
					}
				}

				/* Configure the system using parameters in the ini file */
				int mode = 0;
				i32Result = NorrevelMisc.CsAs_ConfigureSystem(hSystem, systemInfo.ChannelCount, 1, szIniFile, ref mode);
				if (0 > i32Result) {
					if (NorrevelMisc.CsInvalidFilename == i32Result) {
						Console.Write("\nCannot find " + szIniFile + " - using default parameters.\n");
					}
					else {
						Console.Write("\n" + NorrevelMisc.GetErrorMessage(i32Result));
						NorrevelApi.CSFreeSystem(hSystem);

						return;
					}
				}
				// A non-negative result is a bit mask of the ini sections that were missing and
				// filled with defaults.
				if ((NorrevelMisc.CsUsingDefaultAcqData & i32Result) == NorrevelMisc.CsUsingDefaultAcqData) {
					Console.Write("\nNo ini entry for acquisition. Using defaults.");
				}

				if ((NorrevelMisc.CsUsingDefaultChannelData & i32Result) == NorrevelMisc.CsUsingDefaultChannelData) {
					Console.Write("\nNo ini entry for one or more channels. Using defaults for missing items.");
				}

				if ((NorrevelMisc.CsUsingDefaultTriggerData & i32Result) == NorrevelMisc.CsUsingDefaultTriggerData) {
					Console.Write("\nNo ini entry for one or more triggers. Using defaults for missing items.");
				}

				/* Commit Parameters into the driver and hardware */
				i32Result = NorrevelApi.CSDo(hSystem, (short)AldaRix.Action.Commit);
				if (0 > i32Result) {
					Console.Write("\n" + NorrevelMisc.GetErrorMessage(i32Result));
					NorrevelApi.CSFreeSystem(hSystem);

					return;
				}

				/* Install our CtrlHandler so we exit cleanly */
				SetConsoleCtrlHandler(handlerRoutine, true);

				/* Check acquisition configuration to ensure that transfer length and start address
				* are within acceptable ranges.
				*/
				acquisitionConfig = new AldaRix.AcquisitionConfig();
				acquisitionConfig.Size = Marshal.SizeOf(acquisitionConfig);
				NorrevelApi.CSGet(hSystem, (int)GetSet.Acquisition, (int)GetSetConf.AcquisitionConfiguration, ref acquisitionConfig);

				// The earliest valid sample lies SegmentSize before the end of the post-trigger
				// data. With TriggerDelay 0, Depth 8192 and SegmentSize 10000, minPosition is
				// -1808, which means pretrigger data.
				long minPosition = acquisitionConfig.TriggerDelay + acquisitionConfig.Depth - acquisitionConfig.SegmentSize;
				if (applicationData.TransferStartPosition < minPosition) {
					Console.Write("\nInvalid Start Address was changed from {0} to {1}\n", applicationData.TransferStartPosition, minPosition);
					applicationData.TransferStartPosition = minPosition;
				}

				// The length is capped at the samples from the start to the end of the post-trigger
				// data: in the same example, a start of -1808 gives 0 + 8192 - (-1808) = 10000, the
				// whole segment. A start past the end leaves no samples.
				long maxLength = Math.Max(0, acquisitionConfig.TriggerDelay + acquisitionConfig.Depth - applicationData.TransferStartPosition);
				if (applicationData.TransferLength > maxLength) {
					Console.Write("\nInvalid Transfer Length was changed from {0} to {1}\n", applicationData.TransferLength, maxLength);
					applicationData.TransferLength = maxLength;
				}

				int transferLength = 0;

				// Values that do not fit an int are clamped, because the transfer thread and its
				// buffer size use int lengths.
				if (applicationData.TransferLength + TransferThread.ExtraSamples > int.MaxValue) {
					transferLength = int.MaxValue;
				}
				else {
					transferLength = Convert.ToInt32(applicationData.TransferLength);
				}

				int transferStart = 0;
				if (applicationData.TransferStartPosition > int.MaxValue) {
					transferStart = int.MaxValue;
				}
				else {
					transferStart = Convert.ToInt32(applicationData.TransferStartPosition);
				}
				/* Start the trigger thread with its entry point at ThreadFunc () */
				TriggerThread triggerThread = new TriggerThread(hSystem, eventWaits[0], eventWaits[1], eventAcquiring);

				Thread[] threads = new Thread[2];
				// Both threads are started before the capture, so their event handles are
				// registered before the first trigger or EndOfAcquisition can occur.
				threads[0] = new Thread(new ThreadStart(triggerThread.ThreadFunc));
				threads[0].Name = "TriggerThread";
				threads[0].Start();

				TransferThread transferThread =
					new TransferThread(hSystem, eventWaits[0], eventWaits[1], eventAcquiring, transferStart, transferLength,
						applicationData.SaveFormat, applicationData.SaveFileName, systemInfo, acquisitionConfig);
				threads[1] = new Thread(new ThreadStart(transferThread.ThreadFunc));
				threads[1].Name = "TransferThread";
				threads[1].Start();
				/* Start Acquisition */
				i32Result = NorrevelApi.CSDo(hSystem, (short)AldaRix.Action.Start);
				if (0 > i32Result) {
					Console.Write("\n" + NorrevelMisc.GetErrorMessage(i32Result));
					/* Stop both threads before the system is freed */
					eventWaits[0].Set();
					threads[0].Join();
					threads[1].Join();
					NorrevelApi.CSFreeSystem(hSystem);

					return;
				}
				/* Let the trigger thread start waiting */
				eventAcquiring.Set();

				/* Now lets wait until we're finished */
				int WaitResult = WaitHandle.WaitAny(eventWaits);

				/* Wait until threads terminate */
				for (int i = 0; i < 2; i++) {
					// The system is freed only after both threads have stopped using hSystem.
					threads[i].Join();
				}

				if (WaitResult == 0) {
					Console.Write("\tApplication Aborted\n");
					Console.Write("\tSome channels could have been saved in the current working directory.\n");
				}
				else {
					Console.Write("\tApplication Completed\n");
					Console.Write("\tAll channels are saved in the current working directory.\n");
				}

				NorrevelApi.CSFreeSystem(hSystem);
			}
			catch (Exception ex) {
				Console.Write("Caught unexpected exception " + ex.Message + "\n");
				NorrevelApi.CSFreeSystem(hSystem);
			}
		}
	}
}
