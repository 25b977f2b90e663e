/*
 * Lists two kinds, Hardware as 0 and Logical as 1.
 */
namespace Ixdara.Vim.Internal.TerminalIdentification.Protocol.Json.TransportObjects
{
    #region Usings

    using System.Diagnostics.CodeAnalysis;

    #endregion

    /// <summary>
    /// The type enum
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1028:EnumStorageShouldBeInt32", Justification = "Reviewed. Suppression is OK here.")]
    internal enum Type
    {
        /// <summary>
        /// Inside this namespace the name Type binds to this enum before System.Type.
        /// </summary>
        Hardware,
        Logical,
    }
}
