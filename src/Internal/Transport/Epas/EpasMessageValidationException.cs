/*
 * Exception whose message comes from plain text, from an inner exception, or from an error-type
 * value.
 */
using System;

namespace Ixdara.Vim.Internal.Transport.Epas
{
    internal class EpasMessageValidationException : System.Exception
    {		
		public EpasMessageValidationException(String message) : base(message)
		{
		}

		/// <summary>
		/// Reuses the cause's message and keeps the cause as the inner exception.
		/// </summary>
		internal EpasMessageValidationException(System.Exception cause) : base(cause.Message, cause)
		{
		}

		internal EpasMessageValidationException(String message, System.Exception cause) : base(message, cause)
		{
		}

		/// <summary>
		/// The message is the enum value's ToString text, which is the member name for a defined
		/// value.
		/// </summary>
		internal EpasMessageValidationException(EpasMessageErrorType errorType) : base(errorType.ToString())
		{
		}
	}
}
