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
    }
}
