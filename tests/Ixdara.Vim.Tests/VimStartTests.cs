/*
 * Tests start-up. CreateVim must begin logging in the configured folder. VimConfig.Builder must
 * reject out-of-range settings. Initialise must throw without a listener and throw again when
 * called on an instance that is already initialised.
 */
using System;
using System.IO;
using System.Threading;
using Ixdara.Vim.Api;
using Ixdara.Vim.Api.Configuration;
using Xunit;

namespace Ixdara.Vim.Tests
{
    public class VimStartTests
    {
        [Fact]
        public void CreateVimStartsLoggingInTheLogLocation()
        {
            IVim vim = VimFactory.CreateVim(TestVim.Config().Build());

            Assert.NotNull(vim);
            // Logging is set up once per process, possibly by a test running beside this one.
            string log = Path.Combine(TestVim.LogFolder, "vim_" + DateTime.Now.ToString("yyyy-MM-dd") + ".log");
            // Polls every 100 ms for up to TestVim.Wait for the "==========" marker, since the log
            // may be written after CreateVim returns or by another test's instance.
            DateTime end = DateTime.UtcNow + TestVim.Wait;
            while (!ReadShared(log).Contains("==========") && DateTime.UtcNow < end)
            {
                Thread.Sleep(100);
            }
            Assert.Contains("==========", ReadShared(log));
        }

        /// <summary>
        /// Returns an empty string while the file does not exist, so the polling loop keeps going;
        /// FileShare.ReadWrite lets it open a file the logger still holds open for writing.
        /// </summary>
        private static string ReadShared(string file)
        {
            if (!File.Exists(file))
            {
                return "";
            }
            using (var reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                return reader.ReadToEnd();
            }
        }

        [Fact]
        public void BuildRefusesInvalidSettings()
        {
            // An existing plain file, used below as a log location, which must be refused.
            string file = Path.Combine(TestVim.LogFolder, "not-a-folder.txt");
            File.WriteAllText(file, "");

            // A builder with no log location at all must be refused.
            Assert.Throws<VimConfigException>(() => new VimConfig.Builder().Build());
            Assert.Throws<VimConfigException>(() => new VimConfig.Builder().LogLocation(file).Build());
            // Ports below 1024 or above 65535 are refused: 1023 and 65536 fail, while 1024 is
            // accepted in the last check.
            Assert.Throws<VimConfigException>(() => TestVim.Config().TerminalListeningPort(1023).Build());
            Assert.Throws<VimConfigException>(() => TestVim.Config().TerminalListeningPort(65536).Build());
            // A cap of zero terminals and a default transaction id of zero are both refused.
            Assert.Throws<VimConfigException>(() => TestVim.Config().MaxNumberOfConnectedTerminals(0).Build());
            Assert.Throws<VimConfigException>(() => TestVim.Config().DefaultTransactionId(0).Build());
            Assert.NotNull(TestVim.Config().TerminalListeningPort(1024).Build());
        }

        [Fact]
        public void InitialiseNeedsAListenerAndRunsOnce()
        {
            IVim vim = VimFactory.CreateVim(TestVim.Config().ConnectMode(VimConnectMode.EcrConnectMode).Build());

            // With no IVimListener added yet, Initialise throws InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => vim.Initialise());

            vim.AddVimListener(new RecordingVimListener());
            vim.Initialise();
            try
            {
                // A second Initialise on an initialised instance also throws; the finally block
                // still calls UnInitialise.
                Assert.Throws<InvalidOperationException>(() => vim.Initialise());
            }
            finally
            {
                vim.UnInitialise();
            }
        }
    }
}
