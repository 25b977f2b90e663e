/*
 * Turns a card acquisition response from the terminal into a card info result for the ECR's
 * registered listener. Handle first asks the session for an ICardInfoResultListener. If none is
 * registered, it drops the response and logs an error. Otherwise the response's Result value picks
 * a success or failure path. Each path builds a result through CardInfoResultCreator, logs it and
 * hands it to the listener on a new thread. The static NotifyFailureResult reports a failure
 * without any response message and reuses the same logging and threading path.
 */
using NLog;
using System.Threading;
using Ixdara.Vim.Api.Common;
using Ixdara.Vim.Api.Listeners;
using Ixdara.Vim.Api.Parameters;
using Ixdara.Vim.Api.Results;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Common;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Request;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Response;
using Ixdara.Vim.Internal.ResultCreators;

namespace Ixdara.Vim.Internal.Protocol.Epas.Handlers.Response
{
    /// <summary>
    /// Its only instance state is the session, so each Handle call works only from its four
    /// arguments and the session's listener registry.
    /// </summary>
    internal class CardAcquisitionResponseHandler
    {
        private static readonly Logger logger = LogManager.GetLogger(typeof(CardAcquisitionResponseHandler).ToString());

        /// <summary>
        /// Set once in the constructor; its listener registry is read on every Handle call.
        /// </summary>
        private readonly EpasSession session;

        public CardAcquisitionResponseHandler(EpasSession epasSession)
        {
            session = epasSession;
        }

        public void Handle(MessageHeader requestHeader, CardAcquisitionRequest cardAcquisitionRequest,
                           MessageHeader responseHeader, CardAcquisitionResponse cardAcquisitionResponse)
        {
            // The check runs before any result is built. With no listener, nothing is converted or
            // logged as a result; only an error is logged, carrying the terminal and ECR ids from
            // the response header.
            if (!HasCardInfoResultListener())
            {
                logger.Error("TerminalId:{0} EcrId:{1} Unable to notify ECR about received CardAcquisitionResponse. No CardInfoResultListener available", responseHeader.POIID, responseHeader.SaleID);
                return;
            }

            var listener = GetCardInfoResultListener();
            HandleCardAcquisitionResponse(listener, requestHeader, cardAcquisitionRequest, responseHeader, cardAcquisitionResponse);
        }

        private bool HasCardInfoResultListener()
        {
            return session.HasListener<ICardInfoResultListener>();
        }

        private ICardInfoResultListener GetCardInfoResultListener()
        {
            return session.GetListener<ICardInfoResultListener>();
        }

        private void HandleCardAcquisitionResponse(ICardInfoResultListener listener, MessageHeader requestHeader, CardAcquisitionRequest cardAcquisitionRequest,
                                                   MessageHeader responseHeader, CardAcquisitionResponse cardAcquisitionResponse)
        {
            // Only Success and Failure reach the listener. Any other Result value is logged as an
            // error and no callback is made for that response.
            switch (cardAcquisitionResponse.Response.Result)
            {
                case Result.Success:
                    var cardInfoResult = BuildCardInfoSuccessResult(requestHeader, cardAcquisitionRequest, responseHeader, cardAcquisitionResponse);
                    // Logging comes before the thread starts, so the log entry always precedes
                    // anything the listener does with the result.
                    LogCardInfoSuccessResult(cardInfoResult);
                    NotifySuccessToListenerOnNewThread(listener, cardInfoResult);
                    break;
                case Result.Failure:
                    var cardInfoFailureResult = BuildCardInfoFailureResult(requestHeader, cardAcquisitionRequest, responseHeader, cardAcquisitionResponse);
                    LogCardInfoFailureResult(cardInfoFailureResult);
                    NotifyFailureToListenerOnNewThread(listener, cardInfoFailureResult);
                    break;
                default:
                    logger.Error("TerminalId:{0} EcrId:{1} Unhandled CardAcquisition result:{2}", responseHeader.POIID, responseHeader.SaleID, cardAcquisitionResponse.Response.Result);
                    break;
            }
        }

        private CardInfoResult BuildCardInfoSuccessResult(MessageHeader requestHeader, CardAcquisitionRequest cardAcquisitionRequest,
                                                                   MessageHeader responseHeader, CardAcquisitionResponse cardAcquisitionResponse)
        {
            return CardInfoResultCreator.Create(requestHeader, cardAcquisitionRequest, responseHeader, cardAcquisitionResponse);
        }

        private CardInfoFailureResult BuildCardInfoFailureResult(MessageHeader requestHeader, CardAcquisitionRequest cardAcquisitionRequest,
                                                                          MessageHeader responseHeader, CardAcquisitionResponse cardAcquisitionResponse)
        {
            return CardInfoResultCreator.CreateFailure(requestHeader, cardAcquisitionRequest, responseHeader, cardAcquisitionResponse);
        }

        private void LogCardInfoSuccessResult(CardInfoResult result)
        {
            logger.Info("TerminalId:{0} EcrId:{1} Get card info success: {2} ", result.TerminalId, result.EcrId, result);
        }

        private static void LogCardInfoFailureResult(CardInfoFailureResult result)
        {
            logger.Info("TerminalId:{0} EcrId:{1} Get card info failure: {2}", result.TerminalId, result.EcrId, result);
        }

        /// <summary>
        /// Builds the failure from the caller's parameters, terminal id, error type and reason
        /// instead of a request/response pair. It needs no instance and does no listener lookup, so
        /// the caller must supply the listener.
        /// </summary>
        internal static void NotifyFailureResult(CardInfoParameters param, string terminalId, ICardInfoResultListener listener, FailureErrorType errorType, string additionalReason)
        {
            var result = CardInfoResultCreator.CreateFailure(errorType, param, terminalId, additionalReason);
            LogCardInfoFailureResult(result);
            NotifyFailureToListenerOnNewThread(listener, result);
        }

        private void NotifySuccessToListenerOnNewThread(ICardInfoResultListener listener, CardInfoResult cardInfoResult)
        {
            // Each notification gets its own thread, so Handle returns without waiting for the
            // listener. Callbacks for separate responses may run concurrently or in any order.
            new Thread(() => listener.OnSuccess(cardInfoResult)).Start();
        }

        private static void NotifyFailureToListenerOnNewThread(ICardInfoResultListener listener, CardInfoFailureResult cardInfoFailureResult)
        {
            new Thread(() => listener.OnFailure(cardInfoFailureResult)).Start();
        }
    }
}
