/*
 * Converts an Epas reconciliation response into a public ReconciliationResult or
 * ReconciliationFailureResult. The success path copies the header IDs, including ServiceID, and
 * maps the reconciliation type. It then walks the nested totals arrays, where each transaction
 * total holds payment totals, dropping null entries and converting enums along the way. The enum
 * converters accept only a subset of transport values and throw ArgumentException for the rest.
 * One unsupported reconciliation or transaction type anywhere in the response therefore aborts the
 * whole result instead of being skipped.
 */
using System;
using System.Collections.Generic;
using Ixdara.Vim.Api.Common;
using Ixdara.Vim.Api.Common.TransactionTotals;
using Ixdara.Vim.Api.Parameters;
using Ixdara.Vim.Api.Results;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects;
using Ixdara.Vim.Internal.Util;

namespace Ixdara.Vim.Internal.ResultCreators
{
    internal static class ReconciliationResultCreator
    {
        /// <summary>
        /// Lets the enum converters log the offending value before they throw.
        /// </summary>
        private static readonly NLog.Logger logger = NLog.LogManager.GetLogger(typeof(ReconciliationResultCreator).ToString());

        /// <summary>
        /// Builds the success result. Any ArgumentException from the type or totals converters
        /// propagates out of this method uncaught.
        /// </summary>
        internal static ReconciliationResult Create(
            MessageHeader requestHeader, ReconciliationRequest reconciliationRequest,
            MessageHeader responseHeader, ReconciliationResponse reconciliationResponse)
        {
            return new ReconciliationResult.Builder()
                .EcrId(responseHeader.SaleID)
                .TerminalId(responseHeader.POIID)
                .ServiceId(responseHeader.ServiceID)
                .ReconciliationType(ToReconciliationType(reconciliationResponse.ReconciliationType))
                .TransactionTotals(ToTransactionTotals(reconciliationResponse.TransactionTotals))                
                .Build();
        }

        /// <summary>
        /// Only AcquirerReconciliation and PreviousReconciliation map to the public enum.
        /// SaleReconciliation and AcquirerSynchronisation are known transport values with no public
        /// counterpart and throw with "Unhandled". Any other value throws with "Unknown", so the
        /// log tells the two cases apart.
        /// </summary>
        private static Api.Common.ReconciliationType ToReconciliationType(Internal.Protocol.Epas.Json.TransportObjects.ReconciliationType reconciliationType)
        {
            switch (reconciliationType)
            {
                case Internal.Protocol.Epas.Json.TransportObjects.ReconciliationType.AcquirerReconciliation:
                    return Api.Common.ReconciliationType.AcquirerReconciliation;
                case Internal.Protocol.Epas.Json.TransportObjects.ReconciliationType.PreviousReconciliation:
                    return Api.Common.ReconciliationType.PreviousReconciliation;
                case Internal.Protocol.Epas.Json.TransportObjects.ReconciliationType.SaleReconciliation:
                case Internal.Protocol.Epas.Json.TransportObjects.ReconciliationType.AcquirerSynchronisation:
                    {
                        string errorMessage = "Unhandled ReconciliationType: " + reconciliationType.ToString();
                        logger.Error(errorMessage);
                        throw new ArgumentException(errorMessage);
                    }
                default:
                    {
                        string errorMessage = "Unknown ReconciliationType: " + reconciliationType.ToString();
                        logger.Error(errorMessage);
                        throw new ArgumentException(errorMessage);
                    }
            }
        }

        /// <summary>
        /// Null or empty input gives an empty list, never null, so callers can iterate without
        /// checking. Null array entries are dropped: for [a, null, b] the list holds the converted
        /// a and b, in that order.
        /// </summary>
        private static List<TransactionTotal> ToTransactionTotals(Internal.Protocol.Epas.Json.TransportObjects.TransactionTotals[] transactionTotals)
        {
            if (transactionTotals == null || transactionTotals.Length == 0)
            {
                return new List<TransactionTotal>(0);
            }
            List<TransactionTotal> retval = new List<TransactionTotal>();
            foreach (Internal.Protocol.Epas.Json.TransportObjects.TransactionTotals transactionTotal in transactionTotals)
            {
                TransactionTotal jtransactionTotal = ToTransactionTotal(transactionTotal);
                if (jtransactionTotal != null)
                {
                    retval.Add(jtransactionTotal);
                }
            }
            return retval;
        }

        /// <summary>
        /// Returns null only for a null entry, which the caller discards. Instrument type and
        /// currency are converted by TypeConversionUtil, while HostReconciliationID and CardBrand
        /// are copied unchanged.
        /// </summary>
        private static TransactionTotal ToTransactionTotal(Internal.Protocol.Epas.Json.TransportObjects.TransactionTotals transactionTotal)
        {
            if (transactionTotal == null)
            {
                return null;
            }
            return new TransactionTotal.Builder()
                .PaymentInstrumentType(TypeConversionUtil.ToPaymentInstrumentType(transactionTotal.PaymentInstrumentType))
                .HostReconciliationId(transactionTotal.HostReconciliationID)
                .CardBrand(transactionTotal.CardBrand)
                .PaymentCurrency(TypeConversionUtil.ToCurrency(transactionTotal.PaymentCurrency))
                .PaymentTotals(ToPaymentTotals(transactionTotal.PaymentTotals))
                .Build();
        }

        /// <summary>
        /// Applies the same null, empty and null-entry handling as ToTransactionTotals, one level
        /// further down.
        /// </summary>
        private static List<PaymentTotal> ToPaymentTotals(Internal.Protocol.Epas.Json.TransportObjects.PaymentTotals[] paymentTotals)
        {
            if(paymentTotals == null || paymentTotals.Length == 0)
            {
                return new List<PaymentTotal>(0);
            }
            List<PaymentTotal> retval = new List<PaymentTotal>();
            foreach(Internal.Protocol.Epas.Json.TransportObjects.PaymentTotals paymentTotal in paymentTotals)
            {
                PaymentTotal jpaymentTotal = ToPaymentTotal(paymentTotal);
                if(jpaymentTotal != null)
                {
                    retval.Add(jpaymentTotal);
                }
            }
            return retval;
        }
           
        /// <summary>
        /// TransactionCount and TransactionAmount are copied unchanged. Only the transaction type
        /// is converted, and that conversion can throw.
        /// </summary>
        private static PaymentTotal ToPaymentTotal(Internal.Protocol.Epas.Json.TransportObjects.PaymentTotals paymentTotal)
        {
            if (paymentTotal == null)
            {
                return null;
            }
            return new PaymentTotal.Builder()
                .TransactionTotalType(ToTransactionTotalType(paymentTotal.TransactionType))
                .TransactionCount(paymentTotal.TransactionCount)
                .TransactionAmount(paymentTotal.TransactionAmount)
                .Build();
        }

        /// <summary>
        /// Five transport types map to TransactionTotalType, the thirteen listed below throw with
        /// "Unhandled", and anything else throws with "Unknown". No caller up the chain catches
        /// this exception. A single payment total of type Declined therefore makes Create throw for
        /// the whole response.
        /// </summary>
        private static TransactionTotalType ToTransactionTotalType(Internal.Protocol.Epas.Json.TransportObjects.TransactionType transactionType)
        {
            switch (transactionType)
            {
                case Internal.Protocol.Epas.Json.TransportObjects.TransactionType.Debit:
                    return TransactionTotalType.Debit;
                case Internal.Protocol.Epas.Json.TransportObjects.TransactionType.Credit:
                    return TransactionTotalType.Credit;
                case Internal.Protocol.Epas.Json.TransportObjects.TransactionType.ReverseDebit:
                    return TransactionTotalType.ReverseDebit;
                case Internal.Protocol.Epas.Json.TransportObjects.TransactionType.ReverseCredit:
                    return TransactionTotalType.ReverseCredit;
                case Internal.Protocol.Epas.Json.TransportObjects.TransactionType.CashAdvance:
                    return TransactionTotalType.CashAdvance;
                case Internal.Protocol.Epas.Json.TransportObjects.TransactionType.OneTimeReservation:
                case Internal.Protocol.Epas.Json.TransportObjects.TransactionType.CompleteDeferred:
                case Internal.Protocol.Epas.Json.TransportObjects.TransactionType.FirstReservation:
                case Internal.Protocol.Epas.Json.TransportObjects.TransactionType.UpdateReservation:
                case Internal.Protocol.Epas.Json.TransportObjects.TransactionType.CompletedReservation:
                case Internal.Protocol.Epas.Json.TransportObjects.TransactionType.Declined:
                case Internal.Protocol.Epas.Json.TransportObjects.TransactionType.Failed:
                case Internal.Protocol.Epas.Json.TransportObjects.TransactionType.Award:
                case Internal.Protocol.Epas.Json.TransportObjects.TransactionType.ReverseAward:
                case Internal.Protocol.Epas.Json.TransportObjects.TransactionType.Redemption:
                case Internal.Protocol.Epas.Json.TransportObjects.TransactionType.ReverseRedemption:
                case Internal.Protocol.Epas.Json.TransportObjects.TransactionType.Rebate:
                case Internal.Protocol.Epas.Json.TransportObjects.TransactionType.ReverseRebate:
                    {
                        string errorMessage = "Unhandled TransactionType: " + transactionType.ToString();
                        logger.Error(errorMessage);
                        throw new ArgumentException(errorMessage);
                    }
                default:
                    {
                        string errorMessage = "Unknown TransactionType: " + transactionType.ToString();
                        logger.Error(errorMessage);
                        throw new ArgumentException(errorMessage);
                    }
            }
        }

        /// <summary>
        /// Builds a failure from a terminal response. ReconciliationType is still mapped with
        /// ToReconciliationType, so a failure response that carries SaleReconciliation throws
        /// ArgumentException instead of returning this result.
        /// </summary>
        internal static ReconciliationFailureResult CreateFailure(
            MessageHeader requestHeader, ReconciliationRequest reconciliationRequest,
            MessageHeader responseHeader, ReconciliationResponse reconciliationResponse)
        {
            return new ReconciliationFailureResult.Builder()
                .EcrId(responseHeader.SaleID)
                .TerminalId(responseHeader.POIID)                
                .ServiceId(responseHeader.ServiceID)
                .Error(TypeConversionUtil.ToError(reconciliationResponse.Response.ErrorCondition, responseHeader))
                .AdditionalReason(reconciliationResponse.Response.AdditionalResponse)
                .ReconciliationType(ToReconciliationType(reconciliationResponse.ReconciliationType))
                .Build();
        }

        /// <summary>
        /// Builds a failure from caller-supplied values. ReconciliationType is taken straight from
        /// the parameters with no conversion, so nothing here can throw on the type.
        /// </summary>
        internal static ReconciliationFailureResult CreateFailure(Api.Common.FailureErrorType errorType, ReconciliationParameters parameters, string terminalId, string additionalReason)
        {
            return new ReconciliationFailureResult.Builder()
                .EcrId(parameters.EcrId)
                .TerminalId(terminalId)                
                .Error(errorType)
                .AdditionalReason(additionalReason)
                .ReconciliationType(parameters.ReconciliationType)
                .Build();
        }
    }
}
