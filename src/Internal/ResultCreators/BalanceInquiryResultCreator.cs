/*
 * Builds the public results for a balance inquiry. The success result takes the ECR and terminal
 * ids from the response header. It converts the response's payment account status, mapping
 * instrument data, balance and currency field by field. The failure overloads carry either the
 * response's error condition and text or caller-supplied error values.
 */
using System;
using Ixdara.Vim.Api.Common.BalanceInquiry;
using Ixdara.Vim.Api.Results;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects;
using Ixdara.Vim.Internal.Util;
using PaymentAccountStatus = Ixdara.Vim.Api.Common.BalanceInquiry.PaymentAccountStatus;

namespace Ixdara.Vim.Internal.ResultCreators
{
    internal static class BalanceInquiryResultCreator
    {
        internal static BalanceInquiryResult Create(MessageHeader requestHeader, BalanceInquiryRequest balanceInquiryRequest, MessageHeader responseHeader, BalanceInquiryResponse balanceInquiryResponse)
        {
            return new BalanceInquiryResult.Builder()
                .EcrId(responseHeader.SaleID)
                .TerminalId(responseHeader.POIID)
                .PaymentAccountStatus(ToPaymentAccountStatus(balanceInquiryResponse.PaymentAccountStatus))
                .Build();
        }

        /// <summary>
        /// A null status gives a null field in the result rather than an empty status object.
        /// </summary>
        private static PaymentAccountStatus ToPaymentAccountStatus(Protocol.Epas.Json.TransportObjects.PaymentAccountStatus paymentAccountStatus)
        {
            if (paymentAccountStatus == null)
            {
                return null;
            }

            var builder = new PaymentAccountStatus.Builder()
                .PaymentInstrumentData(TypeConversionUtil.ToPaymentInstrumentData(paymentAccountStatus.PaymentInstrumentData))
                .CurrentBalance(ToCurrentBalance(paymentAccountStatus));

            // Currency is set only when ToCurrency yields a value; otherwise whatever the builder
            // holds by default stays.
            var currency = TypeConversionUtil.ToCurrency(paymentAccountStatus.Currency);
            if (currency.HasValue)
            {
                builder.Currency(currency.Value);
            }

            return builder.Build();
        }

        /// <summary>
        /// A missing balance becomes zero: a status whose CurrentBalance is null yields 0m, so an
        /// absent balance and a zero balance look the same in the result.
        /// </summary>
        private static decimal ToCurrentBalance(Protocol.Epas.Json.TransportObjects.PaymentAccountStatus paymentAccountStatus)
        {
            decimal? currentBalance = (paymentAccountStatus == null) ? null : paymentAccountStatus.CurrentBalance;
            return currentBalance.GetValueOrDefault();
        }

        /// <summary>
        /// Error and additional reason come from the response's Response block; no payment account
        /// status is carried into a failure.
        /// </summary>
        internal static BalanceInquiryFailureResult CreateFailure(MessageHeader requestHeader, BalanceInquiryRequest balanceInquiryRequest, MessageHeader responseHeader, BalanceInquiryResponse balanceInquiryResponse)
        {
            return new BalanceInquiryFailureResult.Builder()
                .EcrId(responseHeader.SaleID)
                .TerminalId(responseHeader.POIID)
                .Error(TypeConversionUtil.ToError(balanceInquiryResponse.Response.ErrorCondition, responseHeader))
                .AdditionalReason(balanceInquiryResponse.Response.AdditionalResponse)
                .Build();
        }

        /// <summary>
        /// Built from caller values only: the ECR id from the parameters, and the error, terminal
        /// id and reason as passed.
        /// </summary>
        internal static BalanceInquiryFailureResult CreateFailure(Api.Common.FailureErrorType errorType, Api.Parameters.BalanceInquiryParameters parameters, String terminalId, String additionalReason)
        {
            return new BalanceInquiryFailureResult.Builder()
                .EcrId(parameters.EcrId)
                .TerminalId(terminalId)
                .Error(errorType)
                .AdditionalReason(additionalReason)
                .Build();
        }
    }
}
