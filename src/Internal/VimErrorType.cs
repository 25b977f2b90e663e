namespace Ixdara.Vim.Internal
{
    /// <summary>
    ///  Class defining the type of error
    /// </summary>
    internal enum VimErrorType
    {
        /// <summary>
        /// Message received from controller is empty
        /// </summary>
        EPAS_MESSAGE_EMPTY,

        /// <summary>
        /// Received less number of bytes than expected
        /// </summary>
        EPAS_MESSAGE_SHORT,

        /// <summary>
        /// Received number of bytes exceeds expected number
        /// </summary>
        EPAS_MESSAGE_LONG,

        /// <summary>
        /// The configuration is not available.
        /// </summary>
        VIM_CONFIG_NOT_AVAILABLE
    }
}
