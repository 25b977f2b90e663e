using System;

namespace Ixdara.Vim.Api.Configuration
{
    /// <summary>
    /// Additional information for VIM config builder errors
    /// </summary>
    public class VimConfigException : Exception
    {
        /// <param name="message">error message.</param>
        public VimConfigException(string message) : base(message)
        {
        }

        /// <param name="message">error message.</param>
        /// <param name="cause">a throwable base class throwable variable.</param>
        public VimConfigException(string message, Exception cause) : base(message, cause)
        {
        }
    }
}
