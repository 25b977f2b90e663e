/*
 * Keeps the per-ECR state: the running service request, the running device request, one result
 * listener and a logged-out flag. A dialogue counts as in progress exactly while its request is
 * non-null. Service and device dialogues share the single listener slot, so starting or ending
 * either one replaces or clears the listener the other stored.
 */
using Ixdara.Vim.Api.Listeners;
using Ixdara.Vim.Internal.Protocol.Gpa.Json.TransportObjects;

namespace Ixdara.Vim.Internal.Protocol.Gpa
{
    internal class GpaSession : ISession
    {

        internal const int DefaultTimeOutInSeconds = 60;

        public GpaSaleToPOIRequest ServiceRequest { get; private set; }
        public GpaSaleToPOIRequest DeviceRequest { get; private set; }

        /// <summary>
        /// Starts true, so a new session counts as logged out until something sets it false; Reset
        /// puts it back to true.
        /// </summary>
        public bool LoggedOut { get; set; } = true;
        private IResultListener resultListener = null;

        public void StartServiceDialogue(GpaSaleToPOIRequest serviceRequest, IResultListener resultListener)
        {
            this.ServiceRequest = serviceRequest;
            this.resultListener = resultListener;
        }

        public void StartDeviceDialogue(GpaSaleToPOIRequest deviceRequest, IResultListener resultListener)
        {
            this.DeviceRequest = deviceRequest;
            this.resultListener = resultListener;
        }

        public void EndServiceDialogue()
        {
            ServiceRequest = null;
            resultListener = null;
        }

        public void EndDeviceDialogue()
        {
            DeviceRequest = null;
            resultListener = null;
        }

        public void Reset()
        {
            LoggedOut = true;
            ServiceRequest = null;
            DeviceRequest = null;
            resultListener = null;
        }

        public bool IsServiceDialogueInProgress()
        {
            return ServiceRequest != null;
        }

        public bool IsDeviceDialogueInProgress()
        {
            return DeviceRequest != null;
        }

        /// <summary>
        /// Call this before GetListener, which casts without checking and throws if the stored
        /// listener is not a T.
        /// </summary>
        public bool HasListener<T>()
        {
            return resultListener is T;
        }

        public T GetListener<T>()
        {
            return (T) resultListener;
        }
    }
}
