// Stand-in for Windows' event objects and console control events, loaded into each program by
// stubs/run (DOTNET_STARTUP_HOOKS). .NET on Linux waits only on handles its own runtime made, so
// the kernel32 stand-in makes and sets the driver's events through the callbacks handed in here;
// and Ctrl-C goes to the handlers of SetConsoleCtrlHandler.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

internal static unsafe class StartupHook
{
    const uint CtrlCEvent = 0;

    // Kept alive here, since the programs hold only the handles.
    static readonly Dictionary<IntPtr, ManualResetEvent> events = new Dictionary<IntPtr, ManualResetEvent>();

    [DllImport("kernel32")]
    static extern void StandInSetEventCallbacks(delegate* unmanaged<IntPtr> make, delegate* unmanaged<IntPtr, int> set);

    [DllImport("kernel32")]
    static extern int StandInConsoleCtrl(uint type);

    public static void Initialize()
    {
        StandInSetEventCallbacks(&MakeEvent, &SetEvent);
        // The process ends as usual unless a handler returns true.
        Console.CancelKeyPress += (sender, e) => e.Cancel = StandInConsoleCtrl(CtrlCEvent) != 0;
    }

    [UnmanagedCallersOnly]
    static IntPtr MakeEvent()
    {
        var manualReset = new ManualResetEvent(false);
        IntPtr handle = manualReset.SafeWaitHandle.DangerousGetHandle();
        lock (events)
            events[handle] = manualReset;
        return handle;
    }

    [UnmanagedCallersOnly]
    static int SetEvent(IntPtr handle)
    {
        ManualResetEvent manualReset;
        lock (events)
            events.TryGetValue(handle, out manualReset);
        return manualReset != null && manualReset.Set() ? 1 : 0;
    }
}
