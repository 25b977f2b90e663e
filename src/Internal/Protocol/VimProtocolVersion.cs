namespace Ixdara.Vim.Internal.Protocol
{
    /// <summary>
    /// This enum represents the version of the vim protocol supported. Initially all
    /// the supported versions will be listed down here and with the addition of additional
    /// versions, we can add them here.
    /// </summary>
    internal enum VimProtocolVersion
    {
        /// <summary>
        /// Used when the version cannot be determined.
        /// </summary>
        UNKNOWN,
        EPAS_2_0
    }
}
