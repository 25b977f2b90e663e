/*
 * Checks how a register handles terminals that connect in to its listening port. It covers
 * accepting terminals up to a configured maximum, letting a connect listener decide, handing a
 * session over when the same serial dials again, and closing and reopening the port across
 * UnInitialise and Initialise. Each test takes a free loopback port, builds a Register listening
 * on it, and starts StandIn instances with connect arguments. Ready takes one TerminalReadyEvent
 * from the register's queue per accepted terminal, so tests dial, wait for Ready and log in before
 * dialling again.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Ixdara.Vim.Api;
using Ixdara.Vim.Api.Configuration;
using Ixdara.Vim.Api.Events;
using Ixdara.Vim.Api.Listeners;
using Xunit;

namespace Ixdara.Vim.Tests
{
    /// <summary>Terminals that dial in to the register's listening port.</summary>
    public class TerminalInitiatedTests
    {
        /// <summary>
        /// Protocol string for the second run of each theory; the refusal text a StandIn prints
        /// differs between this and "EPAS/2.0".
        /// </summary>
        private const string Gpa = "VF-NEXO-RETAILER-GPA/1.0";

        /// <summary>Decides each TerminalConnectEvent: accepts serial numbers starting with "OK".</summary>
        private sealed class Gate : ITerminalConnectListener
        {
            /// <summary>
            /// Holds every event passed in, refused ones included, so a test can count how many
            /// connects reached the listener.
            /// </summary>
            public readonly BlockingCollection<TerminalConnectEvent> Seen = new BlockingCollection<TerminalConnectEvent>();

            public void OnTerminalConnect(TerminalConnectEvent evnt)
            {
                Seen.Add(evnt);
                // "OK1" is accepted and "NO1" is rejected; there is no other case.
                if (evnt.TerminalInformation.SerialNumber.StartsWith("OK"))
                {
                    evnt.AcceptTerminal();
                }
                else
                {
                    evnt.RejectTerminal();
                }
            }
        }

        /// <summary>
        /// Builds a Register from the shared test config with the given listening port and a
        /// terminal cap that defaults to 5.
        /// </summary>
        private static Register Listening(int port, int max = 5)
        {
            return new Register(TestVim.Config().TerminalListeningPort(port).MaxNumberOfConnectedTerminals(max).Build());
        }

        /// <summary>
        /// Starts a StandIn told to connect to the given loopback port with the given serial and
        /// protocol.
        /// </summary>
        private static StandIn Dial(int port, string serial, string protocol = "EPAS/2.0")
        {
            return new StandIn("--connect", "127.0.0.1:" + port, "--serial", serial, "--protocol", protocol);
        }

        /// <summary>
        /// Blocks for up to TestVim.Wait (20 s) and fails with "no OnTerminalReady" on timeout;
        /// each call consumes one event, so two terminals need two calls.
        /// </summary>
        private static Terminal Ready(Register register)
        {
            TerminalReadyEvent ready;
            Assert.True(register.VimListener.Ready.TryTake(out ready, TestVim.Wait), "no OnTerminalReady");
            return ready.Terminal;
        }

        /// <summary>
        /// Polls by opening a TCP connection every 50 ms; the exception filter lets the
        /// SocketException through once TestVim.Wait has passed, so the loop cannot run forever.
        /// </summary>
        private static void WaitUntilListening(int port)
        {
            DateTime end = DateTime.UtcNow + TestVim.Wait;
            while (true)
            {
                try
                {
                    using (var probe = new TcpClient())
                    {
                        // A successful connect proves the port is listening, and the using block
                        // closes the probe at once.
                        probe.Connect(IPAddress.Loopback, port);
                        return;
                    }
                }
                catch (SocketException) when (DateTime.UtcNow < end)
                {
                    Thread.Sleep(50);
                }
            }
        }

        [Theory]
        [InlineData("EPAS/2.0")]
        [InlineData(Gpa)]
        public void WithoutAConnectListenerTerminalsAreAcceptedUpToTheMaximum(string protocol)
        {
            int port = TestVim.FreePort();
            // A cap of 1 means the first terminal fills the only slot, so the second must be
            // refused.
            using (Register register = Listening(port, 1))
            using (StandIn first = Dial(port, "TERM1", protocol))
            {
                Terminal terminal = Ready(register);
                Assert.Equal("TERM1", terminal.TerminalInformation.SerialNumber);
                var recorder = new Recorder();
                // Logging in through the first terminal shows it is fully usable before the second
                // dials; the EcrId returned must match Register.EcrId.
                Assert.Equal(Register.EcrId, Register.Login(terminal.GetVimApi(recorder), recorder).EcrId);

                using (StandIn second = Dial(port, "TERM2", protocol))
                {
                    // The refusal line depends on the protocol under test.
                    if (protocol == Gpa)
                    {
                        second.WaitForLine(line => line.Contains("GPA identification refused"));
                    }
                    else
                    {
                        second.WaitForLine(line => line.Contains("IDENTIFICATION REFUSED: Refusal"));
                    }
                    // A true result means the refused StandIn ended by itself.
                    Assert.True(second.WaitForExit());
                }
            }
        }

        [Fact]
        public void AConnectListenerAcceptsOrRejects()
        {
            int port = TestVim.FreePort();
            using (Register register = Listening(port))
            {
                var gate = new Gate();
                // Once a connect listener is set, Gate makes each accept or reject decision.
                register.Vim.SetTerminalConnectListener(gate);
                // The refused terminal is dialled and waited on until it exits, so its event comes
                // before the one for OK1.
                using (StandIn refused = Dial(port, "NO1"))
                {
                    refused.WaitForLine(line => line.Contains("IDENTIFICATION REFUSED: Refusal"));
                    Assert.True(refused.WaitForExit());
                }
                using (StandIn accepted = Dial(port, "OK1"))
                {
                    // Only the accepted terminal produces an OnTerminalReady.
                    Assert.Equal("OK1", Ready(register).TerminalInformation.SerialNumber);
                    accepted.WaitForLine(line => line.Contains("identification accepted"));
                }
                // Both connects passed through Gate, the rejected one included, so the count is 2.
                Assert.Equal(2, gate.Seen.Count);
            }
        }

        [Theory]
        [InlineData("EPAS/2.0")]
        [InlineData(Gpa)]
        public void ATerminalThatDialsAgainIsHandedOver(string protocol)
        {
            int port = TestVim.FreePort();
            using (Register register = Listening(port))
            {
                var recorder = new Recorder();
                IVimApi api;
                using (StandIn first = Dial(port, "TERM1", protocol))
                {
                    // The API object is kept after the first StandIn is disposed, so it can be
                    // used again with the redialled connection.
                    api = Ready(register).GetVimApi(recorder);
                    Register.Login(api, recorder);
                }
                using (StandIn again = Dial(port, "TERM1", protocol))
                {
                    // A redial with the same serial is reported to the existing API's recorder as
                    // Reestablished rather than as a new ready terminal, which the next line
                    // checks.
                    recorder.WaitFor<ConnectionChangedEvent>(e => e.Type == ConnectionChangedEventType.Reestablished);
                    Assert.Empty(register.VimListener.Ready);
                    Register.Login(api, new Recorder()); // only the new connection can answer
                }
            }
        }

        [Fact]
        public void UnInitialiseStopsListeningAndClosesTerminalsThenInitialiseWorksAgain()
        {
            // One port is where the register listens; on the other a StandIn listens so the
            // register can dial out to it, which MixedConnectMode allows alongside incoming
            // terminals.
            int port = TestVim.FreePort(), dialledPort = TestVim.FreePort();
            var config = TestVim.Config().ConnectMode(VimConnectMode.MixedConnectMode).TerminalListeningPort(port)
                .MaxNumberOfConnectedTerminals(2).Build();
            using (var register = new Register(config))
            using (StandIn dialled = StandIn.Listening(dialledPort, "--serial", "TERM2"))
            {
                using (StandIn dialling = Dial(port, "TERM1"))
                {
                    // This first Ready is for the dialling terminal; the one taken for login below
                    // comes from CreateTerminal.
                    Ready(register);
                    // The register dials out to the listening StandIn as TERM2.
                    register.Vim.CreateTerminal(Register.TerminalAt(dialledPort, "TERM2"));
                    var recorder = new Recorder();
                    Register.Login(Ready(register).GetVimApi(recorder), recorder);

                    // UnInitialise must close both the incoming and the outgoing connection and
                    // stop listening; the next three steps check each.
                    register.Vim.UnInitialise();
                    dialling.WaitForLine(line => line.Contains("the register closed the connection"));
                    dialled.WaitForLine(line => line.Contains("# connection closed"));
                    using (var refused = new TcpClient())
                    {
                        // The connect fails because the listening port has been released.
                        Assert.Throws<SocketException>(() => refused.Connect(IPAddress.Loopback, port));
                    }
                }

                // Initialise again with the same config, so the register listens on the same port.
                register.Vim.Initialise();
                // Listening may not be in place when Initialise returns, so poll before dialling.
                WaitUntilListening(port);
                using (StandIn terminal = Dial(port, "TERM1"))
                {
                    Assert.Equal("TERM1", Ready(register).TerminalInformation.SerialNumber);
                }
            }
        }
    }
}
