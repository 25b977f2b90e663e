using System;
using Ixdara.Vim.Api;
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
        private const string Nexo = "VF-NEXO-RETAILER/1.0", Gpa = "VF-NEXO-RETAILER-GPA/1.0";

        [Theory]
        [InlineData(Nexo)]
        [InlineData(Gpa)]
        public void LoginAndAPurchaseWithItsDeviceRequests(string protocol)
        {
            int port = TestVim.FreePort();
            using (var standIn = StandIn.Listening(port, "--protocol", protocol))
            {
                Terminal terminal;
                using (Register.Dialling(port, out terminal, protocol))
                {
                    var recorder = new Recorder();
                    IVimApi api = terminal.GetVimApi(recorder);
                    Assert.Equal(Register.EcrId, Register.Login(api, recorder).EcrId);

                    api.StartTransaction(new TransactionParameters.PurchaseBuilder()
                        .EcrId(Register.EcrId)
                        .EcrTransactionId(new TransactionId("42", DateTime.Now))
                        .Currency(CurrencyType.EUR)
                        .Amount(12.34m)
                        .Build(), recorder);
                    TransactionResult result = recorder.WaitFor<TransactionResult>();

                    Assert.Equal(12.34m, result.AuthorizedAmount);
                    string id = result.TerminalTransactionId.Id;
                    standIn.WaitForLine(line => line.StartsWith(">>") && line.Contains("\"PaymentResponse\"") && line.Contains("\"TransactionID\":\"" + id + "\""));
                    Receipt receipt = result.Receipts.Find(r => r.DocumentType == DocumentType.CustomerReceipt);
                    Assert.Contains("Transaction " + id, receipt.Content.Text.PlainText);
                    Assert.True(recorder.Has<DisplayRequestData>() && recorder.Has<InputRequestData>() && recorder.Has<PrintRequestData>());
                }
            }
        }

        [Fact]
        public void GpaRefusesInputAndAccountSelectionsWithoutSendingThem()
        {
            int port = TestVim.FreePort();
            using (var standIn = StandIn.Listening(port, "--protocol", Gpa))
            {
                Terminal terminal;
                using (Register.Dialling(port, out terminal, Gpa))
                {
                    var recorder = new Recorder();
                    IVimApi api = terminal.GetVimApi(recorder);
                    Register.Login(api, recorder);
                    var account = new AccountItem.Builder()
                        .AccountId(new AccountId("A1", DateTime.Now))
                        .Status(AccountStatusType.Open)
                        .Currency(CurrencyType.EUR)
                        .TotalAmount(10m)
                        .Build();

                    api.StartInput(new InputParameters.Builder().EcrId(Register.EcrId).InputType(InputType.Barcode).Build(), recorder);
                    api.StartAccountSelection(new AccountSelectionParameters.Builder().EcrId(Register.EcrId).AddAccountItem(account).Build(), recorder);
                    api.StartAccountOperationSelection(new AccountOperationSelectionParameters.Builder()
                        .EcrId(Register.EcrId).AccountItem(account).Build(), recorder);

                    Assert.Equal(FailureErrorType.UnavailableService, recorder.WaitFor<InputFailureResult>().Error);
                    Assert.Equal(FailureErrorType.UnavailableService, recorder.WaitFor<AccountSelectionFailureResult>().Error);
                    Assert.Equal(FailureErrorType.UnavailableService, recorder.WaitFor<AccountOperationSelectionFailureResult>().Error);
                    // Sends leave in order, so anything sent for the three calls would reach the
                    // stand-in before the logout that follows them.
                    api.Logout(new LogoutParameters.Builder().EcrId(Register.EcrId).Build(), recorder);
                    string first = standIn.WaitForLine(line => line.StartsWith("<<") && !line.Contains("\"LoginRequest\"")
                        && !line.Contains("\"SaleToPOIResponse\""));
                    Assert.Contains("\"LogoutRequest\"", first);
                    recorder.WaitFor<LogoutResult>();
                }
            }
        }
    }
}
