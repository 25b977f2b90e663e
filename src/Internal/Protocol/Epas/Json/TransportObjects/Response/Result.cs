/*
 * Lists the outcomes a response in this namespace can report, numbered 0 to 2 in declaration
 * order.
 */
namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Response
{
    #region Usings

    using System.Diagnostics.CodeAnalysis;

    #endregion

    /// <summary>
    /// The result enum.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1028:EnumStorageShouldBeInt32", Justification = "Reviewed. Suppression is OK here.")]
    internal enum Result
    {
        /// <summary>
        /// Success is 0, so an unassigned Result reads as Success.
        /// </summary>
        Success,
        Failure,
        Partial,
    }
}
