/*
 * Sale-side context sent with payment and card acquisition requests. It holds the operator, shift,
 * sale transaction and reference IDs, and the sale terminal data. It also carries token requests
 * and free-form data for the POI, acquirer and issuer.
 */
namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects {
    internal class SaleData {
        public string OperatorID;

        public string OperatorLanguage;
        //Optional

        public string ShiftNumber;
        //Optional

        public TransactionIdentificationType SaleTransactionID;
        //Optional

        public string SaleReferenceID;
        //Optional

        public SaleTerminalData SaleTerminalData;
        //Optional

        public _vf_TokenRequest[] _vf_TokenRequest;
        //Optional

        public string SaleToPOIData;
        //Optional
        public string SaleToAcquirerData;
        //Optional
        public SaleToIssuerData SaleToIssuerData;

        //Optional
    }

    internal class SaleProfile {
        public GenericProfile? GenericProfile;
        //Optional

        public ServiceProfiles[] ServiceProfiles;
    }

    /// <summary>
    /// Terminal data: capabilities, profile, environment, TotalsGroupID, serial number and device
    /// info; the nullable and reference fields are omitted when unset.
    /// </summary>
    internal class SaleTerminalData {
        public SaleCapabilities[] SaleCapabilities;
        public SaleProfile SaleProfile;
        //Optional

        public TerminalEnvironment? TerminalEnvironment;
        //Optional

        public string TotalsGroupID;
        //Optional

        public string _vf_SaleTerminalSerialNumber;
        //Optional

        public _vf_DeviceInfo _vf_DeviceInfo;
    }

    internal class SaleToIssuerData {
        public string StatementReference;
    }
}
