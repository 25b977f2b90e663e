/*
 * Wraps one IVim for a test. The constructor creates it from a config, attaches a recording
 * listener and initialises it, and Dispose uninitialises it. Dialling builds an ECR-connect
 * register, adds one terminal on a loopback port and blocks until the listener reports that
 * terminal ready. Login sends fixed login parameters and waits on the recorder for the result.
 */
using System;
using System.Net;
using Ixdara.Vim.Api;
using Ixdara.Vim.Api.Common;
using Ixdara.Vim.Api.Configuration;
using Ixdara.Vim.Api.Parameters;
using Ixdara.Vim.Api.Results;
using Ixdara.Vim.Api.TerminalInformation;
using Ixdara.Vim.Api.TerminalInformation.TerminalConnection;

namespace Ixdara.Vim.Tests
{
    /// <summary>
    /// A register as a caller builds it: VimFactory.CreateVim, an IVimListener, Initialise, then
    /// terminals and their IVimApi.
    /// </summary>
    internal sealed class Register : IDisposable
    {
        /// <summary>
        /// Login sends this ID, and the tests compare LoginResult.EcrId against it.
        /// </summary>
        public const string EcrId = "ECR1";

        public readonly IVim Vim;
        public readonly RecordingVimListener VimListener = new RecordingVimListener();

        public Register(VimConfig config)
        {
            Vim = VimFactory.CreateVim(config);
            // The listener is attached before Initialise, so it is in place for anything the VIM
            // reports from then on.
            Vim.AddVimListener(VimListener);
            Vim.Initialise();
        }

        /// <summary>An ECR-initiated register with one terminal at the stand-in's port.</summary>
        public static Register Dialling(int port, out Terminal terminal, string protocol = "EPAS/2.0")
        {
            var register = new Register(TestVim.Config().ConnectMode(VimConnectMode.EcrConnectMode).Build());
            register.Vim.CreateTerminal(TerminalAt(port, "TERM1", protocol));
            // The token source cancels itself after TestVim.Wait, which bounds the wait for the
            // ready terminal.
            terminal = register.VimListener.Ready.Take(new System.Threading.CancellationTokenSource(TestVim.Wait).Token).Terminal;
            return register;
        }

        public static TerminalInformation TerminalAt(int port, string serialNumber, string protocol = "EPAS/2.0")
        {
            // The protocol must contain a '/'. "VF-NEXO-RETAILER-GPA/1.0" gives the name
            // "VF-NEXO-RETAILER-GPA" and the version "1.0", while a string with no '/' makes
            // nameVersion[1] throw IndexOutOfRangeException.
            string[] nameVersion = protocol.Split('/');
            return new TerminalInformation.Builder()
                .SerialNumber(serialNumber)
                .TerminalId("T1")
                .ProtocolName(nameVersion[0])
                .ProtocolVersion(nameVersion[1])
                .TerminalConnection(new TcpTerminalConnection.Builder()
                    .SocketAddress(new IPEndPoint(IPAddress.Loopback, port))
                    .ConnectionInitiationType(ConnectionInitiationType.EcrInitiated)
                    .ConnectionManagementType(ConnectionManagementType.ConnectionPersistent)
                    .Build())
                .Build();
        }

        /// <summary>
        /// The declared capabilities are printer receipt, cashier display and cashier input,
        /// matching the three kinds of device request the purchase test expects.
        /// </summary>
        public static LoginParameters LoginParameters()
        {
            return new LoginParameters.Builder()
                .EcrId(EcrId)
                .EcrSerial("ECR-0001")
                .EcrLanguage(LanguageType.English)
                .AddEcrCapability(EcrCapabilitiesType.PrinterReceipt)
                .AddEcrCapability(EcrCapabilitiesType.CashierDisplay)
                .AddEcrCapability(EcrCapabilitiesType.CashierInput)
                .SoftwareName("Tests")
                .SoftwareVersion("1.0")
                .SoftwareManufacturer("Ixdara")
                .Build();
        }

        /// <summary>Logs in through api and returns the result the recorder got.</summary>
        public static LoginResult Login(IVimApi api, Recorder recorder)
        {
            api.Login(LoginParameters(), recorder);
            return recorder.WaitFor<LoginResult>();
        }

        public void Dispose()
        {
            Vim.UnInitialise();
        }
    }
}
