using System;
using System.IO;
using System.Reflection;
using Xunit;

namespace ValriRex.Tests
{
    /// <summary>
    /// 003's Main, run in process against the RvcLib64 stand-in (LD_LIBRARY_PATH), which appends
    /// one line per flashed image to the file named by RVCLIB_LOG.
    /// </summary>
    public class CodecFWUpdaterTests : IDisposable
    {
        /// <summary>
        /// A new folder per test instance, so logs and images of one test never reach another.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "codecfw-" + Guid.NewGuid().ToString("N"));
        private readonly string log;

        public CodecFWUpdaterTests()
        {
            Directory.CreateDirectory(folder);
            log = Path.Combine(folder, "rvclib.log");
            // Set before Main runs, so the library writes its log into this test's folder.
            Environment.SetEnvironmentVariable("RVCLIB_LOG", log);
        }

        /// <summary>
        /// Deletes the folder with its images and log.
        /// </summary>
        public void Dispose() => Directory.Delete(folder, true);

        private static int RunMain(params string[] args)
        {
            // Main is non-public, so it is found by reflection and run in this process.
            var main = Assembly.Load("CodecFWUpdater").GetType("CodecFWUpdater.Program")
                .GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic);
            return (int)main.Invoke(null, new object[] { args });
        }

        [Fact]
        public void HandsTheTypesFirmwareFileToItsDevice()
        {
            File.WriteAllBytes(Path.Combine(folder, "03F00A8C.rfw"), new byte[1234]);
            File.WriteAllBytes(Path.Combine(folder, "03F0078B.rfw"), new byte[99]);

            // Only the file for type 4's device (03F00A8C) is flashed; the other image in the
            // folder is ignored.
            Assert.Equal(0, RunMain("-t", "4", "-c", folder));

            Assert.Contains("UpdateFW_USB vid=03F0 pid=0A8C size=1234 ", File.ReadAllText(log));
        }

        [Fact]
        public void TypeThreeFlashesItsOwnDeviceWithTheTypeOneFile()
        {
            File.WriteAllBytes(Path.Combine(folder, "03F0078B.rfw"), new byte[77]);

            Assert.Equal(0, RunMain("-c", folder, "-t", "3"));

            // The image comes from the 03F0078B file, but the flashed device is 0951/170F.
            Assert.Contains("UpdateFW_USB vid=0951 pid=170F size=77 ", File.ReadAllText(log));
        }

        [Theory]
        [InlineData("")]
        [InlineData("-t 1")]
        [InlineData("-t x -c .")]
        public void BadArgumentsReturnMinusOne(string args)
        {
            // The empty case splits into an empty array, so Main gets no arguments at all.
            Assert.Equal(-1, RunMain(args.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)));
            // No log file means nothing was flashed.
            Assert.False(File.Exists(log));
        }

        [Fact]
        public void MissingFirmwareFileReturnsMinusOne()
        {
            Assert.Equal(-1, RunMain("-t", "5", "-c", folder));
            Assert.False(File.Exists(log));
        }
    }
}
