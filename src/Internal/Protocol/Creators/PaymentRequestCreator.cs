/*
 * Builds payment requests in three formats (EPAS, NEXO and GPA) from terminal information and
 * transaction parameters. Each public Create method pairs a payment-category message header with a
 * format-specific payment request. The EPAS and NEXO paths use the same builders for sale data,
 * payment transaction and payment data. GPA reuses the sale data and payment data builders but has
 * its own payment transaction, which writes amounts as invariant-culture strings instead of
 * decimals. Optional blocks (sale data, transaction conditions, original transaction, card
 * acquisition reference, cashback) come out null when their inputs are absent. Unmapped
 * transaction types or screen addition types are logged and raise ArgumentOutOfRangeException,
 * which aborts the whole build.
 */
using System;
using Ixdara.Vim.Api.Common;
using Ixdara.Vim.Api.Common.TerminalScreen;
using Ixdara.Vim.Api.Parameters;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects;
using Ixdara.Vim.Internal.Protocol.Gpa.Json.TransportObjects;
using Ixdara.Vim.Internal.Protocol.Nexo.Json.TransportObjects;
using Ixdara.Vim.Internal.Util;
using ScreenAdditionType = Ixdara.Vim.Api.Common.TerminalScreen.ScreenAdditionType;
using TransactionType = Ixdara.Vim.Api.Common.TransactionType;

namespace Ixdara.Vim.Internal.Protocol.Creators
{
    /// <summary>
    /// Converts the incoming Payment Request into the EPAS/NEXO request format.
    /// </summary>
    internal static class PaymentRequestCreator
    {
        /// <summary>
        /// Entry point for the EPAS format. The NEXO and GPA entry points below have the same
        /// header-plus-request shape and differ only in the request types they build.
        /// </summary>
        public static EpasSaleToPOIRequest CreateEpas
            (Api.TerminalInformation.TerminalInformation terminalInformation, TransactionParameters transactionParameters)
        {
            return new EpasSaleToPOIRequest
                       {
                           MessageHeader = CreateMessageHeader(terminalInformation, transactionParameters),
                           PaymentRequest = CreatePaymentRequestEpas(transactionParameters)
                       };
        }

        public static NexoSaleToPOIRequest CreateNexo
            (Api.TerminalInformation.TerminalInformation terminalInformation, TransactionParameters transactionParameters)
        {
            return new NexoSaleToPOIRequest
                       {
                           MessageHeader = CreateMessageHeader(terminalInformation, transactionParameters),
                           PaymentRequest = CreatePaymentRequestNexo(transactionParameters)
                       };
        }

        public static GpaSaleToPOIRequest CreateGpa
            (Api.TerminalInformation.TerminalInformation terminalInformation, TransactionParameters transactionParameters)
        {
            return new GpaSaleToPOIRequest
                       {
                           MessageHeader = CreateMessageHeader(terminalInformation, transactionParameters),
                           PaymentRequest = CreatePaymentRequestGpa(transactionParameters)
                       };
        }

        /// <summary>
        /// The terminal ID comes from terminalInformation, while the ECR ID and service ID come
        /// from the transaction parameters. The header is always tagged as a payment service
        /// request.
        /// </summary>
        private static MessageHeader CreateMessageHeader
            (Api.TerminalInformation.TerminalInformation terminalInformation, TransactionParameters transactionParameters)
        {
            return MessageHeaderCreator.CreateServiceRequest
                (terminalInformation.TerminalId, transactionParameters.EcrId, transactionParameters.ServiceId, MessageCategory.Payment);
        }

        private static EpasPaymentRequest CreatePaymentRequestEpas(TransactionParameters transactionParameters)
        {
            return new EpasPaymentRequest
                       {
                           SaleData = CreateSaleData(transactionParameters),
                           PaymentTransaction = CreatePaymentTransaction(transactionParameters), 
                           PaymentData = CreatePaymentData(transactionParameters)
                       };
        }

        private static NexoPaymentRequest CreatePaymentRequestNexo(TransactionParameters transactionParameters)
        {
            return new NexoPaymentRequest
            {
                SaleData = CreateSaleData(transactionParameters),
                PaymentTransaction = CreatePaymentTransaction(transactionParameters),
                PaymentData = CreatePaymentData(transactionParameters)
            };
        }

        private static GpaPaymentRequest CreatePaymentRequestGpa(TransactionParameters transactionParameters)
        {
            return new GpaPaymentRequest
            {
                SaleData = CreateSaleData(transactionParameters),
                PaymentTransaction = CreatePaymentTransactionGpa(transactionParameters),
                PaymentData = CreatePaymentData(transactionParameters)
            };
        }

        /// <summary>
        /// Sale data is keyed on the ECR transaction ID. Token requests, ECR-to-gateway data and
        /// ECR-to-acquirer data all travel inside this block.
        /// </summary>
        private static SaleData CreateSaleData(TransactionParameters transactionParameters)
        {
            var ecrTransactionId = transactionParameters.EcrTransactionId;
            // Without an ECR transaction ID no sale data block is produced at all. Any token
            // requests or gateway/acquirer data set on the parameters are then dropped as well.
            if (ecrTransactionId == null)
            {
                return null;
            }

            return new SaleData
                       {
                           SaleTransactionID = new TransactionIdentificationType
                                                   {
                                                       TransactionID = ecrTransactionId.Id,
                                                       TimeStamp = ecrTransactionId.Timestamp
                                                   },
                           _vf_TokenRequest =
                               TypeConversionUtil.ToTokenRequests(transactionParameters.TokenRequests),
                           SaleToPOIData = transactionParameters.EcrToGatewayData,
                           SaleToAcquirerData = transactionParameters.EcrToAcquirerData
                       };
        }

        private static PaymentTransaction CreatePaymentTransaction(TransactionParameters transactionParameters)
        {
            var paymentTransaction =
                new PaymentTransaction
                    {
                        AmountsReq = CreateAmountsReq(transactionParameters),
                        TransactionConditions = CreateTransactionConditions(transactionParameters)
                    };
            // A refund gets the original transaction reference only when a terminal transaction ID
            // identifies the sale being refunded. A reservation completion always gets one, even
            // if its POITransactionID ends up null because no terminal transaction ID was given.
            if ((transactionParameters.TransactionType == TransactionType.Refund &&
                 transactionParameters.TerminalTransactionId != null) ||
                    transactionParameters.TransactionType == TransactionType.ReservationCompletion)
            {
                paymentTransaction.OriginalPOITransaction = CreateOriginalPOITransaction(transactionParameters);
            }
            return paymentTransaction;
        }

        private static AmountsReq CreateAmountsReq(TransactionParameters transactionParameters)
        {
            // Currency is sent as the enum's name string, and the requested amount is passed
            // through as a decimal without range checks.
            return new AmountsReq
                       {
                           Currency = transactionParameters.Currency.ToString(),
                           RequestedAmount = transactionParameters.Amount,
                           CashBackAmount = CreateCashbackAmount(transactionParameters.CashbackAmount)
                       };
        }

        private static decimal? CreateCashbackAmount(decimal? paramAmount)
        {
            // Zero or negative cashback counts as no cashback. For example, 0m or -5m give null,
            // while 12.50m passes through unchanged.
            return paramAmount == null || paramAmount <= 0 ? null : paramAmount;
        }

        /// <summary>
        /// Mirrors CreatePaymentTransaction, including the same original-transaction rule, so the
        /// two conditions must be changed together. Only the amounts block differs.
        /// </summary>
        private static GpaPaymentTransaction CreatePaymentTransactionGpa(TransactionParameters transactionParameters)
        {
            var paymentTransaction =
                new GpaPaymentTransaction
                {
                    AmountsReq = CreateAmountsReqGpa(transactionParameters),
                    TransactionConditions = CreateTransactionConditions(transactionParameters)
                };
            if ((transactionParameters.TransactionType == TransactionType.Refund &&
                 transactionParameters.TerminalTransactionId != null) ||
                    transactionParameters.TransactionType == TransactionType.ReservationCompletion)
            {
                paymentTransaction.OriginalPOITransaction = CreateOriginalPOITransaction(transactionParameters);
            }
            return paymentTransaction;
        }

        private static GpaAmountsReq CreateAmountsReqGpa(TransactionParameters transactionParameters)
        {
            return new GpaAmountsReq
            {
                Currency = transactionParameters.Currency.ToString(),
                RequestedAmount = transactionParameters.Amount.ToString(System.Globalization.CultureInfo.InvariantCulture),
                CashBackAmount = CreateCashbackAmountGpa(transactionParameters.CashbackAmount)
            };
        }

        private static string CreateCashbackAmountGpa(decimal? paramAmount)
        {
            // Same null/zero/negative rule as CreateCashbackAmount, but a positive value is
            // rendered as an invariant-culture string, e.g. 3.5m gives "3.5".
            return paramAmount == null || paramAmount <= 0 ? null : paramAmount.Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        private static TransactionConditions CreateTransactionConditions(TransactionParameters transactionParameters)
        {
            TransactionConditions transactionConditions = null;
            // The conditions block is built only when offline is forced or at least one approval
            // screen addition exists. For example, ForceOffline false with an empty list gives
            // null. ForceOffline false with one addition gives a block whose offline flag is null
            // and which holds one display output.
            bool noTransactionConditions =
                !transactionParameters.ForceOffline && transactionParameters.ApprovalScreenAdditions.Count <= 0;
            if (!noTransactionConditions)
            {
                    transactionConditions = new TransactionConditions
                                                {
                                                    _vf_ForceOfflineFlag = ToOfflineFlag(transactionParameters.ForceOffline),
                                                    _vf_ApprovalScreenAdditions = CreateApprovalScreenAdditions(transactionParameters.ApprovalScreenAdditions)
                };
            }
            return transactionConditions;
        }

        private static bool? ToOfflineFlag(bool forceOffline)
        {
            // Only a true value is carried. False is mapped to null rather than to false, so a
            // non-forced transaction never sets the flag.
            return forceOffline ? true : (bool?)null;
        }

        private static _vf_ApprovalScreenAdditions CreateApprovalScreenAdditions(System.Collections.Generic.List<ScreenAddition> approvalScreenAdditions)
        {
            // An empty list yields null. So when ForceOffline is set with no additions, the
            // conditions block carries only the offline flag.
            if (approvalScreenAdditions.Count <= 0)
            {
                return null;
            }

            return new _vf_ApprovalScreenAdditions
            {
                DisplayOutput = CreateDisplayOutput(approvalScreenAdditions)
            };
        }

        private static DisplayOutput[] CreateDisplayOutput(System.Collections.Generic.List<ScreenAddition> approvalScreenAdditions)
        {
            // The array is sized to the list and filled in list order, so the display outputs keep
            // the caller's ordering one-to-one.
            DisplayOutput[] displayOutputs = new DisplayOutput[approvalScreenAdditions.Count];
            int i = 0;
            foreach (var addition in approvalScreenAdditions)
            {
                displayOutputs[i++] = ToDisplayOutput(addition);
            }
            return displayOutputs;
        }

        private static DisplayOutput ToDisplayOutput(ScreenAddition addition)
        {
            // Every addition targets the customer display as display information. Only the output
            // content varies per addition.
            return new DisplayOutput
            {
                Device = Device.CustomerDisplay,
                InfoQualify = InfoQualify.Display,
                OutputContent = CreateOutputContent(addition)
            };
        }

        private static OutputContent CreateOutputContent(ScreenAddition addition)
        {
            return new OutputContent
            {
                OutputFormat = ToOutputFormat(addition.Type),
                PredefinedContent = ToPredefinedContent(addition.ReferenceId)
            };
        }

        private static OutputFormat ToOutputFormat(ScreenAdditionType type)
        {
            if (type == ScreenAdditionType.Text)
            {
                return OutputFormat.MessageRef;
            }
            if (type == ScreenAdditionType.Image)
            {
                return OutputFormat.ImageRef;
            }
            // Only Text and Image are mapped. Any other value, including an undefined enum value,
            // is logged and throws, aborting the whole request build.
            var msg = $"Unknown ScreenAdditionType value: '{type}'";
            logger.Error(msg);
            throw new ArgumentOutOfRangeException(msg);
        }

        private static PredefinedContent ToPredefinedContent(string referenceId)
        {
            return new PredefinedContent
                       {
                           ReferenceID = referenceId
                       };
        }

        private static OriginalPOITransaction CreateOriginalPOITransaction(TransactionParameters transactionParameters)
        {
            // Used for both refunds and reservation completions. POIID is taken from the
            // transaction parameters, not from the terminal information used in the header.
            var originalPoiTransaction = new OriginalPOITransaction
                                              {
                                                  POITransactionID = CreatePOITransactionID(transactionParameters),
                                                  POIID = transactionParameters.TerminalId
                                              };
            // ReuseCardDataFlag is set to false only for refunds. For a reservation completion it
            // is left at its default.
            if (transactionParameters.TransactionType == TransactionType.Refund)
            {
                originalPoiTransaction.ReuseCardDataFlag = false;
            }
            return originalPoiTransaction;
        }

        private static TransactionIdentificationType CreatePOITransactionID(TransactionParameters transactionParameters)
        {
            // A missing terminal transaction ID yields null here, which can happen on the
            // reservation completion path.
            if (transactionParameters.TerminalTransactionId == null)
            {
                return null;
            }

            return new TransactionIdentificationType
                       {
                           TransactionID = transactionParameters.TerminalTransactionId.Id,
                           TimeStamp = transactionParameters.TerminalTransactionId.Timestamp
                       };
        }

        private static PaymentData CreatePaymentData(TransactionParameters transactionParameters)
        {
            // Unlike the other optional blocks, payment data is always created, because the
            // payment type is required for every request.
            PaymentData paymentData = new PaymentData
            {
                PaymentType = ToPaymentType(transactionParameters),
                CardAcquisitionReference = ToCardAcquisitionReference(transactionParameters.TerminalCardInfoReference)
            };
            return paymentData;
        }

        private static PaymentType? ToPaymentType(TransactionParameters transactionParameters)
        {
            // Maps the four handled transaction types onto payment types, with Purchase becoming
            // Normal and ReservationCompletion becoming Completion.
            switch (transactionParameters.TransactionType)
            {
                case TransactionType.Purchase:
                    return PaymentType.Normal;
                case TransactionType.Refund:
                    return PaymentType.Refund;
                case TransactionType.OneTimeReservation:
                    return PaymentType.OneTimeReservation;
                case TransactionType.ReservationCompletion:
                    return PaymentType.Completion;
                // Any other transaction type is logged and throws, so new transaction types must
                // be added here before they can be sent.
                default:
                    var msg = $"Unhandled transaction type: {transactionParameters.TransactionType}";
                    logger.Error(msg);
                    throw new ArgumentOutOfRangeException(msg);
            }
        }

        /// <summary>
        /// Is used in the CVM (or in other post-Authorization screens) as "see Payment Data above how to fill": 
        /// Terminalcard information reference e.g. Certificate request number of a prior Authorization request
        /// </summary>
        private static TransactionIdentificationType ToCardAcquisitionReference(TransactionId terminalCardInfoReference)
        {
            // A null reference leaves CardAcquisitionReference null, following the same rule as
            // the other optional transaction IDs.
            if (terminalCardInfoReference == null)
            {
                return null;
            }

            return new TransactionIdentificationType
                       {
                           TransactionID = terminalCardInfoReference.Id,
                           TimeStamp = terminalCardInfoReference.Timestamp
                       };
        }

        /// <summary>
        /// The logger is named after the class's full type name. It is used by the two mapping
        /// methods that throw on unmapped values.
        /// </summary>
        private static readonly NLog.Logger logger = NLog.LogManager.GetLogger(typeof(PaymentRequestCreator).ToString());
    }
}
