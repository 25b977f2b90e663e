/*
 * Adds exception-first Error, Debug and Warn extension methods to an NLog Logger. Each checks that
 * its level is enabled, then passes the message and exception to the matching NLog exception
 * method. The overloads that take arguments build the message with string.Format only after that
 * check, so a disabled level skips the formatting work.
 */
using System;
using NLog;

namespace Ixdara.Vim.CompactFramework.Helpers
{
    /// <summary>
    /// Extensions to make NLog logging easier with formatted strings
    /// </summary>
    static class NLogHelper
    {
        /// <summary>
        /// The message is passed on unformatted, so any braces in it are logged as literal text.
        /// </summary>
        public static void Error(this Logger logger, Exception exception, string message)
        {
            if (logger.IsErrorEnabled)
            {
                logger.ErrorException(message, exception);
            }
        }

        public static void Error(this Logger logger, Exception exception, string message, params object[] args)
        {
            if (logger.IsErrorEnabled)
            {
                // For example, message "Retry {0} failed" with args {3} logs "Retry 3 failed". A
                // placeholder index past the end of args makes string.Format throw a
                // FormatException.
                logger.ErrorException(string.Format(message, args), exception);
            }
        }

        public static void Debug(this Logger logger, Exception exception, string message)
        {
            if (logger.IsDebugEnabled)
            {
                logger.DebugException(message, exception);
            }
        }

        public static void Debug(this Logger logger, Exception exception, string message, params object[] args)
        {
            if (logger.IsDebugEnabled)
            {
                logger.DebugException(string.Format(message, args), exception);
            }
        }

        public static void Warn(this Logger logger, Exception exception, string message)
        {
            if (logger.IsWarnEnabled)
            {
                logger.WarnException(message, exception);
            }
        }

        public static void Warn(this Logger logger, Exception exception, string message, params object[] args)
        {
            if (logger.IsWarnEnabled)
            {
                logger.WarnException(string.Format(message, args), exception);
            }
        }
    }
}
