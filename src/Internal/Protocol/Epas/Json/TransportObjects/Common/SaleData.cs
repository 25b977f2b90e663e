/*
 * Describes the sale side of a transaction. SaleData holds operator, shift and transaction
 * identifiers, optional token requests and free-text data for the POI, acquirer and issuer. It
 * also nests SaleTerminalData, which carries capabilities, a profile, a terminal environment and
 * device information.
 */
namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Common {
    using Token;
    internal class SaleData {
        public string OperatorID;
        public string OperatorLanguage;
        public string ShiftNumber;
        public TransactionIdentificationType SaleTransactionID;
        public string SaleReferenceID;
        public SaleTerminalData SaleTerminalData;

        public _vf_TokenRequest[] _vf_TokenRequest;

        public string SaleToPOIData;
        public string SaleToAcquirerData;
        public SaleToIssuerData SaleToIssuerData;
    }
    internal class SaleProfile
    {
        public GenericProfile? GenericProfile;
        public ServiceProfiles[] ServiceProfiles;
    }
    internal class SaleTerminalData
    {
        public SaleCapabilities[] SaleCapabilities;
        public SaleProfile SaleProfile;
        public TerminalEnvironment? TerminalEnvironment;
        public string TotalsGroupID;
        public string _vf_SaleTerminalSerialNumber;
        /// <summary>
        /// Reached as DeviceInfo._vf_DeviceInfo, a child namespace of this one, since no using
        /// directive imports it.
        /// </summary>
        public DeviceInfo._vf_DeviceInfo _vf_DeviceInfo;
    }
    internal class SaleToIssuerData {
        public string StatementReference;
    }

}
