/*
 * Per-connection state: the login flag, the current service request and device request, and a
 * single result listener. Starting a dialogue stores its request and replaces the listener. Ending
 * a dialogue clears its request and the listener.
 */
using Ixdara.Vim.Api.Listeners;
using Ixdara.Vim.Internal.Protocol.Nexo.Json.TransportObjects;

namespace Ixdara.Vim.Internal.Protocol.Nexo
{
  internal class NexoSession : ISession
  {
    internal const int DefaultTimeOutInSeconds = 60;

    /// <summary>
    /// One listener is shared by both dialogue kinds, so ending either one also removes a listener
    /// set by the other.
    /// </summary>
    private IResultListener resultListener;

    /// <summary>
    /// Starts as true; Reset sets it back to true.
    /// </summary>
    public bool LoggedOut { get; set; } = true;
    public NexoSaleToPOIRequest ServiceRequest { get; private set; }
    public NexoSaleToPOIRequest DeviceRequest { get; private set; }

    public void StartServiceDialogue(NexoSaleToPOIRequest serviceRequest, IResultListener resultListener)
    {
      ServiceRequest = serviceRequest;
      this.resultListener = resultListener;
    }

    public void StartDeviceDialogue(NexoSaleToPOIRequest deviceRequest, IResultListener resultListener)
    {
      DeviceRequest = deviceRequest;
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

    public bool HasListener<T>()
    {
      return resultListener is T;
    }

    /// <summary>
    /// A direct cast that throws if the stored listener is not a T. Call HasListener first, which
    /// returns false when no listener is set.
    /// </summary>
    public T GetListener<T>()
    {
      return (T) resultListener;
    }
  }
}
