/*
 * Tests the setup where the register creates the terminal and connects to it. A StandIn listens on
 * a free port, Register.Dialling creates a Terminal aimed at that port, and a login through that
 * terminal's IVimApi is checked twice: by the EcrId in its LoginResult and by a LoginRequest line
 * that the StandIn logs. The second test covers the errors CreateTerminal raises.
 */
using System;
using Ixdara.Vim.Api;
using Ixdara.Vim.Api.Results;
using Xunit;

namespace Ixdara.Vim.Tests
{
    public class EcrInitiatedTests
    {
        [Fact]
        public void ACreatedTerminalLogsInAtTheStandIn()
        {
            int port = TestVim.FreePort();
            using (var standIn = StandIn.Listening(port))
            {
                Terminal terminal;
                using (Register.Dialling(port, out terminal))
                {
                    var recorder = new Recorder();
                    LoginResult result = Register.Login(terminal.GetVimApi(recorder), recorder);

                    Assert.Equal(Register.EcrId, result.EcrId);
                    standIn.WaitForLine(line => line.StartsWith("<<") && line.Contains("\"LoginRequest\""));
                }
            }
        }

        [Fact]
        public void CreateTerminalRefusesAnUnknownProtocolASecondSerialNumberAndTerminalConnectMode()
        {
            int port = TestVim.FreePort();
            Terminal terminal;
            using (Register register = Register.Dialling(port, out terminal))
            {
                // Both calls use the register from Dialling, which already holds TERM1 on EPAS, so
                // each call changes only one thing: the protocol, or a repeat of that serial
                // number.
                Assert.Contains("Unknown protocol", Assert.Throws<ArgumentException>(
                    () => register.Vim.CreateTerminal(Register.TerminalAt(port, "TERM2", "EPAS/3.0"))).Message);
                Assert.Contains("already exist", Assert.Throws<ArgumentException>(
                    () => register.Vim.CreateTerminal(Register.TerminalAt(port, "TERM1"))).Message);
            }
            // This register is configured with a terminal listening port rather than by Dialling,
            // so CreateTerminal must fail with an InvalidOperationException that names
            // TerminalConnectMode.
            using (var register = new Register(TestVim.Config().TerminalListeningPort(TestVim.FreePort()).Build()))
            {
                Assert.Contains("TerminalConnectMode", Assert.Throws<InvalidOperationException>(
                    () => register.Vim.CreateTerminal(Register.TerminalAt(port, "TERM3"))).Message);
            }
        }
    }
}
