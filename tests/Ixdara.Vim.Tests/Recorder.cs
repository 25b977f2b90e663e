/*
 * Collects every listener callback from the API into one list, in arrival order, and lets test
 * threads block until an item of a wanted type shows up. Callbacks arrive on other threads and go
 * through Add, which appends under a lock on the list and pulses. WaitFor and Has read under the
 * same lock, and WaitFor sleeps with Monitor.Wait until it is pulsed or runs out of time. Input
 * requests are answered from Answer and print requests with success, straight from inside the
 * callback, so a flow that needs these answers does not wait on the test thread.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Ixdara.Vim.Api.Common;
using Ixdara.Vim.Api.DeviceRequests.Display;
using Ixdara.Vim.Api.DeviceRequests.Input;
using Ixdara.Vim.Api.DeviceRequests.Print;
using Ixdara.Vim.Api.Events;
using Ixdara.Vim.Api.Listeners;
using Ixdara.Vim.Api.Results;

namespace Ixdara.Vim.Tests
{
    /// <summary>
    /// One listener for every IVimApi call and event: it records what arrives, confirms or
    /// declines input requests and answers print requests with success.
    /// </summary>
    internal class Recorder : IVimApiListener, ILoginResultListener, ILogoutResultListener, ITransactionResultListener,
        IAdminResultListener, IReconciliationResultListener, ITransactionStatusResultListener, IInputResultListener,
        IPrintResultListener, ICardInfoResultListener, IResetContextResultListener, IBalanceInquiryResultListener,
        IAccountSelectionResultListener, IAccountOperationSelectionResultListener
    {
        /// <summary>
        /// The list is also the lock object. Nothing is ever removed, so WaitFor finds items that
        /// arrived before it was called and returns the same item again if asked twice.
        /// </summary>
        private readonly List<object> received = new List<object>();

        /// <summary>How an input request is answered: confirmed, declined or left unanswered.</summary>
        public ConfirmType? Answer = ConfirmType.Yes;

        /// <summary>
        /// Set on every input request and never reset by this class, so once set it stays set.
        /// </summary>
        public readonly ManualResetEventSlim InputRequested = new ManualResetEventSlim();

        /// <summary>
        /// Returns the first recorded T that passes match, or the first T of any kind when match is
        /// null. Throws TimeoutException if none arrives within TestVim.Wait.
        /// </summary>
        public T WaitFor<T>(Func<T, bool> match = null)
        {
            // The deadline is fixed once, so wake-ups for unrelated items shorten the remaining
            // wait instead of restarting it.
            DateTime end = DateTime.UtcNow + TestVim.Wait;
            lock (received)
            {
                while (true)
                {
                    foreach (object item in received)
                    {
                        // A null item never matches, because 'is T' is false for null.
                        if (item is T && (match == null || match((T)item)))
                        {
                            return (T)item;
                        }
                    }
                    TimeSpan left = end - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero)
                    {
                        // The message lists everything received, through ToString, to show what
                        // arrived instead.
                        throw new TimeoutException("No " + typeof(T).Name + " arrived; got: " + string.Join(", ", received));
                    }
                    // Monitor.Wait releases the lock so Add can append, then returns on a pulse or
                    // when the remaining time runs out; either way the loop rescans the whole
                    // list.
                    Monitor.Wait(received, left);
                }
            }
        }

        /// <summary>
        /// Checks without waiting, so it sees only what has arrived so far.
        /// </summary>
        public bool Has<T>()
        {
            lock (received)
            {
                return received.Exists(item => item is T);
            }
        }

        private void Add(object item)
        {
            lock (received)
            {
                received.Add(item);
                // PulseAll wakes every waiter, because each one may be waiting for a different
                // type.
                Monitor.PulseAll(received);
            }
        }

        public void OnConnectionChangedEvent(ConnectionChangedEvent e) { Add(e); }
        public void OnCommunicationErrorEvent(CommunicationErrorEvent e) { Add(e); }
        public void OnCardEvent(CardEvent e) { Add(e); }
        public void OnTerminalMaintenanceEvent(MaintenanceEvent e) { Add(e); }
        public void OnBarcodeScanEvent(BarcodeScanEvent e) { Add(e); }
        public void OnAccountSearchEvent(AccountSearchEvent e) { Add(e); }
        /// <summary>
        /// The reason value itself is recorded, so a test waits for it with
        /// WaitFor&lt;TimeoutReason&gt;.
        /// </summary>
        public void OnTimeout(TimeoutReason reason) { Add(reason); }

        public void OnDisplayRequest(DisplayRequestData requestData) { Add(requestData); }

        public void OnInputRequest(InputRequestData requestData, IInputReceiver inputReceiver)
        {
            // The request is recorded before the event is set, so a thread woken by InputRequested
            // already finds it with Has or WaitFor.
            Add(requestData);
            InputRequested.Set();
            if (Answer.HasValue)
            {
                inputReceiver.InputConfirmation(Answer.Value);
            }
        }

        public void OnInputRequestAborted(InputRequestAbortedData requestAbortedData) { Add(requestAbortedData); }

        public void OnPrintRequest(PrintRequestData requestData, IPrintReceiver printReceiver)
        {
            Add(requestData);
            // The print is reported as successful without anything being printed.
            printReceiver.PrintSuccess();
        }

        /// <summary>
        /// Success and failure results share one list, and a test tells them apart by the type it
        /// waits for; for example, WaitFor&lt;InputFailureResult&gt; skips any InputResult.
        /// </summary>
        public void OnSuccess(LoginResult result) { Add(result); }
        public void OnFailure(LoginFailureResult result) { Add(result); }
        public void OnSuccess(LogoutResult result) { Add(result); }
        public void OnFailure(LogoutFailureResult result) { Add(result); }
        public void OnSuccess(TransactionResult result) { Add(result); }
        public void OnFailure(TransactionFailureResult result) { Add(result); }
        public void OnSuccess(AdminResult result) { Add(result); }
        public void OnFailure(AdminFailureResult result) { Add(result); }
        public void OnSuccess(ReconciliationResult result) { Add(result); }
        public void OnFailure(ReconciliationFailureResult result) { Add(result); }
        public void OnSuccess(TransactionStatusResult result) { Add(result); }
        public void OnFailure(TransactionStatusFailureResult result) { Add(result); }
        public void OnSuccess(InputResult result) { Add(result); }
        public void OnFailure(InputFailureResult result) { Add(result); }
        public void OnSuccess(PrintResult result) { Add(result); }
        public void OnFailure(PrintFailureResult result) { Add(result); }
        public void OnSuccess(CardInfoResult result) { Add(result); }
        public void OnFailure(CardInfoFailureResult result) { Add(result); }
        public void OnSuccess(ResetContextResult result) { Add(result); }
        public void OnFailure(ResetContextFailureResult result) { Add(result); }
        public void OnSuccess(BalanceInquiryResult result) { Add(result); }
        public void OnFailure(BalanceInquiryFailureResult result) { Add(result); }
        public void OnSuccess(AccountSelectionResult result) { Add(result); }
        public void OnFailure(AccountSelectionFailureResult result) { Add(result); }
        public void OnSuccess(AccountOperationSelectionResult result) { Add(result); }
        public void OnFailure(AccountOperationSelectionFailureResult result) { Add(result); }
    }
}
