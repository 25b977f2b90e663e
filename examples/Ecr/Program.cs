/*
 * Runs a command-line cash register through one complete payment session with a single terminal
 * reached over TCP. Main configures the library, registers this object as listener and creates the
 * terminal, then blocks. Callbacks drive the rest, each one sending the next request: terminal
 * ready leads to login, a successful login to one purchase, and any purchase outcome to logout.
 * Each callback that ends the session sets the shared done event, which releases Main; these are a
 * library error, login failure, either logout result and a timeout. The api field is filled when
 * the terminal is ready, and the later callbacks send their requests through it.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Threading;
using Ixdara.Vim.Api;
using Ixdara.Vim.Api.Common;
using Ixdara.Vim.Api.Common.Receipt;
using Ixdara.Vim.Api.Configuration;
using Ixdara.Vim.Api.DeviceRequests.Display;
using Ixdara.Vim.Api.DeviceRequests.Input;
using Ixdara.Vim.Api.DeviceRequests.Print;
using Ixdara.Vim.Api.Events;
using Ixdara.Vim.Api.Listeners;
using Ixdara.Vim.Api.Parameters;
using Ixdara.Vim.Api.Results;
using Ixdara.Vim.Api.TerminalInformation;
using Ixdara.Vim.Api.TerminalInformation.TerminalConnection;

namespace Ixdara.Vim.Examples.Ecr
{
    /// <summary>
    /// A cash register in short: it dials one EPAS terminal, logs in, makes one purchase and logs
    /// out. Usage: Ecr HOST:PORT AMOUNT
    /// </summary>
    internal class Program : IVimListener, IVimApiListener, ILoginResultListener, ITransactionResultListener, ILogoutResultListener
    {
        /// <summary>
        /// The same id goes into the login, the purchase and the logout, so all three requests name
        /// one register.
        /// </summary>
        private const string EcrId = "ECR1";

        /// <summary>
        /// Set by each callback that ends the session; Main waits on it.
        /// </summary>
        private readonly ManualResetEventSlim done = new ManualResetEventSlim();
        private readonly decimal amount;
        /// <summary>
        /// Null until OnTerminalReady runs; the purchase and Logout both go through it, so they
        /// must come after that callback.
        /// </summary>
        private IVimApi api;

        private Program(decimal amount)
        {
            this.amount = amount;
        }

        private static int Main(string[] args)
        {
            // Exit code 2 means wrong usage and 1 means the session did not end within the wait. 0
            // means it ended, whether the purchase was approved, declined or never started.
            if (args.Length != 2)
            {
                Console.WriteLine("Usage: Ecr HOST:PORT AMOUNT");
                return 2;
            }
            // The amount is parsed with the invariant culture, so "12.50" reads as twelve and a
            // half whatever the machine's locale. A malformed amount throws here, before any
            // connection is attempted.
            var program = new Program(decimal.Parse(args[1], CultureInfo.InvariantCulture));
            string logFolder = Path.Combine(Path.GetTempPath(), "ecr-example");
            Directory.CreateDirectory(logFolder);

            IVim vim = VimFactory.CreateVim(new VimConfig.Builder()
                .LogLocation(logFolder)
                .ConnectMode(VimConnectMode.EcrConnectMode)
                .Build());
            vim.AddVimListener(program);
            vim.Initialise();
            // The terminal is described with fixed identification and the endpoint parsed from the
            // first argument. Readiness is not returned from this call but arrives later through
            // OnTerminalReady.
            vim.CreateTerminal(new TerminalInformation.Builder()
                .SerialNumber("TERM1")
                .TerminalId("T1")
                .ProtocolName("EPAS")
                .ProtocolVersion("2.0")
                .TerminalConnection(new TcpTerminalConnection.Builder()
                    .SocketAddress(IPEndPoint.Parse(args[0]))
                    .ConnectionInitiationType(ConnectionInitiationType.EcrInitiated)
                    .ConnectionManagementType(ConnectionManagementType.ConnectionPersistent)
                    .Build())
                .Build());

            // Blocks for at most two minutes; any callback that ends the session releases it
            // earlier.
            bool finished = program.done.Wait(TimeSpan.FromMinutes(2));
            // Runs on both outcomes, so a session that timed out is still shut down before the
            // process exits.
            vim.UnInitialise();
            return finished ? 0 : 1;
        }

        public void OnTerminalReady(TerminalReadyEvent evnt)
        {
            Console.WriteLine("Terminal ready: " + evnt.Terminal.TerminalInformation.SerialNumber);
            // The handle is bound to this object, which also receives the terminal's display,
            // input and print requests. Login's outcome comes back through the login-result
            // overloads of OnSuccess and OnFailure below.
            api = evnt.Terminal.GetVimApi(this);
            api.Login(new LoginParameters.Builder()
                .EcrId(EcrId)
                .EcrSerial("ECR-0001")
                .EcrLanguage(LanguageType.English)
                .AddEcrCapability(EcrCapabilitiesType.PrinterReceipt)
                .AddEcrCapability(EcrCapabilitiesType.CashierDisplay)
                .AddEcrCapability(EcrCapabilitiesType.CashierInput)
                .SoftwareName("Ecr example")
                .SoftwareVersion("1.0")
                .SoftwareManufacturer("Ixdara")
                .Build(), this);
        }

        /// <summary>
        /// A library error ends the wait without logging out, and Main then exits with code 0.
        /// </summary>
        public void OnVimError(VimErrorEvent evnt) { Console.WriteLine("Error: " + evnt.ErrorMessage); done.Set(); }

        public void OnSuccess(LoginResult result)
        {
            Console.WriteLine("Logged in");
            try
            {
                // The register's transaction id pairs the fixed "1" with the local time, so two
                // runs differ only by timestamp.
                api.StartTransaction(new TransactionParameters.PurchaseBuilder()
                    .EcrId(EcrId)
                    .EcrTransactionId(new TransactionId("1", DateTime.Now))
                    .Currency(CurrencyType.EUR)
                    .Amount(amount)
                    .Build(), this);
            }
            catch (ArgumentException e)
            {
                // An ArgumentException while building or starting the purchase skips the
                // transaction but still logs out, so the session still ends through the logout
                // callbacks.
                Console.WriteLine("Purchase refused: " + e.Message);
                Logout();
            }
        }

        public void OnSuccess(TransactionResult result)
        {
            // The null-conditional chains print blanks when the terminal sends no card data or no
            // terminal transaction id, instead of throwing.
            Console.WriteLine("Approved: {0} {1}, terminal transaction {2}", result.AuthorizedAmount, result.PaymentInstrumentData?.CardData?.MaskedPan, result.TerminalTransactionId?.Id);
            foreach (Receipt receipt in result.Receipts)
            {
                Console.WriteLine("Receipt ({0}):{1}{2}", receipt.DocumentType, Environment.NewLine, receipt.Content?.Text?.PlainText);
            }
            // Logout follows approval and decline alike, so every purchase outcome ends in a
            // logout result that sets done.
            Logout();
        }

        public void OnFailure(TransactionFailureResult result) { Console.WriteLine("Declined: {0} {1}", result.Error, result.AdditionalReason); Logout(); }

        public void OnDisplayRequest(DisplayRequestData requestData)
        {
            foreach (DisplayOutput output in requestData.DisplayOutput)
            {
                // Display text is only echoed to the console; nothing is sent back to the
                // terminal.
                Console.WriteLine("Display ({0}): {1}", output.DeviceType, output.Content?.Text?.PlainText?.Trim());
            }
        }

        public void OnInputRequest(InputRequestData requestData, IInputReceiver inputReceiver)
        {
            Console.WriteLine("Input ({0}): {1} -> yes", requestData.InputType, requestData.DisplayOutput?.Content?.Text?.PlainText?.Trim());
            // Every input request is confirmed with yes, whatever its input type, so the session
            // never waits on a person.
            inputReceiver.InputConfirmation(ConfirmType.Yes);
        }

        public void OnInputRequestAborted(InputRequestAbortedData requestAbortedData) { Console.WriteLine("Input aborted"); }

        public void OnPrintRequest(PrintRequestData requestData, IPrintReceiver printReceiver)
        {
            Console.WriteLine("Print ({0}):{1}{2}", requestData.DocumentType, Environment.NewLine, requestData.Content?.Text?.PlainText);
            // Printing is simulated: the document goes to the console and success is reported at
            // once.
            printReceiver.PrintSuccess();
        }

        /// <summary>
        /// Uses api, so it is reached only from callbacks that follow a successful login.
        /// </summary>
        private void Logout() { api.Logout(new LogoutParameters.Builder().EcrId(EcrId).Build(), this); }

        /// <summary>
        /// Both logout outcomes end the session.
        /// </summary>
        public void OnSuccess(LogoutResult result) { Console.WriteLine("Logged out"); done.Set(); }
        public void OnFailure(LogoutFailureResult result) { Console.WriteLine("Logout failed: " + result.Error); done.Set(); }
        public void OnFailure(LoginFailureResult result) { Console.WriteLine("Login failed: {0} {1}", result.Error, result.AdditionalReason); done.Set(); }
        /// <summary>
        /// A timeout ends the wait without a logout.
        /// </summary>
        public void OnTimeout(TimeoutReason reason) { Console.WriteLine("Timeout: " + reason); done.Set(); }

        public void OnConnectionChangedEvent(ConnectionChangedEvent evnt) { Console.WriteLine("Connection: " + evnt.Type); }
        public void OnCommunicationErrorEvent(CommunicationErrorEvent evnt) { Console.WriteLine("Communication error: " + evnt); }
        public void OnCardEvent(CardEvent evnt) { Console.WriteLine("Card: " + evnt.Type); }
        public void OnTerminalMaintenanceEvent(MaintenanceEvent evnt) { }
        public void OnBarcodeScanEvent(BarcodeScanEvent evnt) { }
        public void OnAccountSearchEvent(AccountSearchEvent evnt) { }
    }
}
