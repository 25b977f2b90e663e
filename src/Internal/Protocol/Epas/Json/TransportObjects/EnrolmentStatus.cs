/*
 * Enrolment outcomes, each paired with a JsonString string; EnrolmentOccurred is 0 and
 * FailedByProvider is 4, so a default-initialised field reads as EnrolmentOccurred.
 */
using System;

namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects
{
    [Serializable]
    internal enum EnrolmentStatus
    {
        [JsonString("enrolmentOccurred")]
        EnrolmentOccurred,

        [JsonString("alreadyEnrolled")]
        AlreadyEnrolled,

        [JsonString("rejectedByCardholder")]
        RejectedByCardholder,

        [JsonString("rejectedByProvider")]
        RejectedByProvider,

        [JsonString("failedByProvider")]
        FailedByProvider
    }
}
