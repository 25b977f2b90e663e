/*
 * Turns a card acquisition response from the terminal into a card info result for the card info
 * listener registered on the session. Handle first checks that a listener exists, then ends the
 * service dialogue, then branches on the response's Result value. On success or failure, a result
 * is built through CardInfoResultCreator, logged at Info level and passed to the listener on a
 * newly started thread. Any other value is only logged as an error, and the listener is never
 * called. NotifyFailureResult is a separate entry point that reports a failure built from
 * parameters and an error type instead of from a response message.
 */
namespace Ixdara.Vim.Internal.Protocol.Handlers.Response
{
    using System.Threading;
    using Api.Common;
    using Api.Listeners;
    using Api.Parameters;
    using Epas.Json.TransportObjects;
    using NLog;
    using ResultCreators;
    using static Epas.Json.TransportObjects.Result;

    internal static class CardAcquisitionResponseHandler
    {
        /// <summary>
        /// Logger named after this class's full type name and shared by every method here.
        /// </summary>
        private static readonly Logger logger =
                LogManager.GetLogger(typeof(CardAcquisitionResponseHandler).ToString());

        public static void Handle(ISession session, MessageHeader requestHeader,
                CardAcquisitionRequest cardAcquisitionRequest, MessageHeader responseHeader,
                CardAcquisitionResponse cardAcquisitionResponse)
        {
            // With no listener the response cannot be delivered, but the service dialogue is still
            // ended before returning, so both paths end it exactly once.
            if (false == HasCardInfoResultListener(session))
            {
                logger.Error("TerminalId: {0}, EcrId: {1}, " +
                                "Unable to notify ECR about received CardAcquisitionResponse. " +
                                "No CardInfoResultListener available",
                        responseHeader.POIID, responseHeader.SaleID);
                session.EndServiceDialogue();
                return;
            }
            // The listener is fetched before the dialogue is ended, and ending happens before any
            // notification, so the listener always runs after the dialogue is closed.
            var listener = GetCardInfoResultListener(session);
            session.EndServiceDialogue();
            HandleCardAcquisitionResponse(requestHeader, cardAcquisitionRequest, responseHeader, cardAcquisitionResponse, listener);
        }

        private static bool HasCardInfoResultListener(ISession session)
        {
            return session.HasListener<ICardInfoResultListener>();
        }

        private static ICardInfoResultListener GetCardInfoResultListener(ISession session)
        {
            return session.GetListener<ICardInfoResultListener>();
        }

        private static void HandleCardAcquisitionResponse(MessageHeader requestHeader,
                CardAcquisitionRequest cardAcquisitionRequest, MessageHeader responseHeader,
                CardAcquisitionResponse cardAcquisitionResponse, ICardInfoResultListener listener)
        {
            var result = cardAcquisitionResponse.Response.Result;
            // Only Success and Failure reach the listener; any other value produces an error log
            // entry and no callback at all.
            switch (result)
            {
                case Success:
                    var successResult = BuildCardInfoSuccessResult(requestHeader,
                            cardAcquisitionRequest, responseHeader, cardAcquisitionResponse);
                    LogCardInfoSuccessResult(successResult);
                    // The callback runs on its own thread, so Handle returns without waiting for
                    // listener code to finish.
                    NotifySuccessOnNewThread(listener, successResult);
                    break;
                case Failure:
                    var failureResult = BuildCardInfoFailureResult(requestHeader,
                            cardAcquisitionRequest, responseHeader, cardAcquisitionResponse);
                    LogCardInfoFailureResult(failureResult);
                    NotifyFailureOnNewThread(listener, failureResult);
                    break;
                default:
                    logger.Error("TerminalId: {0}, EcrId: {1}, " +
                            "Unhandled CardAcquisition result: '{2}'",
                            responseHeader.POIID, responseHeader.SaleID,
                            cardAcquisitionResponse.Response.Result);
                    break;
            }
        }

        private static Api.Results.CardInfoResult BuildCardInfoSuccessResult(MessageHeader requestHeader,
                CardAcquisitionRequest cardAcquisitionRequest, MessageHeader responseHeader, CardAcquisitionResponse cardAcquisitionResponse)
        {
            return CardInfoResultCreator.Create(requestHeader, cardAcquisitionRequest, responseHeader, cardAcquisitionResponse);
        }

        private static Api.Results.CardInfoFailureResult BuildCardInfoFailureResult(MessageHeader requestHeader,
                CardAcquisitionRequest cardAcquisitionRequest, MessageHeader responseHeader, CardAcquisitionResponse cardAcquisitionResponse)
        {
            return CardInfoResultCreator.CreateFailure(requestHeader, cardAcquisitionRequest, responseHeader, cardAcquisitionResponse);
        }

        private static void LogCardInfoSuccessResult(Api.Results.CardInfoResult result)
        {
            logger.Info("TerminalId: {0}, EcrId: {1}, Get card info success: {2}",
                    result.TerminalId, result.EcrId, result);
        }

        private static void LogCardInfoFailureResult(Api.Results.CardInfoFailureResult result)
        {
            logger.Info("TerminalId: {0}, EcrId: {1}, Get card info failure: {2}",
                    result.TerminalId, result.EcrId, result);
        }

        /// <summary>
        /// Reports a failure built from the caller's parameters, terminal id, error type and extra
        /// reason rather than from message headers; it neither checks for nor ends any session
        /// dialogue.
        /// </summary>
        internal static void NotifyFailureResult(CardInfoParameters param,
                    string terminalId, ICardInfoResultListener listener, FailureErrorType errorType,
                    string additionalReason)
        {
            var result = CardInfoResultCreator.CreateFailure(errorType, param, terminalId, additionalReason);
            LogCardInfoFailureResult(result);
            NotifyFailureOnNewThread(listener, result);
        }

        private static void NotifySuccessOnNewThread(ICardInfoResultListener listener,
                Api.Results.CardInfoResult cardInfoResult)
        {
            // Thread.Start returns at once; each notification gets a fresh thread, so separate
            // notifications carry no ordering between them.
            new Thread(() => listener.OnSuccess(cardInfoResult)).Start();
        }

        private static void NotifyFailureOnNewThread(ICardInfoResultListener listener,
                Api.Results.CardInfoFailureResult cardInfoFailureResult)
        {
            new Thread(() => listener.OnFailure(cardInfoFailureResult)).Start();
        }
    }
}
