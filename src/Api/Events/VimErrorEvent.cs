using System;

namespace Ixdara.Vim.Api.Events
{
    /// <summary>
    /// Event informing that something failed in an "unexpected" way.
    /// </summary>
    public class VimErrorEvent
    {
        private readonly string errorMessage;
        /// <summary>
        /// Gets the message of the error that occurred.
        /// </summary>
        public string ErrorMessage
        {
            get { return this.errorMessage; }
        }

        /// <summary>
        /// May be null when the error has no underlying exception; ToString guards for that.
        /// </summary>
        private readonly Exception exception;

        /// <summary>
        /// Gets the exception that was thrown.
        /// </summary>
        public Exception Exception
        {
            get { return this.exception; }
        }

        /// <param name="errorMessage">the error message.</param>
        /// <param name="exception">the exception.</param>
        public VimErrorEvent(string errorMessage, Exception exception)
        {
            this.errorMessage = errorMessage;
            this.exception = exception;
        }

        public override string ToString()
        {
            return "VimErrorEvent{" +
                    "errorMessage='" + this.errorMessage + '\'' +
                    ", exception=" + this.exception?.ToString() +
                    '}';
        }
    }
}
