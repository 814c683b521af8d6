using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace NorrevelTests
{
    public class ProgramTests
    {
        [Fact]
        public void AcquireSavesEveryChannelInVoltsFollowingTheSignal()
        {
            string folder = Programs.NewFolder(("Acquire.ini", Programs.Board + Programs.Application("Wave", 2, "Start=-1000\nLength=3000\n")));
            string output = Programs.Run("001_Acquire", folder);
            Assert.Contains("Acquisition completed", output);
            // AssertVolts returns the file's Start, which must be the asked -1000, that is 1000
            // samples before the trigger.
            Assert.Equal(-1000, Programs.AssertVolts(Path.Combine(folder, "Wave_CH1.dat"), 1));
            Assert.Equal(-1000, Programs.AssertVolts(Path.Combine(folder, "Wave_CH2.dat"), 2));
        }

        [Fact]
        public void ComplexTriggerSavesDecimalCodes()
        {
            string folder = Programs.NewFolder(("ComplexTrigger.ini", Programs.Board + Programs.Application("Codes", 0, "Start=0\nLength=2000\n")));
            Assert.Contains("Acquisition completed", Programs.Run("002_ComplexTrigger", folder));
            foreach (int channel in new[] { 1, 2 })
            {
                // Raw codes have no volts to compare with, so the check is on the count and on
                // more than 10 distinct values.
                double[] codes = Programs.Values(Path.Combine(folder, "Codes_CH" + channel + ".dat"));
                Assert.Equal(2000, codes.Length);
                Assert.True(codes.Distinct().Count() > 10);
            }
        }

        [Fact]
        public void NorrevelAcquireVBSavesSigFiles()
        {
            string folder = Programs.NewFolder(("Acquire.ini", Programs.Board + Programs.Application("Sig", 3, "Start=0\nLength=1000\n")));
            Assert.Contains("All channels are saved as NorrevelScope SIG files", Programs.Run("003_NorrevelAcquireVB", folder));
            foreach (int channel in new[] { 1, 2 })
            {
                byte[] file = File.ReadAllBytes(Path.Combine(folder, "Sig_CH" + channel + ".dat"));
                // The first 32 bytes, read as ASCII, must begin with the SIG marker text.
                Assert.StartsWith("NorrevelScope SIG file", Encoding.ASCII.GetString(file, 0, 32));
                // The file length must be 32 + 72 bytes plus 2 per sample: 2104 bytes for 1000
                // samples.
                Assert.Equal(32 + 72 + 1000 * 2, file.Length);
            }
        }

        // With a trigger delay the acquisition ends at TriggerDelay + Depth (6096), past Depth.
        [Fact]
        public void DeepAcquisitionSavesPagesCoveringTheTransferLength()
        {
            string board = Programs.Board.Replace("TriggerDelay=0", "TriggerDelay=2000");
            string folder = Programs.NewFolder(("DeepAcquisition.ini", board + Programs.Application("Page", 2, "Start=2000\nLength=4096\nPageSize=1024\n")));
            Assert.Contains("Acquisition completed", Programs.Run("005_DeepAcquisition", folder));
            for (int channel = 1; channel <= 2; channel++)
            {
                // Each page must start where the previous one ended: from 2000, the page lengths
                // read from the headers must add up to 4096, ending at 6096.
                long next = 2000;
                for (int page = 1; page <= 4; page++)
                {
                    string file = Path.Combine(folder, "Page_CH" + channel + "-" + page + ".dat");
                    Assert.Equal(next, Programs.AssertVolts(file, channel));
                    next += Programs.Header(file, "Length");
                }
                Assert.Equal(2000 + 4096, next);
            }
            // 4 pages by 2 channels.
            Assert.Equal(8, Directory.GetFiles(folder, "Page_*").Length);
        }

        [Fact]
        public void MultipleSystemsSavesTheFilesOfBothSystems()
        {
            // Neither settings file has a Start line, so the transfer start is left to the
            // application defaults.
            string folder = Programs.NewFolder(
                ("System1.ini", Programs.Board + Programs.Application("First", 2, "Length=1000\n")),
                ("System2.ini", Programs.Board + Programs.Application("Second", 2, "Length=1000\n")));
            string output = Programs.Run("008_MultipleSystems", folder);
            // Splitting on the text gives one more piece than there are matches, so this counts
            // exactly two completions, one per system.
            Assert.Equal(2, output.Split("Acquisition completed").Length - 1);
            foreach (string name in new[] { "First", "Second" })
                for (int channel = 1; channel <= 2; channel++)
                    Programs.AssertVolts(Path.Combine(folder, name + "_CH" + channel + ".dat"), channel);
        }

        [Fact]
        public void ErrorPathsTheProgramsCheck()
        {
            // No settings file: the board's own settings and the application defaults, and the
            // run still completes.
            string folder = Programs.NewFolder();
            string output = Programs.Run("001_Acquire", folder);
            Assert.Contains("Cannot find Acquire.ini - using default application parameters", output);
            Assert.Contains("Cannot find Acquire.ini - using default parameters.", output);
            Assert.Contains("Acquisition completed", output);
            for (int channel = 1; channel <= 2; channel++)
            {
                string file = Path.Combine(folder, "Data_CH" + channel + ".dat");
                // The application defaults transfer 4096 samples into Data_CH1.dat and
                // Data_CH2.dat.
                Assert.Equal(4096, Programs.Header(file, "Length"));
                Programs.AssertVolts(file, channel);
            }

            // A settings file without application data.
            output = Programs.Run("002_ComplexTrigger", Programs.NewFolder(("ComplexTrigger.ini", Programs.Board)));
            Assert.Contains("No ini entry for application data. Using defaults", output);

            // A commit the board refuses prints its text and acquires nothing.
            folder = Programs.NewFolder(("DeepAcquisition.ini", Programs.Board.Replace("Depth=4096", "Depth=8192") + Programs.Application("Page", 2)));
            // A depth of 8192 is more than the board's SegmentSize of 6144, which the commit
            // refuses with the quoted text.
            output = Programs.Run("005_DeepAcquisition", folder);
            Assert.Contains("Invalid depth: the depth is over the segment size.", output);
            Assert.DoesNotContain("Acquisition completed", output);

            // A page before a channel's last that cannot be saved is reported, and no completion.
            folder = Programs.NewFolder(("DeepAcquisition.ini", Programs.Board + Programs.Application("Page", 2, "Start=0\nLength=4096\nPageSize=1024\n")));
            // A folder under the second page's file name makes opening that path fail; Start 0 and
            // Length 4096 in pages of 1024 give pages 1 to 4, so page 2 is not the last.
            Directory.CreateDirectory(Path.Combine(folder, "Page_CH1-2.dat"));
            output = Programs.Run("005_DeepAcquisition", folder);
            Assert.Contains("File Error: Cannot open Page_CH1-2.dat", output);
            Assert.DoesNotContain("Acquisition completed", output);

            // 006: a channel that cannot be saved ends the run as aborted, not completed.
            output = Programs.Run("006_BraleTec", Programs.NewFolder(("Events.ini", Programs.Board + Programs.Application("missing/Events", 2))));
            Assert.Contains("File Error: Cannot open missing/Events_CH2_Acq1.dat", output);
            Assert.Contains("Application Aborted", output);

            // A save into a folder that does not exist is a file error, and no system reports its
            // channels saved.
            folder = Programs.NewFolder(
                ("System1.ini", Programs.Board + Programs.Application("missing/First", 2, "Length=100\n")),
                ("System2.ini", Programs.Board + Programs.Application("missing/Second", 2, "Length=100\n")));
            // The subfolder missing does not exist, so the first file of the first system fails,
            // with the system's error text appended to the message.
            output = Programs.Run("008_MultipleSystems", folder);
            Assert.Contains("File Error: Cannot open missing/First_CH1.dat: No such file or directory", output);
            // No Acquisition completed line may come from either system.
            Assert.DoesNotContain("Acquisition completed", output);
        }
    }
}
