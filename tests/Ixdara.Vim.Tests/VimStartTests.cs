using System;
using System.IO;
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
            string log = Path.Combine(TestVim.LogFolder, "vim_" + DateTime.Now.ToString("yyyy-MM-dd") + ".log");
            Assert.True(File.Exists(log), "no log file " + log);
            string text;
            using (var reader = new StreamReader(new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                text = reader.ReadToEnd();
            }
            Assert.Contains("==========", text);
        }

        [Fact]
        public void BuildRefusesInvalidSettings()
        {
            string file = Path.Combine(TestVim.LogFolder, "not-a-folder.txt");
            File.WriteAllText(file, "");

            Assert.Throws<VimConfigException>(() => new VimConfig.Builder().Build());
            Assert.Throws<VimConfigException>(() => new VimConfig.Builder().LogLocation(file).Build());
            Assert.Throws<VimConfigException>(() => TestVim.Config().TerminalListeningPort(1023).Build());
            Assert.Throws<VimConfigException>(() => TestVim.Config().TerminalListeningPort(65536).Build());
            Assert.Throws<VimConfigException>(() => TestVim.Config().MaxNumberOfConnectedTerminals(0).Build());
            Assert.Throws<VimConfigException>(() => TestVim.Config().DefaultTransactionId(0).Build());
            Assert.NotNull(TestVim.Config().TerminalListeningPort(1024).Build());
        }

        [Fact]
        public void InitialiseNeedsAListenerAndRunsOnce()
        {
            IVim vim = VimFactory.CreateVim(TestVim.Config().ConnectMode(VimConnectMode.EcrConnectMode).Build());

            Assert.Throws<InvalidOperationException>(() => vim.Initialise());

            vim.AddVimListener(new RecordingVimListener());
            vim.Initialise();
            try
            {
                Assert.Throws<InvalidOperationException>(() => vim.Initialise());
            }
            finally
            {
                vim.UnInitialise();
            }
        }
    }
}
