/*
 * Tracks one session's state: whether it is logged out, at most one pending service request, at
 * most one pending device request, and a single result listener that both dialogues share.
 * Starting either dialogue stores its request and replaces the listener. Ending either dialogue
 * clears that shared listener, even while the other dialogue's request is still set. Reset returns
 * the session to logged out with nothing pending.
 */
using Ixdara.Vim.Api.Listeners;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects;

namespace Ixdara.Vim.Internal.Protocol.Epas {
    internal class EpasSession : ISession {
        internal const int DefaultTimeOutInSeconds = 60;

        public EpasSaleToPOIRequest ServiceRequest { get; private set; }
        public EpasSaleToPOIRequest DeviceRequest { get; private set; }
        public bool LoggedOut { get; set; } = true;

        private IResultListener resultListener;

        public void StartServiceDialogue(EpasSaleToPOIRequest serviceRequest, IResultListener resultListener) {
            this.ServiceRequest = serviceRequest;
            this.resultListener = resultListener;
        }

        public void StartDeviceDialogue(EpasSaleToPOIRequest deviceRequest, IResultListener resultListener) {
            this.DeviceRequest = deviceRequest;
            this.resultListener = resultListener;
        }

        public void EndServiceDialogue() {
            ServiceRequest = null;
            resultListener = null;
        }

        public void EndDeviceDialogue() {
            DeviceRequest = null;
            resultListener = null;
        }

        public void Reset() {
            LoggedOut = true;
            ServiceRequest = null;
            DeviceRequest = null;
            resultListener = null;
        }

        public bool IsServiceDialogueInProgress() {
            return ServiceRequest != null;
        }

        public bool IsDeviceDialogueInProgress() {
            return DeviceRequest != null;
        }

        public bool HasListener<T>() {
            return resultListener is T;
        }

        /// <summary>
        /// Call HasListener&lt;T&gt; first, because this cast throws when the stored listener is of
        /// another type.
        /// </summary>
        public T GetListener<T>() {
            return (T)resultListener;
        }
    }
}
