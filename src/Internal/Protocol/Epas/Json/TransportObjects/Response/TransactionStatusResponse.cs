/*
 * Transaction status body: the result, a reference to the message being asked about, and a
 * RepeatedMessageResponse that replays that earlier response. The replay has its own header and a
 * body that may hold a loyalty, payment, reversal, stored value, card acquisition or card reader
 * APDU response. The loyalty, stored value and APDU response types are defined here with their
 * parts.
 */
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Common;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Request;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Response.Payment;
using static Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Common.Token;

namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Response
{
    internal class CardReaderAPDUResponse
    {
        public Response Response;
        /// <summary>
        /// As byte arrays, Newtonsoft reads and writes these as base64 strings.
        /// </summary>
        public byte[] APDUData;
        public byte[] CardStatusWords;
    }

    internal class LoyaltyResponse
    {
        public Response Response;
        public SaleData SaleData;
        public POIData POIData;
        public LoyaltyResult LoyaltyResult;
    }

    internal class RepeatedMessageResponse
    {
        /// <summary>
        /// This inner header is separate from the outer one. MessageEnvelope.IsValid checks only
        /// the outer header and whether TransactionStatusResponse is present.
        /// </summary>
        public MessageHeader MessageHeader;
        public RepeatedResponseMessageBody RepeatedResponseMessageBody;
    }

    internal class RepeatedResponseMessageBody
    {
        public LoyaltyResponse LoyaltyResponse;
        public PaymentResponse PaymentResponse;
        public ReversalResponse ReversalResponse;
        public StoredValueResponse StoredValueResponse;
        //_vf_ extensions:
        public CardAcquisitionResponse CardAcquisitionResponse;
        /// <summary>
        /// Listed with CardAcquisitionResponse under the extensions comment above.
        /// </summary>
        public CardReaderAPDUResponse CardReaderAPDUResponse;
    }

    internal class StoredValueAccountStatus
    {
        public StoredValueAccountID StoredValueAccountID;
        /// <summary>
        /// Null when absent. When set, it is written as a raw invariant-culture number.
        /// </summary>
        public decimal? CurrentValue;
    }

    internal class StoredValueResponse
    {
        public Response Response;
        public SaleData SaleData;
        public POIData POIData;
        public StoredValueResult StoredValueResult;
    }

    internal class StoredValueResult
    {
        /// <summary>
        /// The stored value operation type, with the product, item amount, currency, account status
        /// and host transaction id.
        /// </summary>
        public StoredValueTransactionType StoredValueTransactionType;
        public string ProductCode;
        public string EanUpc;
        public decimal? ItemAmount;
        public string Currency;
        public StoredValueAccountStatus StoredValueAccountStatus;
        public string HostTransactionID;
    }

    internal class TransactionStatusResponse
    {
        public Response Response;
        /// <summary>
        /// Identifies the earlier message whose status was asked for.
        /// </summary>
        public MessageReference MessageReference;
        public RepeatedMessageResponse RepeatedMessageResponse;
    }
}
