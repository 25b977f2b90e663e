/*
 * Lists the error conditions for terminal identification as a separate type from the one of the
 * same name in the Epas response namespace.
 */
namespace Ixdara.Vim.Internal.TerminalIdentification.Protocol.Json.TransportObjects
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
        /// The numbers differ between the two: here MessageFormat is 0, while the other enum gives
        /// it 7.
        /// </summary>
        MessageFormat,
        UnavailableService,
        Refusal,
    }
}
