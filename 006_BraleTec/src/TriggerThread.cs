using System;
using System.Threading;
using AldaRix;

namespace BraleTec
{
	/// <summary>
	/// All fields are static, so every instance shares them, and constructing a second
	/// TriggerThread overwrites the handle and events of the first.
	/// </summary>
	class TriggerThread {

	private static nint hSystem = new IntPtr(0);
	private static int i32Result;
	private static ManualResetEvent eventAbort;
	private static ManualResetEvent eventCompleted;
	private static AutoResetEvent eventAcquiring;

	/// <summary>
	/// Constructor to initialize data.
	/// </summary>
	/// <param name="handle"> System handle </param>
	/// <param name="Abort"> Abort Event </param>
	/// <param name="Completed"> Completed Event </param>
	/// <param name="Acquiring"> Acquiring Event </param>
	public TriggerThread(nint handle, ManualResetEvent Abort, ManualResetEvent Completed, AutoResetEvent Acquiring) {
		hSystem = handle;
		eventAbort = Abort;
		eventCompleted = Completed;
		eventAcquiring = Acquiring;
	}

	/// <summary>
	/// This function handles the per channel trigger events.
	/// It gets the handle of the trigger event and then waits for an acquisition trigger event.
	/// It will keep waiting if an EndOfAcquisition happens.
	/// If the wait for the trigger times out it will force a software trigger.
	/// </summary>
	public void ThreadFunc() {
		/* First get a handle for the trigger event and store it locally*/
		ManualResetEvent triggerEvent = new ManualResetEvent(false);
		// The driver signals triggerEvent on each hardware trigger. If registration fails, Abort
		// is set so the transfer thread and Main stop waiting instead of hanging.
		i32Result = NorrevelApi.CSGetEventHandle(hSystem, (int)CSEvents.Triggered, triggerEvent);
		if (0 > i32Result) {
			if (-59 == i32Result) {
				Console.Write("\tEvents are not supported with this system\n");
			}
			eventAbort.Set();
	
			return;
		}
		/* Keep waiting until an Abort, EndOfAcquisition or Acquiring event occur */

		WaitHandle[] handles = new WaitHandle[3];
		handles[0] = eventAbort;
		handles[1] = eventCompleted;
		handles[2] = eventAcquiring;

		/* Keep waiting until a Trigger, Timeout, Abort or EndOfAcquisition event occur */

		WaitHandle[] tHandles = new WaitHandle[3];
		tHandles[0] = eventAbort;
		tHandles[1] = eventCompleted;
		tHandles[2] = triggerEvent;

		// Each pass waits first for the Acquiring gate, then up to three seconds for the trigger.
		// The gate keeps software triggers from being forced while no capture is armed.
		while (true) {
	
			/* Wait for the AcquisitionThread to be ready */
			int EventResult = WaitHandle.WaitAny(handles);
			if (1 == EventResult) {
				Console.Write("\tRecieved EndOfAcquisition Event ...\n");
			}
			// Only the Acquiring event (index 2) continues. Abort and Completed are manual-reset
			// and stay signalled, so either one ends the thread.
			if (2 != EventResult) {
				break;
			}
			/* Now we can start waiting for the trigger of an acquisition */
			int TriggerResult = WaitHandle.WaitAny(tHandles, new TimeSpan(0, 0, 3), false);
			// After Abort or Completed, the loop returns to the outer wait. That wait sees the
			// same event still set and exits there.
			switch (TriggerResult) {
				case 0:
				case 1:
					if (1 != TriggerResult) {
						continue;
					}
					Console.Write("\tRecieved EndOfAcquisition Event ...\n");
					continue;
				case 2:
					/* Triggered */
					Console.Write("\tRecieved TRIGGERED Event ...\n");
					/* Manual reset even need to be reset */
					triggerEvent.Reset();
					continue;
				// A timeout means no hardware trigger within three seconds, so a software trigger
				// completes the capture and EndOfAcquisition follows.
				case WaitHandle.WaitTimeout:
					/* No trigger after 3 seconds we need to trigger it ourselves */
					NorrevelApi.CSDo(hSystem, (short)AldaRix.Action.Force);
					Console.Write("\tSoftware Trigger Set\n");
					continue;
			}
		}
	}
}
}
