/*
 * Holds per-ECR protocol state: whether the ECR is logged out, the service request and the device
 * request currently in progress, and the one result listener supplied when a dialogue began. A
 * dialogue counts as in progress while its request is non-null; starting one stores the request
 * and listener, and ending one clears them. Callers choose how to report a result by asking the
 * Has methods which listener interface the stored object implements, then read it through the
 * matching typed property.
 */
using Ixdara.Vim.Api.Listeners;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Request;

namespace Ixdara.Vim.Internal.Protocol.Epas
{
    internal class VimEpasSession
    {
        /// <summary>
        /// Default timeout of sixty seconds, a single static value shared by every session.
        /// </summary>
        internal static readonly int DefaultTimeOutInSeconds = 60;

        /// <summary>
        /// A new session starts logged out, and Reset returns it to that state.
        /// </summary>
        private bool loggedOut = true;

        private SaleToPOIRequest saleServiceRequest;

        private SaleToPOIRequest saleDeviceRequest;

        /// <summary>
        /// A single slot shared by both dialogues: starting a device dialogue replaces the listener
        /// a service dialogue stored, and ending either dialogue clears it even if the other is
        /// still running.
        /// </summary>
        private IResultListener resultListener;

        public bool LoggedOut
        {
            get {
                        return loggedOut;
            }

            set {
                    loggedOut = value;
                }
        }

        public SaleToPOIRequest SaleServiceRequest
        {
            get {
                        return saleServiceRequest;
                }
        }

        public SaleToPOIRequest SaleDeviceRequest
        {
            get {
                        return saleDeviceRequest;
                }
        }

        /// <summary>
        /// Overwrites any earlier service request and listener without checking whether a dialogue
        /// is already in progress.
        /// </summary>
        public void StartSaleServiceDialogue(SaleToPOIRequest saleServiceRequest, IResultListener resultListener)
        {
            this.saleServiceRequest = saleServiceRequest;
            this.resultListener = resultListener;
        }

        /// <summary>
        /// Fills the device slot; because the listener slot is shared, this replaces any listener a
        /// service dialogue stored.
        /// </summary>
        public void StartSaleDeviceDialogue(SaleToPOIRequest saleDeviceRequest, IResultListener resultListener)
        {
            this.saleDeviceRequest = saleDeviceRequest;
            this.resultListener = resultListener;
        }

        public void EndSaleServiceDialogue()
        {
            saleServiceRequest = null;
            resultListener = null;
        }

        /// <summary>
        /// Also clears the shared listener, so an ongoing service dialogue loses its listener.
        /// </summary>
        public void EndSaleDeviceDialogue()
        {
            saleDeviceRequest = null;
            resultListener = null;
        }

        /// <summary>
        /// Returns the session to its initial state, with both dialogues ended.
        /// </summary>
        public void Reset()
        {
            loggedOut = true;
            saleServiceRequest = null;
            saleDeviceRequest = null;
            resultListener = null;
        }

        /// <summary>
        /// In progress means the request slot is non-null; the session map's list of ongoing sale
        /// requests is built from these two checks.
        /// </summary>
        public bool IsSaleServiceDialogueInProgress()
        {
            return saleServiceRequest != null;
        }

        public bool IsSaleDeviceDialogueInProgress()
        {
            return saleDeviceRequest != null;
        }

        /// <summary>
        /// An is test is already false for null, so the null check does not change the result. One
        /// listener object may implement several interfaces, making several of these methods true
        /// at once.
        /// </summary>
        public bool HasInputResultListener()
        {
            return resultListener != null && resultListener is IInputResultListener;
        }

        public bool HasInputRequestListener()
        {
            return resultListener != null && resultListener is IInputRequestListener;
        }

        public bool HasCardInfoResultListener()
        {
            return resultListener != null && resultListener is ICardInfoResultListener;
        }

        public bool HasResetContextResultListener()
        {
            return resultListener != null && resultListener is IResetContextResultListener;
        }

        public bool HasBalanceInquiryResultListener()
        {
            return resultListener != null && resultListener is IBalanceInquiryResultListener;
        }

        public bool HasAccountSelectionResultListener()
        {
            return resultListener != null && resultListener is IAccountSelectionResultListener;
        }

        public bool HasAccountOperationSelectionResultListener()
        {
            return resultListener != null && resultListener is IAccountOperationSelectionResultListener;
        }

        public bool HasAdminResultListener()
        {
            return resultListener != null && resultListener is IAdminResultListener;
        }

        public bool HasReconciliationResultListener()
        {
            return resultListener != null && resultListener is IReconciliationResultListener;
        }

        public bool HasPrintRequestListener()
        {
            return resultListener != null && resultListener is IPrintRequestListener;
        }

        public bool HasPrintResultListener()
        {
            return resultListener != null && resultListener is IPrintResultListener;
        }

        public bool HasLoginResultListener()
        {
            return resultListener != null && resultListener is ILoginResultListener;
        }

        public bool HasLogoutResultListener()
        {
            return resultListener != null && resultListener is ILogoutResultListener;
        }

        public bool HasTransactionResultListener()
        {
            return resultListener != null && resultListener is ITransactionResultListener;
        }

        /// <summary>
        /// Tests for ITransactionStatusResultListener, the type TransactionStatusResultListener
        /// returns.
        /// </summary>
        public bool HasTransactionStatusListener()
        {
            return resultListener != null && resultListener is ITransactionStatusResultListener;
        }

        /// <summary>
        /// Tests for IDisplayRequestListener, the type DisplayResultListener returns.
        /// </summary>
        public bool HasDisplayResultListener()
        {
            return resultListener != null && resultListener is IDisplayRequestListener;
        }

        /// <summary>
        /// Each typed property is a plain cast: with no listener it returns null, and with a
        /// listener of another type it throws InvalidCastException, so check the matching Has
        /// method first.
        /// </summary>
        public IInputRequestListener InputRequestListener
        {
            get { return (IInputRequestListener) resultListener; }
        }

        public IInputResultListener InputResultListener
        {
            get { return (IInputResultListener) resultListener; }
        }

        public ICardInfoResultListener CardInfoResultListener
        {
            get { return (ICardInfoResultListener) resultListener; }
        }

        public IResetContextResultListener ResetContextResultListener
        {
            get { return (IResetContextResultListener) resultListener; }
        }

        public IBalanceInquiryResultListener BalanceInquiryResultListener
        {
            get { return (IBalanceInquiryResultListener) resultListener; }
        }

        public IAccountSelectionResultListener AccountSelectionResultListener
        {
            get { return (IAccountSelectionResultListener) resultListener; }
        }

        public IAccountOperationSelectionResultListener AccountOperationSelectionResultListener
        {
            get { return (IAccountOperationSelectionResultListener) resultListener; }
        }

        public IAdminResultListener AdminResultListener
        {
            get { return (IAdminResultListener) resultListener; }
        }

        public IReconciliationResultListener ReconciliationResultListener
        {
            get { return (IReconciliationResultListener) resultListener; }
        }

        public IPrintRequestListener PrintRequestListener
        {
            get { return (IPrintRequestListener) resultListener; }
        }

        public IPrintResultListener PrintResultListener
        {
            get { return (IPrintResultListener) resultListener; }
        }

        public ILoginResultListener LoginResultListener
        {
            get { return (ILoginResultListener) resultListener; }
        }

        public ILogoutResultListener LogoutResultListener
        {
            get { return (ILogoutResultListener) resultListener; }
        }

        public ITransactionResultListener TransactionResultListener
        {
            get { return (ITransactionResultListener) resultListener; }
        }

        public IDisplayRequestListener DisplayResultListener
        {
            get { return (IDisplayRequestListener) resultListener; }
        }

        public ITransactionStatusResultListener TransactionStatusResultListener
        {
            get { return (ITransactionStatusResultListener) resultListener; }
        }
    }
}
