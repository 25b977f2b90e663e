/*
 * Builds reversal requests in three protocol envelopes: EPAS, Nexo and GPA. All three use the same
 * header, with category Reversal and the service id from the transaction parameters, and the same
 * reversal body. The body carries the amount from the parameters, the reason MerchantCancel, the
 * ECR sale id if one exists, and the terminal's original transaction reference. The GPA envelope
 * reuses the Nexo reversal body type.
 */
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects;
using NexoSaleToPOIRequest = Ixdara.Vim.Internal.Protocol.Nexo.Json.TransportObjects.NexoSaleToPOIRequest;
using NexoReversalRequest = Ixdara.Vim.Internal.Protocol.Nexo.Json.TransportObjects.NexoReversalRequest;


namespace Ixdara.Vim.Internal.Protocol.Creators
{
	internal static class ReversalRequestCreator
	{
		public static EpasSaleToPOIRequest CreateEpas(Api.TerminalInformation.TerminalInformation terminalInformation, Api.Parameters.TransactionParameters transactionParameters)
		{
			return new EpasSaleToPOIRequest
			{
				MessageHeader = CreateMessageHeader(terminalInformation, transactionParameters),
				ReversalRequest = CreateReversalRequestEpas(transactionParameters)
			};
		}

		public static NexoSaleToPOIRequest CreateNexo(Api.TerminalInformation.TerminalInformation terminalInformation, Api.Parameters.TransactionParameters transactionParameters)
		{
			return new NexoSaleToPOIRequest
			{
				MessageHeader = CreateMessageHeader(terminalInformation, transactionParameters),
				ReversalRequest = CreateReversalRequestNexo(transactionParameters)
			};
		}

		public static Ixdara.Vim.Internal.Protocol.Gpa.Json.TransportObjects.GpaSaleToPOIRequest CreateGpa(Api.TerminalInformation.TerminalInformation terminalInformation, Api.Parameters.TransactionParameters transactionParameters)
		{
			return new Ixdara.Vim.Internal.Protocol.Gpa.Json.TransportObjects.GpaSaleToPOIRequest
			{
				MessageHeader = CreateMessageHeader(terminalInformation, transactionParameters),
				ReversalRequest = CreateReversalRequestNexo(transactionParameters)
			};
		}

		private static MessageHeader CreateMessageHeader(Api.TerminalInformation.TerminalInformation terminalInformation,
				Api.Parameters.TransactionParameters transactionParameters)
		{
			// Uses the ServiceId given in the parameters instead of drawing a new one from
			// IdGenerator.
			return MessageHeaderCreator.CreateServiceRequest(
				terminalInformation.TerminalId,
				transactionParameters.EcrId,
				transactionParameters.ServiceId,
				MessageCategory.Reversal);
		}

		private static EpasReversalRequest CreateReversalRequestEpas(Api.Parameters.TransactionParameters transactionParameters)
		{
			return new EpasReversalRequest
			{
				SaleData = CreateSaleData(transactionParameters),
				OriginalPOITransaction = CreateOriginalPOITransaction(transactionParameters),
				ReversedAmount = transactionParameters.Amount,
				ReversalReason = ReversalReason.MerchantCancel
			};
		}

		/// <summary>
		/// Shared by the Nexo and GPA envelopes.
		/// </summary>
		private static NexoReversalRequest CreateReversalRequestNexo(Api.Parameters.TransactionParameters transactionParameters)
		{
			return new NexoReversalRequest
			{
				SaleData = CreateSaleData(transactionParameters),
				OriginalPOITransaction = CreateOriginalPOITransaction(transactionParameters),
				ReversedAmount = transactionParameters.Amount,
				ReversalReason = ReversalReason.MerchantCancel
			};
		}

		private static SaleData CreateSaleData(Api.Parameters.TransactionParameters transactionParameters)
		{
			Api.Common.TransactionId ecrTransactionId = transactionParameters.EcrTransactionId;

			// Without an ECR transaction id the request carries no SaleData at all, not an empty
			// one.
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
				}
			};
		}

		private static OriginalPOITransaction CreateOriginalPOITransaction(Api.Parameters.TransactionParameters transactionParameters)
		{
			// The POI id comes from the transaction parameters' TerminalId, not from the
			// TerminalInformation used for the header.
			return new OriginalPOITransaction
			{
				POITransactionID = CreatePOITransactionID(transactionParameters),
				POIID = transactionParameters.TerminalId
			};
		}

		private static TransactionIdentificationType CreatePOITransactionID(Api.Parameters.TransactionParameters transactionParameters)
		{
			// A missing terminal transaction id leaves POITransactionID null, but
			// OriginalPOITransaction itself is still created.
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
	}
}
