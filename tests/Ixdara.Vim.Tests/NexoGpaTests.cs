/*
 * Runs the register against the child terminal for both retailer protocols and checks the outcome
 * from two sides. Each test takes a Till that speaks one protocol and drives its Api with the
 * Till's Recorder as the listener. It then checks the results the recorder collected and the lines
 * the terminal printed. The purchase test ties the authorised amount, the terminal transaction ID
 * and the receipt to the terminal's payment response, and checks that display, input and print
 * requests all came through. The GPA test checks that three calls fail with UnavailableService and
 * that nothing goes out for them before a following logout.
 */
using System;
using Ixdara.Vim.Api.Common;
using Ixdara.Vim.Api.Common.Account;
using Ixdara.Vim.Api.Common.Receipt;
using Ixdara.Vim.Api.DeviceRequests.Display;
using Ixdara.Vim.Api.DeviceRequests.Input;
using Ixdara.Vim.Api.DeviceRequests.Print;
using Ixdara.Vim.Api.Parameters;
using Ixdara.Vim.Api.Results;
using Xunit;

namespace Ixdara.Vim.Tests
{
    /// <summary>IVimApi over VF-NEXO-RETAILER 1.0 and VF-NEXO-RETAILER-GPA 1.0.</summary>
    public class NexoGpaTests
    {
        /// <summary>
        /// Each constant is a protocol name and version joined by '/', which is the form
        /// Register.TerminalAt splits.
        /// </summary>
        private const string Nexo = "VF-NEXO-RETAILER/1.0", Gpa = "VF-NEXO-RETAILER-GPA/1.0";

        /// <summary>
        /// The theory runs the purchase once for each protocol.
        /// </summary>
        [Theory]
        [InlineData(Nexo)]
        [InlineData(Gpa)]
        public void LoginAndAPurchaseWithItsDeviceRequests(string protocol)
        {
            // The Till is disposed at the end of the block even when an assertion or a timeout
            // throws.
            using (var till = EpasApiTests.Till.Speaking(protocol))
            {
                // The test makes no Login call of its own, so it relies on the Till having logged
                // in already.
                Assert.Equal(Register.EcrId, till.Recorder.WaitFor<LoginResult>().EcrId);

                till.Api.StartTransaction(new TransactionParameters.PurchaseBuilder()
                    .EcrId(Register.EcrId)
                    .EcrTransactionId(new TransactionId("42", DateTime.Now))
                    .Currency(CurrencyType.EUR)
                    .Amount(12.34m)
                    .Build(), till.Recorder);
                TransactionResult result = till.Recorder.WaitFor<TransactionResult>();

                Assert.Equal(12.34m, result.AuthorizedAmount);
                string id = result.TerminalTransactionId.Id;
                // The ID from the result must appear in a '>>' line that the terminal printed for
                // its PaymentResponse; for example, an ID of 17 needs the text
                // "TransactionID":"17" on that line.
                till.StandIn.WaitForLine(line => line.StartsWith(">>") && line.Contains("\"PaymentResponse\"") && line.Contains("\"TransactionID\":\"" + id + "\""));
                // Find returns null when there is no customer receipt, and the next line would
                // then throw a NullReferenceException instead of failing an assertion.
                Receipt receipt = result.Receipts.Find(r => r.DocumentType == DocumentType.CustomerReceipt);
                Assert.Contains("Transaction " + id, receipt.Content.Text.PlainText);
                // Has only checks that each kind of request arrived at some point; the recorder
                // answered the input with its default Yes and the print with success.
                Assert.True(till.Recorder.Has<DisplayRequestData>() && till.Recorder.Has<InputRequestData>() && till.Recorder.Has<PrintRequestData>());
            }
        }

        [Fact]
        public void GpaRefusesInputAndAccountSelectionsWithoutSendingThem()
        {
            using (var till = EpasApiTests.Till.Speaking(Gpa))
            {
                var account = new AccountItem.Builder()
                    .AccountId(new AccountId("A1", DateTime.Now))
                    .Status(AccountStatusType.Open)
                    .Currency(CurrencyType.EUR)
                    .TotalAmount(10m)
                    .Build();

                // The three calls are started back to back without waiting, and the recorder keeps
                // each failure in whatever order it arrives.
                till.Api.StartInput(new InputParameters.Builder().EcrId(Register.EcrId).InputType(InputType.Barcode).Build(), till.Recorder);
                till.Api.StartAccountSelection(new AccountSelectionParameters.Builder().EcrId(Register.EcrId).AddAccountItem(account).Build(), till.Recorder);
                till.Api.StartAccountOperationSelection(new AccountOperationSelectionParameters.Builder()
                    .EcrId(Register.EcrId).AccountItem(account).Build(), till.Recorder);

                Assert.Equal(FailureErrorType.UnavailableService, till.Recorder.WaitFor<InputFailureResult>().Error);
                Assert.Equal(FailureErrorType.UnavailableService, till.Recorder.WaitFor<AccountSelectionFailureResult>().Error);
                Assert.Equal(FailureErrorType.UnavailableService, till.Recorder.WaitFor<AccountOperationSelectionFailureResult>().Error);
                // Sends leave in order, so anything sent for the three calls would reach the
                // stand-in before the logout that follows them.
                till.Api.Logout(new LogoutParameters.Builder().EcrId(Register.EcrId).Build(), till.Recorder);
                // WaitForLine returns the earliest matching line, so skipping the login exchange
                // and any response lines leaves the first other message the terminal got; it must
                // be the logout, which shows that none of the three refused calls sent one.
                string first = till.StandIn.WaitForLine(line => line.StartsWith("<<") && !line.Contains("\"LoginRequest\"")
                    && !line.Contains("\"SaleToPOIResponse\""));
                Assert.Contains("\"LogoutRequest\"", first);
                // Waiting here lets the logout finish before the Till is disposed.
                till.Recorder.WaitFor<LogoutResult>();
            }
        }
    }
}
