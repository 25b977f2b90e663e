/*
 * Builds a reconciliation request in Epas, Nexo or Gpa envelope form from terminal information and
 * ReconciliationParameters. Each entry point makes a Reconciliation-category service-request
 * header, using a new service-type id and the ECR id taken from the parameters. The body holds
 * only the mapped reconciliation type. Unlike the print mappings, an unsupported type is not
 * turned into null; it throws ArgumentException instead.
 */
using Ixdara.Vim.Api.Parameters;
using Ixdara.Vim.Api.TerminalInformation;
using Ixdara.Vim.Internal.Id;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects;
using Ixdara.Vim.Internal.Protocol.Gpa.Json.TransportObjects;
using Ixdara.Vim.Internal.Protocol.Nexo.Json.TransportObjects;

namespace Ixdara.Vim.Internal.Protocol.Creators
{
    internal static class ReconciliationRequestCreator
    {
        private static readonly NLog.Logger logger = NLog.LogManager.GetLogger(typeof(ReconciliationRequestCreator).ToString());

        public static EpasSaleToPOIRequest CreateEpas(
      TerminalInformation terminalInformation, ReconciliationParameters reconciliationParameters)
        {
            // The header is assigned first, so a new service id is drawn even when the type
            // mapping below throws.
            var request = new EpasSaleToPOIRequest
            {
                MessageHeader = CreateMessageHeader(terminalInformation, reconciliationParameters),
                ReconciliationRequest = CreateReconciliationRequest(reconciliationParameters)
            };

            return request;
        }
        public static NexoSaleToPOIRequest CreateNexo(
      TerminalInformation terminalInformation, ReconciliationParameters reconciliationParameters)
        {
            var request = new NexoSaleToPOIRequest
            {
                MessageHeader = CreateMessageHeader(terminalInformation, reconciliationParameters),
                ReconciliationRequest = CreateReconciliationRequest(reconciliationParameters)
            };

            return request;
        }
        public static GpaSaleToPOIRequest CreateGpa(
      TerminalInformation terminalInformation, ReconciliationParameters reconciliationParameters)
        {
            var request = new GpaSaleToPOIRequest
            {
                MessageHeader = CreateMessageHeader(terminalInformation, reconciliationParameters),
                ReconciliationRequest = CreateReconciliationRequest(reconciliationParameters)
            };

            return request;
        }
        /// <summary>
        /// Print requests use a device id and header, but this one uses IdType.Service and a
        /// service-request header. The ECR id is read from the parameters rather than passed
        /// separately.
        /// </summary>
        private static MessageHeader CreateMessageHeader(
      TerminalInformation terminalInformation, ReconciliationParameters reconciliationParameters)
        {

            string serviceId = IdGenerator.NextId(IdType.Service);

      return MessageHeaderCreator.CreateServiceRequest(
        terminalInformation.TerminalId, reconciliationParameters.EcrId,
        serviceId, MessageCategory.Reconciliation);
        }

        private static ReconciliationRequest CreateReconciliationRequest(ReconciliationParameters reconciliationParameters)
        {
            return new ReconciliationRequest
            {
                ReconciliationType = ToReconciliationType(reconciliationParameters.ReconciliationType)
            };
        }

        /// <summary>
        /// Only AcquirerReconciliation and PreviousReconciliation are supported, and each maps to
        /// the Epas value of the same name. The return type is not nullable, so every built request
        /// carries a type.
        /// </summary>
        private static Epas.Json.TransportObjects.ReconciliationType ToReconciliationType(Api.Common.ReconciliationType reconciliationType)
        {
            switch (reconciliationType)
            {
                case Api.Common.ReconciliationType.AcquirerReconciliation:
                    return Epas.Json.TransportObjects.ReconciliationType.AcquirerReconciliation;

                case Api.Common.ReconciliationType.PreviousReconciliation:
                    return Epas.Json.TransportObjects.ReconciliationType.PreviousReconciliation;

                default:
                    // Records the rejected value in the log, then throws ArgumentException, which
                    // aborts building the request.
                    string errorMessage = "Unknown reconciliation type: " + reconciliationType.ToString();
                    logger.Error(errorMessage);
                    throw new System.ArgumentException(errorMessage);
            }
        }
    }
}
