/*
 * Builds transaction status requests in EPAS, Nexo and GPA envelopes. Each request gets a fresh
 * service id from IdGenerator for its own header. The body holds a message reference that points
 * at an earlier request, using that request's service id and its category. The category is
 * Payment, Reversal, or left unset.
 */
using Ixdara.Vim.Internal.Id;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects;
using NexoSaleToPOIRequest = Ixdara.Vim.Internal.Protocol.Nexo.Json.TransportObjects.NexoSaleToPOIRequest;

namespace Ixdara.Vim.Internal.Protocol.Creators
{
	internal static class TransactionStatusRequestCreator
	{
		public static EpasSaleToPOIRequest CreateEpas(Api.TerminalInformation.TerminalInformation terminalInformation, Api.Parameters.TransactionStatusParameters transactionStatusParameters)
		{
			return new EpasSaleToPOIRequest
			{
				MessageHeader = CreateMessageHeader(terminalInformation, transactionStatusParameters),
				TransactionStatusRequest = CreateTransactionStatusRequest(transactionStatusParameters)
			};
		}

		public static NexoSaleToPOIRequest CreateNexo(Api.TerminalInformation.TerminalInformation terminalInformation, Api.Parameters.TransactionStatusParameters transactionStatusParameters)
		{
			return new NexoSaleToPOIRequest
			{
				MessageHeader = CreateMessageHeader(terminalInformation, transactionStatusParameters),
				TransactionStatusRequest = CreateTransactionStatusRequest(transactionStatusParameters)
			};
		}

		public static Ixdara.Vim.Internal.Protocol.Gpa.Json.TransportObjects.GpaSaleToPOIRequest CreateGpa(Api.TerminalInformation.TerminalInformation terminalInformation, Api.Parameters.TransactionStatusParameters transactionStatusParameters)
		{
			return new Ixdara.Vim.Internal.Protocol.Gpa.Json.TransportObjects.GpaSaleToPOIRequest
			{
				MessageHeader = CreateMessageHeader(terminalInformation, transactionStatusParameters),
				TransactionStatusRequest = CreateTransactionStatusRequest(transactionStatusParameters)
			};
		}

		private static MessageHeader CreateMessageHeader(Api.TerminalInformation.TerminalInformation terminalInformation, Api.Parameters.TransactionStatusParameters transactionStatusParameters)
		{
			// Each call advances the shared service-id counter, so two status requests never reuse
			// an id until the counter wraps.
			string serviceId = IdGenerator.NextId(IdType.Service);

			return MessageHeaderCreator.CreateServiceRequest(
				terminalInformation.TerminalId,
				transactionStatusParameters.EcrId,
				serviceId,
				MessageCategory.TransactionStatus);
		}

		private static TransactionStatusRequest CreateTransactionStatusRequest(Api.Parameters.TransactionStatusParameters parameters)
		{
			return new TransactionStatusRequest
			{
				MessageReference = CreateMessageReference(parameters)
			};
		}

		private static MessageReference CreateMessageReference(Api.Parameters.TransactionStatusParameters parameters)
		{
			// ReferenceServiceId names the earlier message being queried, not this request's own
			// service id.
			return new MessageReference
			{
				ServiceID = parameters.ReferenceServiceId,
				MessageCategory = ToMessageCategory(parameters.TransactionStatusType)
			};
		}

		/// <summary>
		/// Maps Payment and Reversal to their message categories. A null status type, or any other
		/// value, gives null and leaves the reference category unset.
		/// </summary>
		private static MessageCategory? ToMessageCategory(Api.Common.TransactionStatusType? statusType)
		{
			if (statusType != null)
			{
				switch (statusType)
				{
					case Api.Common.TransactionStatusType.Payment:
						return MessageCategory.Payment;
					case Api.Common.TransactionStatusType.Reversal:
						return MessageCategory.Reversal;
				}
			}

			return null;
		}
	}
}
