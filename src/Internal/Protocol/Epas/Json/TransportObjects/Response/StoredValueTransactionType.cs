/*
 * Lists the stored value transaction types a response can carry, numbered from zero by position,
 * so Reserve is 0 and Duplicate 5.
 */
namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Response
{
    #region Usings

    using System.Diagnostics.CodeAnalysis;

    #endregion

    /// <summary>
    /// The stored value transaction type enum.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1028:EnumStorageShouldBeInt32", Justification = "Reviewed. Suppression is OK here.")]
    internal enum StoredValueTransactionType
    {
        /// <summary>
        /// Reserve is also the default value of an unset field of this type.
        /// </summary>
        Reserve,
        Activate,
        Load,
        Unload,
        Reverse,
        Duplicate,
    }
}
