/*
 * Tests two IVim listener rules. A listening port already held by another socket must be reported
 * through OnVimError. An initialised instance must refuse to remove its last IVimListener. Each
 * test calls UnInitialise in a finally block so the instance is torn down even when an assert
 * fails.
 */
using System;
using System.Net;
using System.Net.Sockets;
using Ixdara.Vim.Api;
using Ixdara.Vim.Api.Configuration;
using Ixdara.Vim.Api.Events;
using Xunit;

namespace Ixdara.Vim.Tests
{
    public class VimListeningTests
    {
        [Fact]
        public void APortHeldByAnotherSocketReachesOnVimError()
        {
            // Binding port 0 on loopback holds a free port with the test's own socket, so the
            // library's bind to it must fail.
            var holder = new TcpListener(IPAddress.Loopback, 0);
            holder.Start();
            try
            {
                int port = ((IPEndPoint)holder.LocalEndpoint).Port;
                IVim vim = VimFactory.CreateVim(TestVim.Config().TerminalListeningPort(port).Build());
                var listener = new RecordingVimListener();
                vim.AddVimListener(listener);
                // The test expects Initialise to return normally and the bind failure to arrive
                // later as an event.
                vim.Initialise();
                try
                {
                    VimErrorEvent error;
                    Assert.True(listener.Errors.TryTake(out error, TestVim.Wait));
                    // The error's text must name the port that could not be used.
                    Assert.Contains(port.ToString(), error.ToString());
                }
                finally
                {
                    vim.UnInitialise();
                }
            }
            finally
            {
                holder.Stop();
            }
        }

        [Fact]
        public void TheLastListenerOfAnInitialisedVimStays()
        {
            // EcrConnectMode with no listening port, so only the listener rule is tested.
            IVim vim = VimFactory.CreateVim(TestVim.Config().ConnectMode(VimConnectMode.EcrConnectMode).Build());
            var first = new RecordingVimListener();
            var second = new RecordingVimListener();
            vim.AddVimListener(first);
            vim.AddVimListener(second);
            vim.Initialise();
            try
            {
                // Removing one of two listeners is allowed; removing the remaining one throws
                // InvalidOperationException.
                vim.RemoveVimListener(second);
                Assert.Throws<InvalidOperationException>(() => vim.RemoveVimListener(first));
            }
            finally
            {
                vim.UnInitialise();
            }
        }
    }
}
