/*
 * Checks two CommonUtils helpers: GetVersionFromRegistry must read framework entries from a
 * registry tree kept on disk and write them to the log, and CallOnlyOnce must wrap an action so
 * that it runs a single time.
 */
using System;
using System.IO;
using System.Text;
using seltevo;
using seltevo.Tests;
using ZenleTix;
using Xunit;

namespace ZenleTix.Tests
{
    public class CommonUtilsTests : IClassFixture<RegistryTree>
    {
        private const string NDP = @"SOFTWARE\Microsoft\NET Framework Setup\NDP";

        private readonly RegistryTree tree;

        public CommonUtilsTests(RegistryTree tree)
        {
            this.tree = tree;
        }

        [Fact]
        public void GetVersionFromRegistryLogsTheInstalledFrameworks()
        {
            // The REG_SZ data keeps its UTF-16 terminator here, but the expected log line has none
            // before " SP1".
            tree.WriteValue(NDP + @"\v3.5", "Version", RegistryValue.REG_SZ, Encoding.Unicode.GetBytes("3.5.30729.4926\0"));
            tree.WriteValue(NDP + @"\v3.5", "SP", RegistryValue.REG_DWORD, BitConverter.GetBytes(1));
            tree.WriteValue(NDP + @"\v4\Full", "Release", RegistryValue.REG_DWORD, BitConverter.GetBytes(533320));
            tree.WriteValue(NDP + @"\CDF\v4.0", "Version", RegistryValue.REG_SZ, Encoding.Unicode.GetBytes("4.0\0"));
            FileInfo logFile = new FileInfo(Path.Combine(tree.Root, "log", "UIApp.log"));

            Logger.Start(logFile);
            Logger log = new Logger(typeof(CommonUtilsTests));
            CommonUtils.GetVersionFromRegistry(log);
            Logger.ShutDown();
            // This is logged after ShutDown, and the last assertion checks that it does not reach
            // the file.
            log.Info("after shutdown");

            string logged = File.ReadAllText(logFile.FullName);
            Assert.Contains("INFO  [CommonUtilsTests] v3.5 3.5.30729.4926 SP1", logged);
            Assert.Contains(@"v4\Full Release 533320", logged);
            // The CDF key has a Version value too, yet no logged line may name it.
            Assert.DoesNotContain("CDF", logged);
            Assert.DoesNotContain("ERROR", logged);
            Assert.DoesNotContain("after shutdown", logged);
        }

        [Fact]
        public void CallOnlyOnceRunsTheActionOnItsFirstCallOnly()
        {
            int calls = 0;
            Action once = CommonUtils.CallOnlyOnce(() => calls++);

            // The second call must leave the count at 1.
            once();
            once();

            Assert.Equal(1, calls);
        }
    }
}
