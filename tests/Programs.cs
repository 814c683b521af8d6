using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using Xunit;

namespace NorrevelTests
{
    /// <summary>
    /// Runs a program through stubs/run in a new folder, as the README starts it, and reads what
    /// it saved.
    /// </summary>
    static class Programs
    {
        public static readonly string Root = FindRoot(AppContext.BaseDirectory);

        /// <summary>
        /// Two channels (the second with its own range and DC offset), 2048 samples before the
        /// trigger and 4096 after, triggered by channel 1.
        /// </summary>
        public const string Board =
            "[Acquisition]\nMode=2\nSampleRate=10000000\nSegmentCount=1\nDepth=4096\nSegmentSize=6144\nTriggerDelay=0\nTriggerTimeout=-1\n" +
            "[Channel1]\nRange=2000\nDCOffset=0\n[Channel2]\nRange=1000\nDCOffset=100\n[Trigger1]\nSource=1\n[Trigger2]\nSource=0\n";

        static string FindRoot(string folder)
        {
            while (!File.Exists(Path.Combine(folder, "Norrevel.sln")))
                folder = Path.GetDirectoryName(folder);
            return folder;
        }

        public static string NewFolder(params (string name, string text)[] files)
        {
            string folder = Path.Combine(Path.GetTempPath(), "norrevel-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            foreach (var (name, text) in files)
                File.WriteAllText(Path.Combine(folder, name), text);
            return folder;
        }

        public static string Application(string saveFileName, int saveFormat, string more = "")
        {
            return "[Application]\nSaveFileName=" + saveFileName + "\nSaveFormat=" + saveFormat + "\n" + more;
        }

        public static Process Start(string program, string folder)
        {
            var start = new ProcessStartInfo("bash") { WorkingDirectory = folder, RedirectStandardOutput = true, RedirectStandardError = true };
            start.ArgumentList.Add(Path.Combine(Root, "stubs", "run"));
            start.ArgumentList.Add(program);
            return Process.Start(start);
        }

        /// <summary>
        /// Everything the program printed; it must end by itself within a minute (else it is
        /// killed) with exit code 0.
        /// </summary>
        public static string Run(string program, string folder)
        {
            using Process process = Start(program, folder);
            var error = process.StandardError.ReadToEndAsync();
            var output = process.StandardOutput.ReadToEndAsync();
            bool ended = process.WaitForExit(60000);
            if (!ended)
                process.Kill(true);
            Assert.True(ended, program + " did not end");
            Assert.True(process.ExitCode == 0, output.Result + error.Result);
            return output.Result + error.Result;
        }

        /// <summary>
        /// The stand-in's signal: channel 1 a 0.5 V sine of 100 kHz, channel 2 a 0.3 V cosine of
        /// 250 kHz, rising through 0 V on channel 1 at address 0.
        /// </summary>
        public static double Signal(int channel, long address, double sampleRate = 10e6)
        {
            double t = address / sampleRate;
            return channel == 1 ? 0.5 * Math.Sin(2 * Math.PI * 100e3 * t) : 0.3 * Math.Cos(2 * Math.PI * 250e3 * t);
        }

        public static long Header(string file, string key)
        {
            return long.Parse(File.ReadLines(file).First(l => l.StartsWith(key + "=")).Substring(key.Length + 1), CultureInfo.InvariantCulture);
        }

        public static double[] Values(string file)
        {
            return File.ReadLines(file).Where(l => !l.Contains('=')).Select(l => double.Parse(l, CultureInfo.InvariantCulture)).ToArray();
        }

        /// <summary>
        /// Checks that a volts file holds Length values, each the channel's signal at its address
        /// (from Start on) multiplied by times; returns Start.
        /// </summary>
        public static long AssertVolts(string file, int channel, double times = 1)
        {
            long start = Header(file, "Start");
            double[] volts = Values(file);
            Assert.Equal(Header(file, "Length"), volts.Length);
            for (int i = 0; i < volts.Length; i++)
                Assert.True(Math.Abs(volts[i] - times * Signal(channel, start + i)) < 0.002 * times, file + " at " + (start + i) + ": " + volts[i]);
            return start;
        }
    }
}
