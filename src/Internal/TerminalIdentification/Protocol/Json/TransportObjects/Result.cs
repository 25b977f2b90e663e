/*
 * Lists terminal identification outcomes, with Success as 0 and Failure as 1, and has no Partial
 * member.
 */
namespace Ixdara.Vim.Internal.TerminalIdentification.Protocol.Json.TransportObjects
{
    #region Usings

    using System.Diagnostics.CodeAnalysis;

    #endregion

    /// <summary>
    /// The result enum
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1028:EnumStorageShouldBeInt32", Justification = "Reviewed. Suppression is OK here.")]
    internal enum Result
    {
        Success,
        Failure,
    }
}
