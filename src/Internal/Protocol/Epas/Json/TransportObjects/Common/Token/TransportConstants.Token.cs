/*
 * Transport enums for card tokens, each serialized through an EnumMember value equal to its member
 * name. TransactionRequestCreator maps API values onto Enrolment, TokenRequestedType and
 * TokenRetrievalType. The status, error-condition and result enums describe token outcomes.
 */
using System.Runtime.Serialization;

namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Common.Token
{
    /// <summary>
    /// ToEnrolment produces only these two members, so a new member here is never sent until that
    /// mapper handles it.
    /// </summary>
    internal enum Enrolment
    {
        [EnumMember(Value = "Allowed")]
        Allowed,
        [EnumMember(Value = "Forbidden")]
        Forbidden
    }

    internal enum EnrolmentStatus
    {
        [EnumMember(Value = "EnrolmentOccurred")]
        EnrolmentOccurred,
        [EnumMember(Value = "AlreadyEnrolled")]
        AlreadyEnrolled,
        [EnumMember(Value = "RejectedByCardholder")]
        RejectedByCardholder,
        [EnumMember(Value = "RejectedByProvider")]
        RejectedByProvider,
        [EnumMember(Value = "FailedByProvider")]
        FailedByProvider
    }

    internal enum TokenErrorCondition
    {
        [EnumMember(Value = "NotFound")]
        NotFound,
        [EnumMember(Value = "UnreachableHost")]
        UnreachableHost,
        [EnumMember(Value = "Refusal")]
        Refusal,
        [EnumMember(Value = "NotAllowed")]
        NotAllowed,
        [EnumMember(Value = "MessageFormat")]
        MessageFormat,
        [EnumMember(Value = "RetrievalFailed")]
        RetrievalFailed
    }

    /// <summary>
    /// ToTokenRequestedType throws for any API token type it cannot map onto one of these two
    /// members.
    /// </summary>
    internal enum TokenRequestedType
    {
        [EnumMember(Value = "Transaction")]
        Transaction,
        [EnumMember(Value = "Customer")]
        Customer
    }

    internal enum TokenResult
    {
        [EnumMember(Value = "Success")]
        Success,
        [EnumMember(Value = "Failure")]
        Failure
    }

    /// <summary>
    /// ToTokenRetrievalType throws for any API value it does not map to one of these two, so adding
    /// a member here needs a matching case there.
    /// </summary>
    internal enum TokenRetrievalType
    {
        [EnumMember(Value = "CreateIfNotExisting")]
        CreateIfNotExisting,
        [EnumMember(Value = "RetrieveOnly")]
        RetrieveOnly
    }
}
