/*
 * Transport enums used in request objects, covering document kinds, input commands, reconciliation
 * types, response modes, reversal reasons, enabled services and transaction actions. A second
 * namespace in the file holds the account type for balance inquiries. Serialized strings come from
 * the EnumMember values.
 */
using System.Runtime.Serialization;

namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Request
{
    /// <summary>
    /// Names the document a print targets, from the sale, cashier and customer receipts to
    /// documents, vouchers and the journal.
    /// </summary>
    internal enum DocumentQualifier
    {
        [EnumMember(Value = "SaleReceipt")]
        SaleReceipt,
        [EnumMember(Value = "CashierReceipt")]
        CashierReceipt,
        [EnumMember(Value = "CustomerReceipt")]
        CustomerReceipt,
        [EnumMember(Value = "Document")]
        Document,
        [EnumMember(Value = "Voucher")]
        Voucher,
        [EnumMember(Value = "Journal")]
        Journal
    }

    /// <summary>
    /// Twelve input commands, ranging from a single key press or confirmation to text, digits,
    /// passwords, barcode and signature capture.
    /// </summary>
    internal enum InputCommand
    {
        [EnumMember(Value = "GetAnyKey")]
        GetAnyKey,
        [EnumMember(Value = "GetConfirmation")]
        GetConfirmation,
        [EnumMember(Value = "SiteManager")]
        SiteManager,
        [EnumMember(Value = "TextString")]
        TextString,
        [EnumMember(Value = "DigitString")]
        DigitString,
        [EnumMember(Value = "DecimalString")]
        DecimalString,
        [EnumMember(Value = "GetFunctionKey")]
        GetFunctionKey,
        [EnumMember(Value = "GetMenuEntry")]
        GetMenuEntry,
        [EnumMember(Value = "Password")]
        Password,
        [EnumMember(Value = "Email")]
        Email,
        [EnumMember(Value = "Barcode")]
        Barcode,
        [EnumMember(Value = "SignatureCapture")]
        SignatureCapture
    }

    /// <summary>
    /// Four reconciliation kinds, on the sale side and with the acquirer.
    /// </summary>
    internal enum ReconciliationType
    {
        [EnumMember(Value = "SaleReconciliation")]
        SaleReconciliation,
        [EnumMember(Value = "AcquirerSynchronisation")]
        AcquirerSynchronisation,
        [EnumMember(Value = "AcquirerReconciliation")]
        AcquirerReconciliation,
        [EnumMember(Value = "PreviousReconciliation")]
        PreviousReconciliation
    }

    /// <summary>
    /// Sets when a response is expected: not at all, at once, or at the end of printing.
    /// </summary>
    internal enum ResponseMode
    {
        [EnumMember(Value = "NotRequired")]
        NotRequired,
        [EnumMember(Value = "Immediate")]
        Immediate,
        [EnumMember(Value = "PrintEnd")]
        PrintEnd
    }

    /// <summary>
    /// TransactionRequestCreator always sends MerchantCancel. The Unable2Compl string is
    /// abbreviated and must be sent exactly as written.
    /// </summary>
    internal enum ReversalReason
    {
        [EnumMember(Value = "CustCancel")]
        CustCancel,
        [EnumMember(Value = "MerchantCancel")]
        MerchantCancel,
        [EnumMember(Value = "Malfunction")]
        Malfunction,
        [EnumMember(Value = "Unable2Compl")]
        Unable2Compl
    }

    /// <summary>
    /// Services that can be enabled: card acquisition, payment and loyalty.
    /// </summary>
    internal enum ServicesEnabled
    {
        [EnumMember(Value = "CardAcquisition")]
        CardAcquisition,
        [EnumMember(Value = "Payment")]
        Payment,
        [EnumMember(Value = "Loyalty")]
        Loyalty
    }    

    /// <summary>
    /// Either starts or aborts a transaction.
    /// </summary>
    internal enum TransactionAction
    {
        [EnumMember(Value = "StartTransaction")]
        StartTransaction,
        [EnumMember(Value = "AbortTransaction")]
        AbortTransaction
    }
}

namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Request.BalanceInquiry
{
    /// <summary>
    /// Lives in its own BalanceInquiry namespace, so it must be imported separately from the other
    /// request enums. Default is the first member and so the default value.
    /// </summary>
    internal enum AccountType
    { 
        [EnumMember(Value = "Default")]
        Default,
        [EnumMember(Value = "Savings")]
        Savings,
        [EnumMember(Value = "Checking")]
        Checking,
        [EnumMember(Value = "CreditCard")]
        CreditCard,
        [EnumMember(Value = "Universal")]   
        Universal,
        [EnumMember(Value = "Investment")]
        Investment,
        [EnumMember(Value = "CardTotals")]
        CardTotals,
        [EnumMember(Value = "EpurseCard")]
        EpurseCard
    }
}
