using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Xunit;

namespace NorrevelTests
{
    public class EventsTests
    {
        // The trigger source disabled, so only the trigger thread's software trigger ends the wait.
        static readonly string Settings = Programs.Board.Replace("[Trigger1]\nSource=1", "[Trigger1]\nSource=0") + Programs.Application("Events", 2, "Start=-100\nLength=2000\n");

        [Fact]
        public void EventsCompletesACaptureWithItsSoftwareTrigger()
        {
            string folder = Programs.NewFolder(("Events.ini", Settings));
            string output = Programs.Run("006_BraleTec", folder);
            Assert.Contains("Software Trigger Set", output);
            Assert.Contains("Application Completed", output);
            // The board starts the transfer at -112; the extra samples asked for keep the whole length.
            for (int channel = 1; channel <= 2; channel++)
            {
                string file = Path.Combine(folder, "Events_CH" + channel + "_Acq1.dat");
                Assert.Equal(2000, Programs.Header(file, "Length"));
                Programs.AssertVolts(file, channel);
            }
        }

        // A channel triggers at Start, before the transfer thread takes its event's handle, so no
        // software trigger is needed. The length is capped at the samples from Start to the end of
        // the data.
        [Fact]
        public void EventsCompletesACaptureTriggeredByAChannel()
        {
            string folder = Programs.NewFolder(("Events.ini", Programs.Board + Programs.Application("Events", 2, "Start=-100\nLength=6144\n")));
            string output = Programs.Run("006_BraleTec", folder);
            Assert.Contains("Invalid Transfer Length was changed from 6144 to 4196", output);
            Assert.DoesNotContain("Software Trigger Set", output);
            Assert.Contains("Application Completed", output);
            for (int channel = 1; channel <= 2; channel++)
                Programs.AssertVolts(Path.Combine(folder, "Events_CH" + channel + "_Acq1.dat"), channel);
        }

        [Fact]
        public void CtrlCWhileWaitingForTheTriggerAbortsAndFreesTheSystem()
        {
            using Process process = Programs.Start("006_BraleTec", Programs.NewFolder(("Events.ini", Settings)));
            var output = new StringBuilder();
            var waiting = new ManualResetEventSlim();
            process.OutputDataReceived += (sender, e) =>
            {
                lock (output)
                    output.AppendLine(e.Data);
                if (e.Data != null && e.Data.Contains("Press Ctrl-C"))
                    waiting.Set();
            };
            process.BeginOutputReadLine();
            var errors = process.StandardError.ReadToEndAsync();
            Assert.True(waiting.Wait(30000));
            // The handler is installed once the settings are committed, well before the 3 s wait ends.
            Thread.Sleep(1000);
            Process.Start("kill", "-INT " + process.Id).WaitForExit();
            Assert.True(process.WaitForExit(30000));
            process.WaitForExit();

            Assert.Equal(0, process.ExitCode);
            Assert.Contains("Application Aborted", output.ToString());
            Assert.DoesNotContain("Software Trigger Set", output.ToString());
            Assert.DoesNotContain("was not freed", errors.Result);
        }
    }
}
