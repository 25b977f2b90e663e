/*
 * Converts terminal responses in three protocol dialects (Epas, Nexo and Gpa) into the API's
 * TransactionResult and TransactionFailureResult objects through their fluent builders. Each
 * public Create method copies the ECR, terminal and service ids from the response header, then
 * passes the nested response parts through private To* helpers. These helpers turn absent protocol
 * values into fixed defaults: zero amounts, empty lists, an online flag of true and the Purchase
 * type. The failure methods first take the transaction type from the request and then let the
 * response's PaymentResult overwrite it when present. The only shared state is the static logger,
 * and conversion errors from the helpers are thrown out of the Create methods.
 */
using System;
using System.Collections.Generic;
using NLog;
using Ixdara.Vim.Api.Common;
using Ixdara.Vim.Api.Common.Receipt;
using Ixdara.Vim.Api.Common.Token;
using Ixdara.Vim.Api.Parameters;
using Ixdara.Vim.Api.Results;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects;
using Ixdara.Vim.Internal.Protocol.Gpa.Json.TransportObjects;
using Ixdara.Vim.Internal.Protocol.Nexo.Json.TransportObjects;
using Ixdara.Vim.Internal.Util;
using TransactionType = Ixdara.Vim.Api.Common.TransactionType;

namespace Ixdara.Vim.Internal.ResultCreators
{
	internal static class TransactionResultCreator
	{
		/// <summary>
		/// One logger for the whole class; helpers write to it before returning null or throwing
		/// for enum values they cannot map.
		/// </summary>
		private static readonly Logger logger = LogManager.GetLogger(typeof(TransactionResultCreator).ToString());

		#region Successful results

		/// <summary>
		/// Successful Epas payment. Unlike the Nexo and Gpa variants, it reads receipts from
		/// PaymentResult.PaymentReceipt rather than from the response level. PaymentResult and
		/// POIData must be non-null, because their members are read without null checks in most of
		/// the chain.
		/// </summary>
		internal static TransactionResult CreateEpas(MessageHeader requestHeader, EpasPaymentRequest paymentRequest, MessageHeader responseHeader, EpasPaymentResponse paymentResponse)
		{
			// Computed once so that the single AuthenticationMethod and the AuthenticationMethods
			// list agree. For example, [OfflinePIN, SignatureCapture] gives the list of two plus
			// CombinedMethod, while [OfflinePIN] gives OfflinePIN for both.
			var authenticationMethods = ToAuthenticationMethodTypes(paymentResponse.PaymentResult.AuthenticationMethod);
			// Tokens are converted first because the same list is handed to ToTokenResponses as
			// well as to the builder.
			var tokens = TypeConversionUtil.ToTokens(paymentResponse._vf_Token);

			// ToTransactionType throws for payment types it does not map, and ToReceipts can throw
			// for non-text receipts or unknown qualifiers; either exception aborts the whole
			// result.
			return new TransactionResult.Builder()
				.EcrId(responseHeader.SaleID)
				.TerminalId(responseHeader.POIID)
				.ServiceId(responseHeader.ServiceID)
				.TransactionType(ToTransactionType(paymentResponse.PaymentResult?.PaymentType))

				// Unique transaction ids
				.EcrTransactionId(ToTransactionIdType(paymentResponse.SaleData))
				.TerminalTransactionId(ToTransactionIdType(paymentResponse.POIData))
				.TerminalReconciliationId(paymentResponse.POIData.POIReconciliationID)

				.AuthorizedAmount(ToAuthorizedAmount(paymentResponse.PaymentResult.AmountsResp))
				.CashbackAmount(ToCashbackAmount(paymentResponse.PaymentResult.AmountsResp))
				.TipAmount(ToTipAmount(paymentResponse.PaymentResult.AmountsResp))
				.PaymentInstrumentData(TypeConversionUtil.ToPaymentInstrumentData(paymentResponse.PaymentResult.PaymentInstrumentData))
				.Online(ToOnlineFlag(paymentResponse.PaymentResult.OnlineFlag))

				.AuthenticationMethod(ToAuthenticationMethodType(authenticationMethods))
				.AuthenticationMethods(authenticationMethods)

				// Vendor specific (PaymentAcquirerData)
				.AcquirerMerchantId(paymentResponse.PaymentResult.PaymentAcquirerData?.MerchantID)
				.AcquirerTerminalId(paymentResponse.PaymentResult.PaymentAcquirerData?.AcquirerPOIID)
				.AcquirerTransactionId(ToTransactionIdType(paymentResponse.PaymentResult.PaymentAcquirerData))
				.ApprovalCode(paymentResponse.PaymentResult.PaymentAcquirerData?.ApprovalCode)

				.Receipts(ToReceipts(paymentResponse.PaymentResult.PaymentReceipt))

				.Tokens(tokens)
				.TokenResponses(TypeConversionUtil.ToTokenResponses(paymentResponse._vf_TokenResponse, tokens))
				.Build();
		}

		/// <summary>
		/// Successful Epas reversal. The type is fixed to Reversal, and the authorized amount is
		/// the reversed amount, or 0 when the terminal sent none. The reversal acquirer data
		/// supplies both the new and the original acquirer transaction ids.
		/// </summary>
		internal static TransactionResult CreateEpas(MessageHeader requestHeader, EpasReversalRequest reversalRequest, MessageHeader responseHeader, EpasReversalResponse reversalResponse)
		{
			return new TransactionResult.Builder()
				.EcrId(responseHeader.SaleID)
				.TerminalId(responseHeader.POIID)
				.ServiceId(responseHeader.ServiceID)
				.TransactionType(TransactionType.Reversal)

				// Unique transaction ids
				.EcrTransactionId(ToTransactionIdType(reversalResponse.SaleData))
				.TerminalTransactionId(ToTransactionIdType(reversalResponse.POIData))
				.TerminalReconciliationId(reversalResponse.POIData.POIReconciliationID)

				.AuthorizedAmount(reversalResponse.ReversedAmount.GetValueOrDefault())

				// Vendor specific
				.AcquirerTransactionId(ToTransactionIdType(reversalResponse._vf_ReversalAcquirerData))

				// Vendor specific
				.OriginalAcquirerTransactionId(ToOriginalTransactionIdType(reversalResponse._vf_ReversalAcquirerData))

				.Receipts(ToReceipts(reversalResponse.PaymentReceipt))
				.Build();
		}

		/// <summary>
		/// Successful Nexo payment. The mapping matches the Epas payment, except that receipts come
		/// from the response-level PaymentReceipt array rather than from inside PaymentResult.
		/// </summary>
		internal static TransactionResult CreateNexo(MessageHeader requestHeader, NexoPaymentRequest paymentRequest, MessageHeader responseHeader, NexoPaymentResponse paymentResponse)
		{
			var authenticationMethods = ToAuthenticationMethodTypes(paymentResponse.PaymentResult.AuthenticationMethod);
			var tokens = TypeConversionUtil.ToTokens(paymentResponse._vf_Token);

			return new TransactionResult.Builder()
				.EcrId(responseHeader.SaleID)
				.TerminalId(responseHeader.POIID)
				.ServiceId(responseHeader.ServiceID)
				.TransactionType(ToTransactionType(paymentResponse.PaymentResult?.PaymentType))

				// Unique transaction ids
				.EcrTransactionId(ToTransactionIdType(paymentResponse.SaleData))
				.TerminalTransactionId(ToTransactionIdType(paymentResponse.POIData))
				.TerminalReconciliationId(paymentResponse.POIData.POIReconciliationID)

				// Amount results
				.AuthorizedAmount(ToAuthorizedAmount(paymentResponse.PaymentResult.AmountsResp))
				.CashbackAmount(ToCashbackAmount(paymentResponse.PaymentResult.AmountsResp))
				.TipAmount(ToTipAmount(paymentResponse.PaymentResult.AmountsResp))
				.PaymentInstrumentData(TypeConversionUtil.ToPaymentInstrumentData(paymentResponse.PaymentResult.PaymentInstrumentData))
				.Online(ToOnlineFlag(paymentResponse.PaymentResult.OnlineFlag))

				// Authentication method(s)
				.AuthenticationMethod(ToAuthenticationMethodType(authenticationMethods))
				.AuthenticationMethods(authenticationMethods)

				// Vendor specific (PaymentAcquirerData)
				.AcquirerMerchantId(paymentResponse.PaymentResult.PaymentAcquirerData?.MerchantID)
				.AcquirerTerminalId(paymentResponse.PaymentResult.PaymentAcquirerData?.AcquirerPOIID)
				.AcquirerTransactionId(ToTransactionIdType(paymentResponse.PaymentResult.PaymentAcquirerData))
				.ApprovalCode(paymentResponse.PaymentResult.PaymentAcquirerData?.ApprovalCode)

				// Receipt results
				.Receipts(ToReceipts(paymentResponse.PaymentReceipt))

				.Tokens(tokens)
				.TokenResponses(TypeConversionUtil.ToTokenResponses(paymentResponse._vf_TokenResponse, tokens))
				.Build();
		}

		/// <summary>
		/// Successful Nexo reversal. Unlike the Epas reversal, it sets no ECR transaction id,
		/// because SaleData is not read here. POIData must be non-null, since its reconciliation id
		/// is read directly.
		/// </summary>
		internal static TransactionResult CreateNexo(MessageHeader requestHeader, NexoReversalRequest reversalRequest, MessageHeader responseHeader, NexoReversalResponse reversalResponse)
		{
			return new TransactionResult.Builder()
				.EcrId(responseHeader.SaleID)
				.TerminalId(responseHeader.POIID)
				.ServiceId(responseHeader.ServiceID)
				.TransactionType(TransactionType.Reversal)

				// Unique transaction ids
				.TerminalTransactionId(ToTransactionIdType(reversalResponse.POIData))
				.TerminalReconciliationId(reversalResponse.POIData.POIReconciliationID)

				.AuthorizedAmount(reversalResponse.ReversedAmount.GetValueOrDefault())

				// Vendor specific
				.AcquirerTransactionId(ToTransactionIdType(reversalResponse._vf_ReversalAcquirerData))

				// Vendor specific
				.OriginalAcquirerTransactionId(ToOriginalTransactionIdType(reversalResponse._vf_ReversalAcquirerData))

				.Receipts(ToReceipts(reversalResponse.PaymentReceipt))
				.Build();
		}

		/// <summary>
		/// Successful Gpa payment. The field-for-field mapping is the same as for Nexo, including
		/// reading receipts from the response level.
		/// </summary>
		internal static TransactionResult CreateGpa(MessageHeader requestHeader, GpaPaymentRequest paymentRequest, MessageHeader responseHeader, GpaPaymentResponse paymentResponse)
		{
			var authenticationMethods = ToAuthenticationMethodTypes(paymentResponse.PaymentResult.AuthenticationMethod);
			var tokens = TypeConversionUtil.ToTokens(paymentResponse._vf_Token);

			return new TransactionResult.Builder()
				.EcrId(responseHeader.SaleID)
				.TerminalId(responseHeader.POIID)
				.ServiceId(responseHeader.ServiceID)
				.TransactionType(ToTransactionType(paymentResponse.PaymentResult?.PaymentType))

				// Unique transaction ids
				.EcrTransactionId(ToTransactionIdType(paymentResponse.SaleData))
				.TerminalTransactionId(ToTransactionIdType(paymentResponse.POIData))
				.TerminalReconciliationId(paymentResponse.POIData.POIReconciliationID)

				// Amount results
				.AuthorizedAmount(ToAuthorizedAmount(paymentResponse.PaymentResult.AmountsResp))
				.CashbackAmount(ToCashbackAmount(paymentResponse.PaymentResult.AmountsResp))
				.TipAmount(ToTipAmount(paymentResponse.PaymentResult.AmountsResp))
				.PaymentInstrumentData(TypeConversionUtil.ToPaymentInstrumentData(paymentResponse.PaymentResult.PaymentInstrumentData))
				.Online(ToOnlineFlag(paymentResponse.PaymentResult.OnlineFlag))

				// Authentication method(s)
				.AuthenticationMethod(ToAuthenticationMethodType(authenticationMethods))
				.AuthenticationMethods(authenticationMethods)

				// Vendor specific (PaymentAcquirerData)
				.AcquirerMerchantId(paymentResponse.PaymentResult.PaymentAcquirerData?.MerchantID)
				.AcquirerTerminalId(paymentResponse.PaymentResult.PaymentAcquirerData?.AcquirerPOIID)
				.AcquirerTransactionId(ToTransactionIdType(paymentResponse.PaymentResult.PaymentAcquirerData))
				.ApprovalCode(paymentResponse.PaymentResult.PaymentAcquirerData?.ApprovalCode)

				// Receipt results
				.Receipts(ToReceipts(paymentResponse.PaymentReceipt))

				.Tokens(tokens)
				.TokenResponses(TypeConversionUtil.ToTokenResponses(paymentResponse._vf_TokenResponse, tokens))
				.Build();
		}

		/// <summary>
		/// Turns the protocol receipt array into API receipts. A null or empty array gives an empty
		/// list, and null elements are dropped because ToReceipt returns null for them. For
		/// example, [customer, null, cashier] gives two receipts in the same order.
		/// </summary>
		private static List<Receipt> ToReceipts(PaymentReceipt[] paymentReceipts)
		{
			if (paymentReceipts == null || paymentReceipts.Length == 0)
			{
				// The builder is given an empty list rather than null, so the Receipts value is a
				// list even when the terminal sent nothing.
				return new List<Receipt>(0);
			}
			var receipts = new List<Receipt>();
			foreach (var paymentReceipt in paymentReceipts)
			{
				var receipt = ToReceipt(paymentReceipt);
				if (receipt != null)
				{
					receipts.Add(receipt);
				}
			}
			return receipts;
		}

		/// <summary>
		/// A missing flag is treated as online: null becomes true, false stays false and true stays
		/// true.
		/// </summary>
		private static bool ToOnlineFlag(bool? onlineFlag)
		{
			return onlineFlag.HasValue ? onlineFlag.Value : true;
		}

		/// <summary>
		/// Overload for a single optional method. It returns an empty list when the value is absent
		/// or cannot be mapped, and otherwise a one-element list.
		/// </summary>
		private static List<AuthenticationMethodType> ToAuthenticationMethodTypes(AuthenticationMethod? authenticationMethod)
		{
			if (!authenticationMethod.HasValue)
			{
				return new List<AuthenticationMethodType>(0);
			}
			var authenticationMethodTypes = new List<AuthenticationMethodType>();
			// The HasValue check above means the null branch of the converter is never reached
			// from this call.
			var authenticationMethodType = ToAuthenticationMethodType(authenticationMethod);
			if (authenticationMethodType.HasValue)
			{
				authenticationMethodTypes.Add(authenticationMethodType.Value);
			}
			return authenticationMethodTypes;
		}

		/// <summary>
		/// Overload for an array. Values that cannot be mapped are dropped, so the result can be
		/// shorter than the input. For example, [OnLinePIN, SecuredChannel] gives [OnLinePIN] and
		/// logs an error for SecuredChannel.
		/// </summary>
		private static List<AuthenticationMethodType> ToAuthenticationMethodTypes(AuthenticationMethod[] authenticationMethods)
		{
			if (authenticationMethods == null || authenticationMethods.Length == 0)
			{
				return new List<AuthenticationMethodType>(0);
			}
			var authenticationMethodTypes = new List<AuthenticationMethodType>();
			foreach (var authenticationMethod in authenticationMethods)
			{
				var authenticationMethodType = ToAuthenticationMethodType(authenticationMethod);
				if (authenticationMethodType.HasValue)
				{
					authenticationMethodTypes.Add(authenticationMethodType.Value);
				}
			}
			return authenticationMethodTypes;
		}

		/// <summary>
		/// Maps the protocol enum to the API enum one-to-one for eight values. Null and
		/// unrecognised values are logged as warnings and return null; the callers above treat null
		/// as "skip this entry".
		/// </summary>
		private static AuthenticationMethodType? ToAuthenticationMethodType(AuthenticationMethod? authenticationMethod)
		{
			if (authenticationMethod == null)
			{
				logger.Warn("Unknown authentication method received: '{0}'", authenticationMethod);
				return null;
			}
			switch (authenticationMethod.Value)
			{
				case AuthenticationMethod.UnknownMethod:
					return AuthenticationMethodType.UnknownMethod;
				case AuthenticationMethod.ManualVerification:
					return AuthenticationMethodType.ManualVerification;
				case AuthenticationMethod.OfflinePIN:
					return AuthenticationMethodType.OfflinePIN;
				case AuthenticationMethod.OnLinePIN:	
					return AuthenticationMethodType.OnLinePIN;
				case AuthenticationMethod.Bypass:
					return AuthenticationMethodType.Bypass;
				case AuthenticationMethod.MerchantAuthentication:
					return AuthenticationMethodType.MerchantAuthentication;
				case AuthenticationMethod.SignatureCapture:
					return AuthenticationMethodType.SignatureCapture;
				case AuthenticationMethod.PaperSignature:
					return AuthenticationMethodType.PaperSignature;
				// These three values are known to the protocol but have no API counterpart, so
				// they are logged at Error level rather than as unknown warnings.
				case AuthenticationMethod.SecuredChannel:	
				case AuthenticationMethod.SecureCertificate:
				case AuthenticationMethod.SecureNoCertificate:
					logger.Error("Unhandled authentication method: '{0}'", authenticationMethod);
					return null;
				default:
					logger.Warn("Unknown authentication method received: '{0}'", authenticationMethod);
					return null;
			}
		}

		/// <summary>
		/// Reduces the filtered list to one summary value: an empty list gives null, one entry
		/// gives that entry, and two or more give CombinedMethod. Because unmapped values were
		/// removed earlier, [OfflinePIN, SecureCertificate] yields OfflinePIN rather than
		/// CombinedMethod.
		/// </summary>
		private static AuthenticationMethodType? ToAuthenticationMethodType(List<AuthenticationMethodType> authenticationMethods)
		{
			if (authenticationMethods.Count == 0)
			{
				return null;
			}
			if (authenticationMethods.Count == 1)
			{
				return authenticationMethods[0];
			}
			return AuthenticationMethodType.CombinedMethod;
		}

		/// <summary>
		/// A missing AmountsResp or a missing amount inside it both give 0; the cashback and tip
		/// helpers below follow the same pattern.
		/// </summary>
		private static decimal ToAuthorizedAmount(AmountsResp amountsResp)
		{
			return amountsResp?.AuthorizedAmount ?? 0;
		}

		private static decimal ToCashbackAmount(AmountsResp amountsResp)
		{
			return amountsResp?.CashBackAmount ?? 0;
		}

		private static decimal ToTipAmount(AmountsResp amountsResp)
		{
			return amountsResp?.TipAmount ?? 0;
		}

		/// <summary>
		/// Maps the protocol payment type to the API transaction type. A null value gives Purchase;
		/// any value outside the four handled cases is logged and throws
		/// ArgumentOutOfRangeException.
		/// </summary>
		private static TransactionType ToTransactionType(PaymentType? paymentType)
		{
			if (paymentType == null)
			{
				// This is similar to the default PaymentType
				// Earlier (new TransactionParameters.Builder())
				// so if failure result arrives without PaymentResult
				// this will produce same default purchase type
				// if default is changed (purchase <-> refund)
				// need to handle TransactionParameters.Builder as well
				return TransactionType.Purchase;
			}
			// Normal maps to Purchase and Completion maps to ReservationCompletion. Unlisted
			// values fall out of the switch to the throw below.
			switch (paymentType.Value)
			{
				case PaymentType.Normal:
					return TransactionType.Purchase;
				case PaymentType.Refund:
					return TransactionType.Refund;
				case PaymentType.OneTimeReservation:
					return TransactionType.OneTimeReservation;
				case PaymentType.Completion:
					return TransactionType.ReservationCompletion;
			}
			var message = string.Format("Unhandled PaymentType: '{0}'", paymentType);
			logger.Error(message);
			throw new ArgumentOutOfRangeException(message);
		}

		/// <summary>
		/// Each ToTransactionIdType overload null-guards its container and picks one id field, so a
		/// missing container gives a null id instead of an exception.
		/// </summary>
		private static TransactionId ToTransactionIdType(SaleData saleData)
		{
			if (saleData == null)
			{
				return null;
			}
			return TypeConversionUtil.ToTransactionIdType(saleData.SaleTransactionID);
		}

		/// <summary>
		/// Reads the terminal-side id from POITransactionID.
		/// </summary>
		private static TransactionId ToTransactionIdType(POIData poiData)
		{
			if (poiData == null)
			{
				return null;
			}
			return TypeConversionUtil.ToTransactionIdType(poiData.POITransactionID);
		}

		/// <summary>
		/// Reads the acquirer id from payment acquirer data; the failure methods additionally guard
		/// the PaymentResult that holds this data.
		/// </summary>
		private static TransactionId ToTransactionIdType(PaymentAcquirerData paymentAcquirerData)
		{
			if (paymentAcquirerData == null)
			{
				return null;
			}
			return TypeConversionUtil.ToTransactionIdType(paymentAcquirerData.AcquirerTransactionID);
		}

		/// <summary>
		/// Reads the acquirer id of the reversal itself from the reversal acquirer data.
		/// </summary>
		private static TransactionId ToTransactionIdType(_vf_ReversalAcquirerData reversalAcquirerData)
		{
			if (reversalAcquirerData == null)
			{
				return null;
			}
			return TypeConversionUtil.ToTransactionIdType(reversalAcquirerData.AcquirerTransactionID);
		}

		/// <summary>
		/// Reads from the same reversal acquirer data as the overload above, but takes the id of
		/// the transaction being reversed, so one container yields both ids.
		/// </summary>
		private static TransactionId ToOriginalTransactionIdType(_vf_ReversalAcquirerData reversalAcquirerData)
		{
			if (reversalAcquirerData == null)
			{
				return null;
			}
			return TypeConversionUtil.ToTransactionIdType(reversalAcquirerData.OriginalAcquirerTransactionID);
		}

		/// <summary>
		/// A null receipt returns null so ToReceipts can skip it. Missing signature and
		/// integrated-print flags default to false, and the document type and content conversions
		/// may throw.
		/// </summary>
		private static Receipt ToReceipt(PaymentReceipt paymentReceipt)
		{
			if (paymentReceipt == null)
			{
				return null;
			}
			var builder = new Receipt.Builder();
			builder.DocumentType(ToDocumentType(paymentReceipt.DocumentQualifier));
			builder.SignatureRequired(paymentReceipt.RequiredSignatureFlag ?? false);
			builder.IntegratedPrint(paymentReceipt.IntegratedPrintFlag ?? false);
			builder.Content(ToReceiptContent(paymentReceipt.OutputContent));
			return builder.Build();
		}

		/// <summary>
		/// OutputContent must be non-null, since its format is read directly. The format is checked
		/// before the text, so non-text content throws before any text conversion runs.
		/// </summary>
		private static ReceiptContent ToReceiptContent(OutputContent outputContent)
		{
			var builder = new ReceiptContent.Builder();
			builder.Format(ToFormatType(outputContent.OutputFormat));
			// Only text is supported at the moment, it can't be null
			builder.Text(TypeConversionUtil.ToContentText(outputContent.OutputText));
			return builder.Build();
		}

		/// <summary>
		/// Only Text is accepted. Any other format is logged and thrown as ArgumentException, which
		/// fails the whole result being built.
		/// </summary>
		private static ReceiptFormatType ToFormatType(OutputFormat outputFormat)
		{
			if (outputFormat == OutputFormat.Text)
			{
				return ReceiptFormatType.Text;
			}
			var message = string.Format("Unsupported OutputFormat for PaymentReceipt: '{0}'", outputFormat);
			logger.Error(message);
			throw new ArgumentException(message);
		}

		/// <summary>
		/// Only cashier and customer receipts are accepted; any other qualifier is logged and
		/// throws ArgumentException.
		/// </summary>
		private static DocumentType ToDocumentType(DocumentQualifier documentQualifier)
		{
			switch (documentQualifier)
			{
				case DocumentQualifier.CashierReceipt:
					return DocumentType.CashierReceipt;
				case DocumentQualifier.CustomerReceipt:
					return DocumentType.CustomerReceipt;
				default:
					var message = string.Format("Illegal DocumentQualifier for PaymentReceipt: '{0}'", documentQualifier);
					logger.Error(message);
					throw new ArgumentException(message);
			}
		}
		#endregion Successful results

		#region Failure results

		/// <summary>
		/// Failed Epas payment. The error code comes from the response ErrorCondition together with
		/// the header, so Response must be non-null. The acquirer id is read only when
		/// PaymentResult exists. Receipts are taken only from inside PaymentResult, so a failure
		/// without it gets no receipts set.
		/// </summary>
		internal static TransactionFailureResult CreateFailureEpas(MessageHeader requestHeader, EpasPaymentRequest paymentRequest, MessageHeader responseHeader, EpasPaymentResponse paymentResponse)
		{
			// Converted before the builder because ToTokenResponses reuses the same token list.
			var tokens = TypeConversionUtil.ToTokens(paymentResponse._vf_Token);

			var builder = new TransactionFailureResult.Builder()
				.EcrId(responseHeader.SaleID)
				.TerminalId(responseHeader.POIID)
				.ServiceId(responseHeader.ServiceID)
				.Error(TypeConversionUtil.ToError(paymentResponse.Response.ErrorCondition, responseHeader))
				.AdditionalReason(paymentResponse.Response.AdditionalResponse)
				.EcrTransactionId(ToTransactionIdType(paymentResponse.SaleData))
				.TerminalTransactionId(ToTransactionIdType(paymentResponse.POIData))
				.AcquirerTransactionId(paymentResponse.PaymentResult == null ? null : ToTransactionIdType(paymentResponse.PaymentResult.PaymentAcquirerData))
				.Tokens(tokens)
				.TokenResponses(TypeConversionUtil.ToTokenResponses(paymentResponse._vf_TokenResponse, tokens));

			// This request-based type is a fallback. A request without PaymentData gives Purchase,
			// and with neither request nor PaymentResult no type is set at all.
			if (paymentRequest != null)
			{
				// TransactionType of request should be available
				builder.TransactionType(ToTransactionType(paymentRequest.PaymentData?.PaymentType));
			}

			// This runs after the request branch, so the response's type wins. For example, a
			// Refund request whose response PaymentResult says Normal ends up as Purchase.
			if (paymentResponse.PaymentResult != null)
			{
				// OnlineFlag should be set when present, with default true
				// PaymentInstrumentData eg. anonymized card Pan, when present, for e-Receipt purposes
				builder.TransactionType(ToTransactionType(paymentResponse.PaymentResult?.PaymentType))
					.PaymentInstrumentData(TypeConversionUtil.ToPaymentInstrumentData(paymentResponse.PaymentResult.PaymentInstrumentData))
					.Online(ToOnlineFlag(paymentResponse.PaymentResult.OnlineFlag))
					// Optional receipt should be visible even when transaction cancelled etc.
					.Receipts(ToReceipts(paymentResponse.PaymentResult.PaymentReceipt));
			}

			return builder.Build();
		}

		/// <summary>
		/// Failed Epas reversal. The type is always Reversal, each id is null-guarded, and receipts
		/// come from the response level whether or not the other parts are present.
		/// </summary>
		internal static TransactionFailureResult CreateFailureEpas(MessageHeader requestHeader, EpasReversalRequest reversalRequest, MessageHeader responseHeader, EpasReversalResponse reversalResponse)
		{
			return new TransactionFailureResult.Builder()
				.EcrId(responseHeader.SaleID)
				.TerminalId(responseHeader.POIID)
				.ServiceId(responseHeader.ServiceID)
				.Error(TypeConversionUtil.ToError(reversalResponse.Response.ErrorCondition, responseHeader))
				.AdditionalReason(reversalResponse.Response.AdditionalResponse)
				.TransactionType(TransactionType.Reversal)
				.EcrTransactionId(ToTransactionIdType(reversalResponse.SaleData))
				.TerminalTransactionId(ToTransactionIdType(reversalResponse.POIData))
				.AcquirerTransactionId(ToTransactionIdType(reversalResponse._vf_ReversalAcquirerData))
				.OriginalAcquirerTransactionId(ToOriginalTransactionIdType(reversalResponse._vf_ReversalAcquirerData))
				// Optional receipt should be visible even when transaction cancelled etc.
				.Receipts(ToReceipts(reversalResponse.PaymentReceipt))
				.Build();
		}

		/// <summary>
		/// The Nexo failure result reads receipts from the response level, whether or not
		/// PaymentResult is present.
		/// </summary>
		internal static TransactionFailureResult CreateFailureNexo(MessageHeader requestHeader, NexoPaymentRequest paymentRequest, MessageHeader responseHeader, NexoPaymentResponse paymentResponse)
		{
			// Tokens are converted before the builder, as in the Epas failure, so that the token
			// responses can refer to them.
			var tokens = TypeConversionUtil.ToTokens(paymentResponse._vf_Token);

			// The acquirer id is taken only when PaymentResult exists; otherwise null is passed
			// explicitly.
			var builder = new TransactionFailureResult.Builder()
				.EcrId(responseHeader.SaleID)
				.TerminalId(responseHeader.POIID)
				.ServiceId(responseHeader.ServiceID)
				.Error(TypeConversionUtil.ToError(paymentResponse.Response.ErrorCondition, responseHeader))
				.AdditionalReason(paymentResponse.Response.AdditionalResponse)
				.EcrTransactionId(ToTransactionIdType(paymentResponse.SaleData))
				.TerminalTransactionId(ToTransactionIdType(paymentResponse.POIData))
				.AcquirerTransactionId(paymentResponse.PaymentResult == null ? null : ToTransactionIdType(paymentResponse.PaymentResult.PaymentAcquirerData))
				.Tokens(tokens)
				.TokenResponses(TypeConversionUtil.ToTokenResponses(paymentResponse._vf_TokenResponse, tokens));

			// The type taken from the request is only a fallback, because the PaymentResult branch
			// below can overwrite it.
			if (paymentRequest != null)
			{
				// TransactionType of request should be available
				builder.TransactionType(ToTransactionType(paymentRequest.PaymentData?.PaymentType));
			}

			// Unlike the Epas failure, this branch sets no receipts; receipts are handled after it
			// from the response level.
			if (paymentResponse.PaymentResult != null)
			{
				// OnlineFlag should be set when present, with default true
				// PaymentInstrumentData eg. anonymized card Pan, when present, for e-Receipt purposes
				builder.TransactionType(ToTransactionType(paymentResponse.PaymentResult?.PaymentType))
					.PaymentInstrumentData(TypeConversionUtil.ToPaymentInstrumentData(paymentResponse.PaymentResult.PaymentInstrumentData))
					.Online(ToOnlineFlag(paymentResponse.PaymentResult.OnlineFlag));
			}

			// Optional receipt should be visible even when transaction cancelled etc.
			builder.Receipts(ToReceipts(paymentResponse.PaymentReceipt));

			return builder.Build();
		}

		/// <summary>
		/// Failed Nexo reversal. It is the same as the Epas reversal failure except that no ECR
		/// transaction id is set, matching the Nexo reversal success mapping.
		/// </summary>
		internal static TransactionFailureResult CreateFailureNexo(MessageHeader requestHeader, NexoReversalRequest reversalRequest, MessageHeader responseHeader, NexoReversalResponse reversalResponse)
		{
			return new TransactionFailureResult.Builder()
				.EcrId(responseHeader.SaleID)
				.TerminalId(responseHeader.POIID)
				.ServiceId(responseHeader.ServiceID)
				.Error(TypeConversionUtil.ToError(reversalResponse.Response.ErrorCondition, responseHeader))
				.AdditionalReason(reversalResponse.Response.AdditionalResponse)
				.TransactionType(TransactionType.Reversal)
				.TerminalTransactionId(ToTransactionIdType(reversalResponse.POIData))
				.AcquirerTransactionId(ToTransactionIdType(reversalResponse._vf_ReversalAcquirerData))
				.OriginalAcquirerTransactionId(ToOriginalTransactionIdType(reversalResponse._vf_ReversalAcquirerData))
				// Optional receipt should be visible even when transaction cancelled etc.
				.Receipts(ToReceipts(reversalResponse.PaymentReceipt))
				.Build();
		}

		/// <summary>
		/// This mirrors the Nexo failure mapping: receipts are read from the response level,
		/// whether or not PaymentResult exists.
		/// </summary>
		internal static TransactionFailureResult CreateFailureGpa(MessageHeader requestHeader, GpaPaymentRequest paymentRequest, MessageHeader responseHeader, GpaPaymentResponse paymentResponse)
		{
			// Failed Gpa payment. The steps are the same as the Nexo failure: the request type is
			// set first, the PaymentResult type overwrites it, and receipts are taken from the
			// response level.
			var tokens = TypeConversionUtil.ToTokens(paymentResponse._vf_Token);

			var builder = new TransactionFailureResult.Builder()
				.EcrId(responseHeader.SaleID)
				.TerminalId(responseHeader.POIID)
				.ServiceId(responseHeader.ServiceID)
				.Error(TypeConversionUtil.ToError(paymentResponse.Response.ErrorCondition, responseHeader))
				.AdditionalReason(paymentResponse.Response.AdditionalResponse)
				.EcrTransactionId(ToTransactionIdType(paymentResponse.SaleData))
				.TerminalTransactionId(ToTransactionIdType(paymentResponse.POIData))
				.AcquirerTransactionId(paymentResponse.PaymentResult == null ? null : ToTransactionIdType(paymentResponse.PaymentResult.PaymentAcquirerData))
				.Tokens(tokens)
				.TokenResponses(TypeConversionUtil.ToTokenResponses(paymentResponse._vf_TokenResponse, tokens));

			// Fallback type from the request; a null PaymentData maps to Purchase.
			if (paymentRequest != null)
			{
				// TransactionType of request should be available
				builder.TransactionType(ToTransactionType(paymentRequest.PaymentData?.PaymentType));
			}

			// Overwrites the request-derived type when the terminal returned a PaymentResult.
			if (paymentResponse.PaymentResult != null)
			{
				// OnlineFlag should be set when present, with default true
				// PaymentInstrumentData eg. anonymized card Pan, when present, for e-Receipt purposes
				builder.TransactionType(ToTransactionType(paymentResponse.PaymentResult?.PaymentType))
					.PaymentInstrumentData(TypeConversionUtil.ToPaymentInstrumentData(paymentResponse.PaymentResult.PaymentInstrumentData))
					.Online(ToOnlineFlag(paymentResponse.PaymentResult.OnlineFlag));
			}

			// Optional receipt should be visible even when transaction cancelled etc.
			builder.Receipts(ToReceipts(paymentResponse.PaymentReceipt));

			return builder.Build();
		}

		/// <summary>
		/// Builds a failure without any terminal response, from the caller's own parameters. The
		/// terminal id and the reason text are supplied separately. No receipts, tokens, terminal
		/// ids or acquirer ids are set, and the type is copied from the parameters as given.
		/// </summary>
		internal static TransactionFailureResult CreateFailure(FailureErrorType errorType, TransactionParameters parameters, string terminalId, string additionalReason)
		{
			return new TransactionFailureResult.Builder()
				.EcrId(parameters.EcrId)
				.TerminalId(terminalId)
				.ServiceId(parameters.ServiceId)
				.Error(errorType)
				.AdditionalReason(additionalReason)
				.TransactionType(parameters.TransactionType)
				.EcrTransactionId(parameters.EcrTransactionId)
				.Build();
		}

		#endregion Failure results
	}
}
