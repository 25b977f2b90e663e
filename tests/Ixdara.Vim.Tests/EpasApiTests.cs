/*
 * Drives IVimApi operations end to end over EPAS against a StandIn. Each test builds a Till, which
 * starts a StandIn on a free port, has a register dial it, takes the terminal's IVimApi bound to a
 * shared Recorder and logs in; disposal closes the register before the StandIn. Results reach
 * whichever Recorder was passed as the listener, so tests give a call its own Recorder when its
 * answer must be kept apart. Small helpers build parameters with the fixed EcrId and a fresh ECR
 * transaction id, while StandIn arguments or typed commands steer what the terminal answers.
 */
using System;
using System.Linq;
using System.Threading;
using Ixdara.Vim.Api;
using Ixdara.Vim.Api.Common;
using Ixdara.Vim.Api.Common.Account;
using Ixdara.Vim.Api.Common.BalanceInquiry;
using Ixdara.Vim.Api.Common.Print;
using Ixdara.Vim.Api.Common.TransactionTotals;
using Ixdara.Vim.Api.DeviceRequests.Display;
using Ixdara.Vim.Api.DeviceRequests.Input;
using Ixdara.Vim.Api.DeviceRequests.Print;
using Ixdara.Vim.Api.Events;
using Ixdara.Vim.Api.Parameters;
using Ixdara.Vim.Api.Results;
using Xunit;
using PaymentInstrumentType = Ixdara.Vim.Api.Common.PaymentInstrumentData.PaymentInstrumentType;

namespace Ixdara.Vim.Tests
{
    /// <summary>Every IVimApi job on EPAS 2.0, end to end against the stand-in terminal.</summary>
    public class EpasApiTests
    {
        /// <summary>
        /// Tests compare results against this value, so it has to be the id that Register logs in
        /// with.
        /// </summary>
        private const string EcrId = Register.EcrId;
        /// <summary>
        /// The masked card number expected in purchase, card info and balance results.
        /// </summary>
        private const string MaskedPan = "999999******0001";

        /// <summary>
        /// Incremented with Interlocked so that concurrent callers each get a distinct value; it is
        /// never reset, so ids keep growing across all tests in the process.
        /// </summary>
        private static int ecrTransactionCounter;

        /// <summary>A stand-in, a register dialling it and a logged-in IVimApi whose IVimApiListener is Recorder.</summary>
        internal sealed class Till : IDisposable
        {
            public readonly StandIn StandIn;
            public readonly Register Register;
            /// <summary>
            /// This is the listener for the login and for calls that pass no Recorder of their own,
            /// so results from several calls can pile up here.
            /// </summary>
            public readonly Recorder Recorder = new Recorder();
            /// <summary>
            /// Created with Recorder as its listener, which is why tests wait on Recorder for
            /// terminal events such as card and connection events.
            /// </summary>
            public readonly IVimApi Api;

            /// <summary>
            /// Extra arguments go to the StandIn unchanged, and the register side uses EPAS/2.0.
            /// </summary>
            public Till(params string[] args) : this("EPAS/2.0", args)
            {
            }

            /// <summary>
            /// The steps must run in this order: the StandIn listens before the register dials the
            /// port, and the API is taken from the terminal before Login is called on it.
            /// </summary>
            private Till(string protocol, string[] args)
            {
                int port = TestVim.FreePort();
                StandIn = StandIn.Listening(port, args);
                Terminal terminal;
                Register = Register.Dialling(port, out terminal, protocol);
                Api = terminal.GetVimApi(Recorder);
                Register.Login(Api, Recorder);
            }

            /// <summary>The same over another protocol, given as NAME/VERSION.</summary>
            public static Till Speaking(string protocol)
            {
                // The same NAME/VERSION string goes to the StandIn as --protocol and to
                // Register.Dialling, so both sides are told the same protocol.
                return new Till(protocol, new[] { "--protocol", protocol });
            }

            /// <summary>Starts a transaction with its own listener (it also gets the device requests) and waits for its result.</summary>
            public Recorder Run(TransactionParameters parameters, Recorder listener = null)
            {
                // A fresh Recorder for each run keeps this transaction's device requests and
                // result apart from other calls.
                listener = listener ?? new Recorder();
                Api.StartTransaction(parameters, listener);
                // Either outcome ends the wait, so callers then WaitFor the exact result type they
                // expect on the returned Recorder.
                listener.WaitFor<object>(r => r is TransactionResult || r is TransactionFailureResult);
                return listener;
            }

            public TransactionResult Purchase(decimal amount)
            {
                // Runs an EUR purchase with its own Recorder and returns the approved result.
                return Run(EpasApiTests.Purchase(amount, CurrencyType.EUR)).WaitFor<TransactionResult>();
            }

            public void Dispose()
            {
                // The register is closed before the StandIn.
                // EventsTypedIntoTheStandInReachTheListener disposes the StandIn itself first, so
                // StandIn.Dispose can run a second time here.
                Register.Dispose();
                StandIn.Dispose();
            }
        }

        private static TransactionId NextId()
        {
            // Ids run E1, E2, E3 in call order and are stamped with the current UTC time; for
            // example, the third call in the process returns id E3.
            return new TransactionId("E" + Interlocked.Increment(ref ecrTransactionCounter), DateTime.UtcNow);
        }

        private static TransactionParameters Purchase(decimal amount, CurrencyType currency)
        {
            // Every purchase carries the fixed EcrId and a new ECR transaction id, so no two runs
            // share one.
            return new TransactionParameters.PurchaseBuilder().EcrId(EcrId).EcrTransactionId(NextId()).Currency(currency).Amount(amount).Build();
        }

        private static TransactionParameters Refund(decimal amount)
        {
            // Refunds set no currency here, yet the reconciliation test expects them in the EUR
            // totals.
            return new TransactionParameters.RefundBuilder().EcrId(EcrId).EcrTransactionId(NextId()).Amount(amount).Build();
        }

        private static TransactionParameters Reversal(TransactionId original)
        {
            // Every reversal names terminal T1 and an amount of 20, which matches the 20 purchase
            // it undoes; the original is found by its terminal transaction id.
            return new TransactionParameters.ReversalBuilder().EcrId(EcrId).TerminalId("T1").TerminalTransactionId(original).Amount(20m).Build();
        }

        private static TransactionStatusParameters StatusOf(string serviceId, TransactionStatusType type)
        {
            // Finds an earlier call by the ServiceId its result carried; the type says which kind
            // of transaction to report.
            return new TransactionStatusParameters.Builder().EcrId(EcrId).ReferenceServiceId(serviceId).TransactionStatusType(type).Build();
        }

        private static ReconciliationParameters Reconciliation(ReconciliationType type)
        {
            return new ReconciliationParameters.Builder().EcrId(EcrId).ReconciliationType(type).Build();
        }

        private static AccountItem Account(string id, decimal amount)
        {
            // Total and remaining amounts are set equal, so each account opens with its whole
            // amount still remaining.
            return new AccountItem.Builder().AccountId(new AccountId(id, DateTime.UtcNow)).Status(AccountStatusType.Open)
                .Currency(CurrencyType.EUR).TotalAmount(amount).RemainingAmount(amount).Build();
        }

        [Fact]
        public void AfterLogoutCallsFailLoggedOutUntilTheNextLogin()
        {
            using (var till = new Till())
            {
                // The same logout parameters are used for both logouts.
                var logout = new LogoutParameters.Builder().EcrId(EcrId).Build();
                till.Api.Logout(logout, till.Recorder);
                Assert.Equal(EcrId, till.Recorder.WaitFor<LogoutResult>().EcrId);

                // While logged out, a transaction is still answered through its listener, as a
                // LoggedOut failure rather than an exception.
                Assert.Equal(FailureErrorType.LoggedOut, till.Run(Purchase(5m, CurrencyType.EUR)).WaitFor<TransactionFailureResult>().Error);
                // A second logout while already logged out is still answered with a LogoutResult,
                // not a failure.
                var again = new Recorder();
                till.Api.Logout(logout, again);
                Assert.Equal(EcrId, again.WaitFor<LogoutResult>().EcrId);

                // Logging in again restores the session: the login reports the serial number, and
                // the next purchase is approved for its full amount.
                Assert.Equal("TERM1", Register.Login(till.Api, new Recorder()).TerminalSerialNumber);
                Assert.Equal(7m, till.Purchase(7m).AuthorizedAmount);
            }
        }

        [Fact]
        public void LoginWhileATerminalPrintRunsIsNotAllowed()
        {
            using (var till = new Till())
            {
                // Ten passes add a text line and a QR code each, twenty elements in all. The
                // NotAllowed answer depends on the login below arriving while this job still runs.
                var print = new PrintParameters.Builder().EcrId(EcrId);
                for (int i = 0; i < 10; i++)
                {
                    print.AddPrintElement("Line " + i).AddPrintElement(new QrCodePrintElement.Builder().Value("https://example.org/r/" + i)
                        .Height(20).Width(20).ErrorCorrection(QrCodeErrorCorrectionType.Medium).Build());
                }
                till.Api.StartTerminalPrint(print.Build(), till.Recorder);

                var login = new Recorder();
                till.Api.Login(Register.LoginParameters(), login);
                Assert.Equal(FailureErrorType.NotAllowed, login.WaitFor<LoginFailureResult>().Error);
                // The refused login does not stop the print, which still ends with its own
                // PrintResult on the Till's Recorder.
                Assert.Equal(EcrId, till.Recorder.WaitFor<PrintResult>().EcrId);
            }
        }

        [Fact]
        public void APurchaseIsConfirmedPrintedAndApproved()
        {
            using (var till = new Till())
            {
                // Kept so that the EcrTransactionId in the result can be checked against the one
                // sent.
                TransactionId ecrTransactionId = NextId();
                Recorder listener = till.Run(new TransactionParameters.PurchaseBuilder()
                    .EcrId(EcrId).EcrTransactionId(ecrTransactionId).Currency(CurrencyType.EUR).Amount(12.34m).Build());
                TransactionResult result = listener.WaitFor<TransactionResult>();

                Assert.Equal(TransactionType.Purchase, result.TransactionType);
                Assert.Equal(12.34m, result.AuthorizedAmount);
                Assert.Equal(ecrTransactionId.Id, result.EcrTransactionId.Id);
                // Only the T prefix of the terminal id is checked, but the customer receipt has to
                // quote the full id.
                Assert.StartsWith("T", result.TerminalTransactionId.Id);
                Assert.Equal(MaskedPan, result.PaymentInstrumentData.CardData.MaskedPan);
                Assert.Contains(result.Receipts, r => r.DocumentType == DocumentType.CustomerReceipt
                                                      && r.Content.Text.PlainText.Contains("Transaction " + result.TerminalTransactionId.Id));
                // The device requests go to the per-run listener: a display of the amount, a
                // confirmation input, and a customer copy to print.
                Assert.Contains("PURCHASE 12.34 EUR", listener.WaitFor<DisplayRequestData>().DisplayOutput[0].Content.Text.PlainText);
                Assert.Contains("Confirm amount", listener.WaitFor<InputRequestData>().DisplayOutput.Content.Text.PlainText);
                Assert.Contains("CUSTOMER COPY", listener.WaitFor<PrintRequestData>().Content.Text.PlainText);
                // Card insert and removal are terminal events, so they arrive at the Till's
                // Recorder, not at the per-run listener.
                till.Recorder.WaitFor<CardEvent>(e => e.Type == CardEventType.CardInserted);
                till.Recorder.WaitFor<CardEvent>(e => e.Type == CardEventType.CardRemoved);
            }
        }

        [Fact]
        public void ADeclinedConfirmationGivesRefusal()
        {
            using (var till = new Till())
            {
                // In this test the Recorder answers the amount confirmation with No, and the
                // terminal reports that as a Refusal with no receipts.
                var failure = till.Run(Purchase(7m, CurrencyType.EUR), new Recorder { Answer = ConfirmType.No }).WaitFor<TransactionFailureResult>();

                Assert.Equal(FailureErrorType.Refusal, failure.Error);
                Assert.Equal(TransactionType.Purchase, failure.TransactionType);
                Assert.Empty(failure.Receipts);
            }
        }

        [Fact]
        public void RefundAndAReservationWithItsCompletionAreApproved()
        {
            using (var till = new Till())
            {
                // The refund is approved for its amount and comes with a receipt marked REFUND.
                TransactionResult refund = till.Run(Refund(3m)).WaitFor<TransactionResult>();
                Assert.Equal(TransactionType.Refund, refund.TransactionType);
                Assert.Equal(3m, refund.AuthorizedAmount);
                Assert.Contains(refund.Receipts, r => r.Content.Text.PlainText.Contains("REFUND"));

                TransactionResult reservation = till.Run(new TransactionParameters.OneTimeReservationBuilder()
                    .EcrId(EcrId).EcrTransactionId(NextId()).Amount(50m).Build()).WaitFor<TransactionResult>();
                Assert.Equal(TransactionType.OneTimeReservation, reservation.TransactionType);
                Assert.Equal(50m, reservation.AuthorizedAmount);

                // The completion names the reservation by its terminal transaction id and takes 42
                // of the 50 reserved; it receives a terminal id of its own.
                TransactionResult completion = till.Run(new TransactionParameters.ReservationCompletionBuilder()
                    .EcrId(EcrId).EcrTransactionId(NextId()).TerminalTransactionId(reservation.TerminalTransactionId).Amount(42m).Build())
                    .WaitFor<TransactionResult>();
                Assert.Equal(TransactionType.ReservationCompletion, completion.TransactionType);
                Assert.Equal(42m, completion.AuthorizedAmount);
                Assert.NotEqual(reservation.TerminalTransactionId.Id, completion.TerminalTransactionId.Id);
            }
        }

        [Fact]
        public void AReversalUndoesAPurchaseOnlyOnce()
        {
            using (var till = new Till())
            {
                TransactionResult purchase = till.Purchase(20m);

                TransactionResult reversal = till.Run(Reversal(purchase.TerminalTransactionId)).WaitFor<TransactionResult>();
                Assert.Equal(TransactionType.Reversal, reversal.TransactionType);
                Assert.Equal(20m, reversal.AuthorizedAmount);
                Assert.Contains(reversal.Receipts, r => r.Content.Text.PlainText.Contains("REVERSAL"));

                // A second reversal of the same purchase is NotAllowed, and a reversal naming an
                // id the terminal never issued is NotFound.
                Assert.Equal(FailureErrorType.NotAllowed, till.Run(Reversal(purchase.TerminalTransactionId)).WaitFor<TransactionFailureResult>().Error);
                var unknown = new TransactionId("T-UNKNOWN", DateTime.UtcNow);
                Assert.Equal(FailureErrorType.NotFound, till.Run(Reversal(unknown)).WaitFor<TransactionFailureResult>().Error);

                // The reversal can be read back by its ServiceId using the Reversal status type.
                till.Api.TransactionStatus(StatusOf(reversal.ServiceId, TransactionStatusType.Reversal), till.Recorder);
                TransactionStatusResult status = till.Recorder.WaitFor<TransactionStatusResult>();
                Assert.Equal(TransactionType.Reversal, status.TransactionResult.TransactionType);
                Assert.Equal(reversal.TerminalTransactionId.Id, status.TransactionResult.TerminalTransactionId.Id);
            }
        }

        [Fact]
        public void AbortEndsAPurchaseWaitingForConfirmationThatBlocksOtherCalls()
        {
            using (var till = new Till())
            {
                // An Answer of null leaves the confirmation unanswered, which keeps the purchase
                // open; InputRequested signals once the terminal has asked for it.
                var listener = new Recorder { Answer = null };
                till.Api.StartTransaction(Purchase(9m, CurrencyType.EUR), listener);
                Assert.True(listener.InputRequested.Wait(TestVim.Wait));

                var other = new Recorder();
                // While the purchase waits, another transaction is refused as NotAllowed, but
                // input and logout are refused as Busy; each failure goes to the other listener.
                Assert.Equal(FailureErrorType.NotAllowed, till.Run(Purchase(1m, CurrencyType.EUR), other).WaitFor<TransactionFailureResult>().Error);
                till.Api.StartInput(new InputParameters.Builder().EcrId(EcrId).InputType(InputType.Barcode).TimeoutInSeconds(30).Build(), other);
                Assert.Equal(FailureErrorType.Busy, other.WaitFor<InputFailureResult>().Error);
                till.Api.Logout(new LogoutParameters.Builder().EcrId(EcrId).Build(), other);
                Assert.Equal(FailureErrorType.Busy, other.WaitFor<LogoutFailureResult>().Error);
                // Typing an Abort event into the StandIn makes the terminal withdraw its input
                // request, which the purchase listener receives as InputRequestAbortedData.
                till.StandIn.Type("event Abort");
                Assert.Equal(EcrId, listener.WaitFor<InputRequestAbortedData>().EcrId);

                // Abort takes no listener, so the purchase ends through its own listener with an
                // Aborted failure that keeps the Purchase type.
                till.Api.Abort(new AbortParameters.Builder().EcrId(EcrId).Build());

                TransactionFailureResult failure = listener.WaitFor<TransactionFailureResult>();
                Assert.Equal(FailureErrorType.Aborted, failure.Error);
                Assert.Equal(TransactionType.Purchase, failure.TransactionType);
            }
        }

        [Fact]
        public void TransactionStatusRepeatsEarlierPurchasesAndFailsForAnUnknownService()
        {
            using (var till = new Till())
            {
                // One approved purchase and one declined purchase give two ServiceIds to look up.
                TransactionResult purchase = till.Purchase(15m);
                TransactionFailureResult declined = till.Run(Purchase(6m, CurrencyType.EUR), new Recorder { Answer = ConfirmType.No })
                    .WaitFor<TransactionFailureResult>();

                var approved = new Recorder();
                till.Api.TransactionStatus(StatusOf(purchase.ServiceId, TransactionStatusType.Payment), approved);
                TransactionStatusResult status = approved.WaitFor<TransactionStatusResult>();
                Assert.True(status.IsTransactionSuccess);
                Assert.Equal(purchase.ServiceId, status.TransactionResult.ServiceId);
                Assert.Equal(15m, status.TransactionResult.AuthorizedAmount);
                Assert.Equal(purchase.TerminalTransactionId.Id, status.TransactionResult.TerminalTransactionId.Id);

                var refused = new Recorder();
                till.Api.TransactionStatus(StatusOf(declined.ServiceId, TransactionStatusType.Payment), refused);
                status = refused.WaitFor<TransactionStatusResult>();
                // For the declined purchase, the status reports no success and carries the
                // original Refusal.
                Assert.False(status.IsTransactionSuccess);
                Assert.Equal(FailureErrorType.Refusal, status.TransactionFailureResult.Error);

                // A ServiceId that no earlier call produced gives a status failure rather than a
                // TransactionStatusResult.
                till.Api.TransactionStatus(StatusOf("999999", TransactionStatusType.Payment), till.Recorder);
                Assert.Equal(FailureErrorType.NotFound, till.Recorder.WaitFor<TransactionStatusFailureResult>().Error);
            }
        }

        [Fact]
        public void AdminPrintsAReportAndReconciliationTotalsThePurchasesAndRefunds()
        {
            using (var till = new Till())
            {
                // Worked totals: EUR debits are 10 + 2.5 = 12.5 over 2 purchases, the refund of 4
                // is the only EUR credit, and the 7 USD purchase is totalled separately under USD.
                till.Purchase(10m);
                till.Purchase(2.5m);
                till.Run(Refund(4m)).WaitFor<TransactionResult>();
                till.Run(Purchase(7m, CurrencyType.USD)).WaitFor<TransactionResult>();

                // The X report arrives both as an AdminResult and as a print request of
                // DocumentType.Document.
                till.Api.StartAdmin(new AdminParameters.Builder().EcrId(EcrId).ServiceIdentification(ServiceIdentificationType.PrintXReport).Build(), till.Recorder);
                Assert.Equal(ServiceIdentificationType.PrintXReport, till.Recorder.WaitFor<AdminResult>().ServiceIdentification);
                PrintRequestData report = till.Recorder.WaitFor<PrintRequestData>();
                Assert.Equal(DocumentType.Document, report.DocumentType);
                Assert.Contains("X REPORT", report.Content.Text.PlainText);

                var acquirer = new Recorder();
                till.Api.StartReconciliation(Reconciliation(ReconciliationType.AcquirerReconciliation), acquirer);
                ReconciliationResult reconciliation = acquirer.WaitFor<ReconciliationResult>();
                Assert.Equal(ReconciliationType.AcquirerReconciliation, reconciliation.ReconciliationType);
                TransactionTotal euro = reconciliation.TransactionTotals.Single(t => t.PaymentCurrency == CurrencyType.EUR);
                PaymentTotal debit = euro.PaymentTotals.Single(t => t.TransactionTotalType == TransactionTotalType.Debit);
                PaymentTotal credit = euro.PaymentTotals.Single(t => t.TransactionTotalType == TransactionTotalType.Credit);
                Assert.Equal(new[] { 2m, 12.5m, 1m, 4m }, new[] { debit.TransactionCount, debit.TransactionAmount, credit.TransactionCount, credit.TransactionAmount });
                // USD has a single payment total, holding the 7 purchase.
                Assert.Equal(7m, reconciliation.TransactionTotals.Single(t => t.PaymentCurrency == CurrencyType.USD).PaymentTotals.Single().TransactionAmount);

                // PreviousReconciliation repeats the acquirer reconciliation just run, so EUR
                // debits are still 12.5; on a Till with no earlier reconciliation, the same
                // request fails as NotFound.
                var previous = new Recorder();
                till.Api.StartReconciliation(Reconciliation(ReconciliationType.PreviousReconciliation), previous);
                ReconciliationResult repeated = previous.WaitFor<ReconciliationResult>();
                Assert.Equal(ReconciliationType.PreviousReconciliation, repeated.ReconciliationType);
                Assert.Equal(12.5m, repeated.TransactionTotals.Single(t => t.PaymentCurrency == CurrencyType.EUR)
                    .PaymentTotals.Single(t => t.TransactionTotalType == TransactionTotalType.Debit).TransactionAmount);
            }
        }

        [Fact]
        public void InputScansTheStandInsBarcode()
        {
            // --barcode gives the StandIn the value its scanner returns; without it the same input
            // fails as TemporaryUnavailable.
            using (var till = new Till("--barcode", "4006381333931"))
            {
                till.Api.StartInput(new InputParameters.Builder().EcrId(EcrId).InputType(InputType.Barcode).TimeoutInSeconds(30).Build(), till.Recorder);

                InputResult result = till.Recorder.WaitFor<InputResult>();
                Assert.Equal(DeviceType.BarcodeScanner, result.Device);
                Assert.Equal(InputType.Barcode, result.Input.InputType);
                Assert.Equal("4006381333931", result.Input.Barcode.Value);
                Assert.Equal(BarcodeType.EAN13, result.Input.Barcode.Type);
            }
        }

        [Fact]
        public void TerminalPrintPrintsTextAndAQrCode()
        {
            using (var till = new Till())
            {
                till.Api.StartTerminalPrint(new PrintParameters.Builder().EcrId(EcrId)
                    .AddPrintElement("Thank you for shopping")
                    .AddPrintElement(new QrCodePrintElement.Builder().Value("https://example.org/r/42").Height(20).Width(20)
                        .ErrorCorrection(QrCodeErrorCorrectionType.Medium).Build())
                    .Build(), till.Recorder);

                Assert.Equal(EcrId, till.Recorder.WaitFor<PrintResult>().EcrId);
                // The StandIn logs printer output as lines prefixed with [printer]; the QR line is
                // matched by its prefix and by the value at its end.
                till.StandIn.WaitForLine(line => line == "[printer] Thank you for shopping");
                till.StandIn.WaitForLine(line => line.StartsWith("[printer] barcode QR") && line.EndsWith(": https://example.org/r/42"));
            }
        }

        [Fact]
        public void CardInfoResetBalanceAndAccountSelectionsAnswerFromTheTerminal()
        {
            // --balance sets the card's starting balance to 80.
            using (var till = new Till("--balance", "80.00"))
            {
                Recorder rec = till.Recorder;
                TransactionId ecrTransactionId = NextId();
                till.Api.GetCardInfo(new CardInfoParameters.Builder().EcrId(EcrId).EcrTransactionId(ecrTransactionId).Build(), rec);
                CardInfoResult card = rec.WaitFor<CardInfoResult>();
                Assert.Equal(ecrTransactionId.Id, card.EcrTransactionId.Id);
                Assert.Equal(PaymentInstrumentType.Card, card.PaymentInstrumentData.PaymentInstrumentType);
                Assert.Equal(MaskedPan, card.PaymentInstrumentData.CardData.MaskedPan);
                Assert.Equal("DEMOCARD", card.PaymentInstrumentData.CardData.PaymentBrand);

                till.Api.ResetContext(new ResetContextParameters.Builder().EcrId(EcrId).Build(), rec);
                Assert.Equal(EcrId, rec.WaitFor<ResetContextResult>().EcrId);

                till.Purchase(30m);
                till.Api.StartBalanceInquiry(new BalanceInquiryParameters.Builder().EcrId(EcrId).Build(), rec);
                PaymentAccountStatus balance = rec.WaitFor<BalanceInquiryResult>().PaymentAccountStatus;
                // The 30 purchase is taken from the 80 balance, so the inquiry reports 50.
                Assert.Equal(50m, balance.CurrentBalance);
                Assert.Equal(CurrencyType.EUR, balance.CurrencyType);
                Assert.Equal(MaskedPan, balance.PaymentInstrumentData.CardData.MaskedPan);

                AccountItem first = Account("TABLE-1", 25m), second = Account("TABLE-2", 40m);
                till.Api.StartAccountSelection(new AccountSelectionParameters.Builder().EcrId(EcrId).AddAccountItem(first).AddAccountItem(second).Build(), rec);
                // Of the two accounts offered, the terminal is expected to choose TABLE-1, the
                // first one added.
                Assert.Equal("TABLE-1", rec.WaitFor<AccountSelectionResult>().AccountId.Id);

                // With TABLE-2 offered for operation selection, the expected answer is
                // CompletePayment on that same account.
                till.Api.StartAccountOperationSelection(new AccountOperationSelectionParameters.Builder().EcrId(EcrId).AccountItem(second).Build(), rec);
                AccountOperationSelectionResult operation = rec.WaitFor<AccountOperationSelectionResult>();
                Assert.Equal("TABLE-2", operation.AccountId.Id);
                Assert.Equal(AccountOperationType.CompletePayment, operation.SelectedAccountOperation);
            }
        }

        [Fact]
        public void FailuresTheTerminalAnswersReachTheCallsListener()
        {
            using (var till = new Till())
            {
                var input = new Recorder();
                till.Api.StartInput(new InputParameters.Builder().EcrId(EcrId).InputType(InputType.Barcode).TimeoutInSeconds(30).Build(), input);
                // With no --barcode, the scan fails as TemporaryUnavailable, and the failure keeps
                // the requested input type.
                InputFailureResult scan = input.WaitFor<InputFailureResult>();
                Assert.Equal(FailureErrorType.TemporaryUnavailable, scan.Error);
                Assert.Equal(InputType.Barcode, scan.InputType);

                var accounts = new Recorder();
                // An account selection with no items is answered NotFound.
                till.Api.StartAccountSelection(new AccountSelectionParameters.Builder().EcrId(EcrId).Build(), accounts);
                Assert.Equal(FailureErrorType.NotFound, accounts.WaitFor<AccountSelectionFailureResult>().Error);

                var previous = new Recorder();
                // No reconciliation has run on this Till, so there is no previous one to repeat.
                till.Api.StartReconciliation(Reconciliation(ReconciliationType.PreviousReconciliation), previous);
                ReconciliationFailureResult reconciliation = previous.WaitFor<ReconciliationFailureResult>();
                Assert.Equal(FailureErrorType.NotFound, reconciliation.Error);
                Assert.Equal(ReconciliationType.PreviousReconciliation, reconciliation.ReconciliationType);
            }
        }

        [Fact]
        public void EventsTypedIntoTheStandInReachTheListener()
        {
            // The test disposes the StandIn itself partway through, and finally still disposes the
            // whole Till afterwards.
            var till = new Till();
            try
            {
                Recorder rec = till.Recorder;
                // Each typed line names an event and its arguments, and the terminal reports the
                // event through the Till's Recorder.
                till.StandIn.Type("event BarcodeScanned 96385074");
                Barcode barcode = rec.WaitFor<BarcodeScanEvent>().Barcode;
                Assert.Equal("96385074", barcode.Value);
                Assert.Equal(BarcodeType.EAN8, barcode.Type);

                // Every word after the event name becomes the maintenance details, spaces
                // included.
                till.StandIn.Type("event BeginMaintenance firmware update");
                MaintenanceEvent maintenance = rec.WaitFor<MaintenanceEvent>();
                Assert.Equal(MaintenanceEventType.BeginMaintenance, maintenance.Type);
                Assert.Equal("firmware update", maintenance.Details);

                // The arguments split on spaces and commas: TAB is the search string, Open,Locked
                // is the status list, and OP7 is the operator.
                till.StandIn.Type("event SaleWakeUp TAB Open,Locked OP7");
                AccountSearchCriteria criteria = rec.WaitFor<AccountSearchEvent>().AccountSearchCriteria;
                Assert.Equal("TAB", criteria.AccountIdSearchString);
                Assert.Equal(new[] { AccountStatusType.Open, AccountStatusType.Locked }, criteria.AccountStatus);
                Assert.Equal("OP7", criteria.OperatorId);

                // A Reject event carrying a JSON body arrives as a communication error of type
                // MessageRejectedByTerminal.
                till.StandIn.Type("event Reject {\"bad\":1}");
                Assert.Equal(CommunicationErrorType.MessageRejectedByTerminal, rec.WaitFor<CommunicationErrorEvent>().Type);

                // Closing the StandIn drops the connection, which is reported as a Closed
                // ConnectionChangedEvent for terminal T1.
                till.StandIn.Dispose();
                Assert.Equal("T1", rec.WaitFor<ConnectionChangedEvent>(e => e.Type == ConnectionChangedEventType.Closed).TerminalId);
            }
            finally
            {
                till.Dispose();
            }
        }

        [Fact]
        public void MistakesAreRefusedBeforeAnythingIsSent()
        {
            Terminal terminal;
            // No StandIn is started for this port, so each check must fail in the builder or in
            // the call itself.
            using (Register.Dialling(TestVim.FreePort(), out terminal))
            {
                IVimApi api = terminal.GetVimApi(new Recorder());

                // Build refuses a blank EcrId or a zero amount with an ArgumentException.
                Assert.Throws<ArgumentException>(() => new LogoutParameters.Builder().EcrId(" ").Build());
                Assert.Throws<ArgumentException>(() => new TransactionParameters.PurchaseBuilder().EcrId(EcrId).EcrTransactionId(NextId()).Amount(0m).Build());
                var balance = new BalanceInquiryParameters.Builder().EcrId(EcrId).Build();
                // A null listener is refused, and the exception names the parameter
                // resultListener.
                Assert.Equal("resultListener", Assert.Throws<ArgumentNullException>(() => api.StartBalanceInquiry(balance, null)).ParamName);
            }
        }
    }
}
