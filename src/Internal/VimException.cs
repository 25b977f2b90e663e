/*
 * Library exception. The error-type constructor uses the enum value's name as the message, and the
 * cause constructors keep the inner exception.
 */
using System;

namespace Ixdara.Vim.Internal
{
	class VimException : Exception
	{
		public VimException(string message) : base(message)
		{
		}

		internal VimException(Exception cause) : base(cause.Message, cause)
		{
		}

		internal VimException(string message, Exception cause) : base(message, cause)
		{
		}

        internal VimException(VimErrorType errorType) : base(errorType.ToString())
        {
        }
    }
}
