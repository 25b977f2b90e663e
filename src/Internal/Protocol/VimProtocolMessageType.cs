namespace Ixdara.Vim.Internal.Protocol
{
    /// <summary>
    /// This class list the various protocol message types as defined in Epas .
    /// </summary>
    internal enum VimProtocolMessageType
    {
        /// <summary>
        /// Each type has its own timer in VimEpasProtocolTimer.
        /// </summary>
        Device,
        Service
    }
}
