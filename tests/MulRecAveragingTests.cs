using System;
using System.IO;
using System.Runtime.InteropServices;
using Ini;
using Xunit;

namespace NorrevelTests
{
    public class MulRecAveragingTests
    {
        static MulRecAveragingTests()
        {
            // IniFile's kernel32 is the stand-in, which stubs/run finds for the programs.
            NativeLibrary.SetDllImportResolver(typeof(IniFile).Assembly,
                (name, assembly, path) => NativeLibrary.Load(Path.Combine(Programs.Root, "stubs", "bin", "libkernel32.so")));
        }

        static string Settings(string application, int averages)
        {
            // The replace runs before the application text is added, so only the board's
            // SegmentCount=1 becomes 12 and the application's own SegmentCount is kept.
            return Programs.Board.Replace("SegmentCount=1", "SegmentCount=12") + application + "[MulRecAveraging]\nNumOfAverage=" + averages + "\n";
        }

        [Fact]
        public void MulRecAveragingSavesCountTimesTheSignalForEachChannelAndSegment()
        {
            string folder = Programs.NewFolder(("SignalAveraging.ini", Settings(Programs.Application("Avg", 2, "Start=-500\nLength=1000\nSegmentStart=9\nSegmentCount=3\n"), 8)));
            string output = Programs.Run("004_Ini", folder);
            Assert.Contains("Selecting MulRec Averaging TD from image 1.", output);
            Assert.Contains("Acquisition completed", output);
            // Each value must be 8 times the signal, within 0.016 V, and each file must start at
            // -500; segment numbers have two digits in the names.
            foreach (string segment in new[] { "09", "10", "11" })
                for (int channel = 1; channel <= 2; channel++)
                    Assert.Equal(-500, Programs.AssertVolts(Path.Combine(folder, "Avg_CH" + channel + "-" + segment + ".dat"), channel, 8));
            Assert.Equal(6, Directory.GetFiles(folder, "Avg_*").Length);
        }

        [Fact]
        public void IniFileRules()
        {
            string folder = Programs.NewFolder(("Settings.ini", "[Numbers]\nCount=12\nBig=5000000000\nWord=twelve\n"));
            var ini = new IniFile(Path.GetRelativePath(Directory.GetCurrentDirectory(), Path.Combine(folder, "Settings.ini")));
            Assert.NotEqual(0, ini.IniDoesSectionExist("Numbers"));
            Assert.Equal(0, ini.IniDoesSectionExist("Missing"));
            Assert.Equal(12, ini.IniReadInt("Numbers", "Count", 50));
            Assert.Equal(50, ini.IniReadInt("Numbers", "Missing", 50));
            Assert.Equal(50, ini.IniReadInt("Missing", "Count", 50));
            Assert.Equal("none", ini.IniReadString("Numbers", "Missing", "none"));
            // 5000000000 is over Int32.MaxValue and comes back whole only through the long
            // overload.
            Assert.Equal(5000000000L, ini.IniReadInt("Numbers", "Big", 1L));
            Assert.Equal(7L, ini.IniReadInt("Numbers", "Missing", 7L));
            // Through the int overload a word reads as 0, not as the default, while the long
            // overload throws.
            Assert.Equal(0, ini.IniReadInt("Numbers", "Word", 50));
            Assert.Throws<FormatException>(() => ini.IniReadInt("Numbers", "Word", 50L));
        }

        [Fact]
        public void MulRecAveragingErrorPaths()
        {
            string output = Programs.Run("004_Ini", Programs.NewFolder(("SignalAveraging.ini", Settings(Programs.Application("Avg", 0), 8))));
            Assert.Contains("Error: Wrong save file format", output);
            Assert.DoesNotContain("Acquisition completed", output);

            output = Programs.Run("004_Ini", Programs.NewFolder(("SignalAveraging.ini", Settings(Programs.Application("Avg", 2), 0))));
            Assert.Contains("Invalid averaging count.", output);
            Assert.DoesNotContain("Acquisition completed", output);
        }
    }
}
