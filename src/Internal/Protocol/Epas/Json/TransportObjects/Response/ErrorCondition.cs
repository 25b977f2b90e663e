/*
 * Lists the error conditions a response in this namespace can report. No member has an explicit
 * number, so each one's underlying value is its position counted from zero.
 */
namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Response
{
    #region Usings

    using System.Diagnostics.CodeAnalysis;

    #endregion

    // Ignore Spelling: Epas

    /// <summary>
    /// The ErrorCondition enum.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1028:EnumStorageShouldBeInt32", Justification = "Reviewed. Suppression is OK here.")]
    internal enum ErrorCondition
    {
        /// <summary>
        /// Aborted is 0, so a default or unassigned ErrorCondition reads as Aborted. WrongPIN, at
        /// the end, is 16, and inserting a member shifts every value after it.
        /// </summary>
        Aborted,
        Busy,
        Cancel,
        DeviceOut,
        InsertedCard,
        InProgress,
        LoggedOut,
        MessageFormat,
        NotAllowed,
        NotFound,
        PaymentRestriction,
        Refusal,
        UnavailableDevice,
        UnavailableService,
        InvalidCard,
        UnreachableHost,
        WrongPIN,
    }
}
