/*
 * Shared helpers for the tests: a process-wide log folder and wait timeout, a config builder
 * already pointed at that folder, a free-port finder, and an IVimListener that queues the events
 * it receives.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Ixdara.Vim.Api.Configuration;
using Ixdara.Vim.Api.Events;
using Ixdara.Vim.Api.Listeners;

namespace Ixdara.Vim.Tests
{
    /// <summary>
    /// Shared test set-up. The library configures its logging once per process, so every test
    /// logs to the one folder made here.
    /// </summary>
    internal static class TestVim
    {
        /// <summary>
        /// Created once when the class is first used; the GUID makes the folder unique to this test
        /// run.
        /// </summary>
        public static readonly string LogFolder = CreateLogFolder();

        /// <summary>
        /// Upper bound for every blocking wait and polling loop in the tests.
        /// </summary>
        public static readonly TimeSpan Wait = TimeSpan.FromSeconds(20);

        private static string CreateLogFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "vim-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static VimConfig.Builder Config()
        {
            // Each builder starts with the log location set, because Build throws without one (see
            // BuildRefusesInvalidSettings).
            return new VimConfig.Builder().LogLocation(LogFolder);
        }

        public static int FreePort()
        {
            // Port 0 lets the operating system pick an unused port; the listener is stopped so the
            // test can bind that port itself.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }

    /// <summary>
    /// Records what the library reports to an IVimListener.
    /// </summary>
    internal class RecordingVimListener : IVimListener
    {
        /// <summary>
        /// Tests take from these queues with TryTake and a timeout instead of polling.
        /// </summary>
        public readonly BlockingCollection<TerminalReadyEvent> Ready = new BlockingCollection<TerminalReadyEvent>();
        public readonly BlockingCollection<VimErrorEvent> Errors = new BlockingCollection<VimErrorEvent>();

        public void OnTerminalReady(TerminalReadyEvent evnt)
        {
            Ready.Add(evnt);
        }

        public void OnVimError(VimErrorEvent evnt)
        {
            Errors.Add(evnt);
        }
    }
}
