/*
 * Handles a service dialogue timeout in two steps. On the first timeout it sends an abort request
 * that refers to the session's current service request, and registers itself as the listener for
 * that abort with a 10-second limit. If that second timeout also fires, it ends the service
 * dialogue in the shared session and passes the timeout on to the wrapped listener, or logs an
 * error when there is none. The hasSentAbort flag is what separates the two steps, and this class
 * never clears it.
 */
using NLog;
using Ixdara.Vim.Api.Common;
using Ixdara.Vim.Api.Listeners;
using Ixdara.Vim.Api.Parameters;
using Ixdara.Vim.Api.TerminalInformation;
using Ixdara.Vim.Internal.Protocol.Creators;
using Ixdara.Vim.Internal.Protocol.Nexo.Json;

namespace Ixdara.Vim.Internal.Protocol.Nexo.Handlers
{
  internal class NexoAbortingServiceTimeoutHandler : ITimeoutListener
  {
    private static readonly Logger logger = LogManager.GetLogger(typeof(NexoAbortingServiceTimeoutHandler).ToString());
    private const int AbortTimeoutInSeconds = 10;

    private readonly TerminalInformation terminalInformation;
    private readonly string ecrId;
    private readonly NexoSession session;
    private readonly NexoMessageEnvelopeConverter messageConverter;
    private readonly IProtocolSender sender;
    private readonly ITimeoutListener timeoutListener;

    /// <summary>
    /// Once true, any further timeout means the abort itself went unanswered.
    /// </summary>
    private bool hasSentAbort;

    public NexoAbortingServiceTimeoutHandler(TerminalInformation terminalInformation, string ecrId, NexoSession session,
      NexoMessageEnvelopeConverter messageConverter, IProtocolSender sender, ITimeoutListener timeoutListener)
    {
      this.terminalInformation = terminalInformation;
      this.ecrId = ecrId;
      this.session = session;
      this.messageConverter = messageConverter;
      this.sender = sender;
      this.timeoutListener = timeoutListener;
    }

    public void OnTimeout(TimeoutReason reason)
    {
      if (!hasSentAbort)
      {
        logger.Warn("TerminalId: {0}, EcrId: {1}, Service dialogue has timed out. Sending abort request.",
          reason.TerminalId, reason.EcrId);
        // The flag is set before the abort is sent, so it is already true if the abort's own
        // timeout fires.
        hasSentAbort = true;
        SendAbortRequest();
      }
      else
      {
        logger.Warn(
          "TerminalId: {0}, EcrId: {1}, No response after sending Abort. Notify ECR about service dialogue timeout.",
          reason.TerminalId, reason.EcrId);
        // Clears the session's service request and result listener before the ECR is told about
        // the timeout.
        session.EndServiceDialogue();
        if (timeoutListener != null)
        {
          timeoutListener.OnTimeout(reason);
        }
        else
        {
          logger.Error(
            "TerminalId: {0}, EcrId: {1}, Unable to notify ECR about service dialogue timeout. No TimeoutListener available.",
            reason.TerminalId, reason.EcrId);
        }
      }
    }

    private void SendAbortRequest()
    {
      AbortParameters parameters = CreateAbortParameters();
      // The abort refers to the header of the service request still held by the session, so the
      // dialogue must not have been ended before the first timeout.
      var serviceHeader = session.ServiceRequest.MessageHeader;
      var request = AbortRequestCreator.CreateNexo(terminalInformation, parameters, serviceHeader);
      var json = messageConverter.ConvertRequestToJson(request);
      // Passing this as the listener sends the abort's timeout back into OnTimeout, which then
      // takes the second branch.
      ProtocolTimeout protocolTimeout =
        new ProtocolTimeout(ProtocolMessageType.Service, AbortTimeoutInSeconds, this, parameters.EcrId);
      sender.SendMessage(json, protocolTimeout);
    }

    private AbortParameters CreateAbortParameters()
    {
      AbortParameters abortParameters = new AbortParameters.Builder().EcrId(ecrId).Build();
      return abortParameters;
    }
  }
}
