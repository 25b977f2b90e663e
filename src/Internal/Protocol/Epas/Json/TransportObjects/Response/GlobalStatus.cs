/*
 * Lists the overall status values a response in this namespace can report, numbered from zero in
 * declaration order.
 */
namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Response
{
    #region Usings

    using System.Diagnostics.CodeAnalysis;

    #endregion

    // Ignore Spelling: Epas

    /// <summary>
    /// The GlobalStatus enum.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1028:EnumStorageShouldBeInt32", Justification = "Reviewed. Suppression is OK here.")]
    internal enum GlobalStatus
    {
        /// <summary>
        /// OK is 0, so an unset GlobalStatus reads as OK.
        /// </summary>
        OK,
        Busy,
        Maintenance,
        Unreachable,
    }
}
