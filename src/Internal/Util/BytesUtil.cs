using System;
using System.Text;
using NLog;

namespace Ixdara.Vim.Internal.Util
{
	internal static class BytesUtil
	{
		private static readonly Logger logger = LogManager.GetLogger ("" + typeof(BytesUtil));

		internal static byte[] ConcatenateByteArrays (byte[] a, byte[] b)
		{
			byte[] resultingByteArray;
			// Only one side may be null: when both are null, b.Clone throws a
			// NullReferenceException.
			if (a == null) {
				// Cloning means the result never shares storage with an input, even when one side
				// is null.
				resultingByteArray = (byte[])b.Clone ();
			} else if (b == null) {
				resultingByteArray = (byte[])a.Clone ();
			} else {
				resultingByteArray = new byte[a.Length + b.Length];
				Array.Copy (a, 0, resultingByteArray, 0, a.Length);
				Array.Copy (b, 0, resultingByteArray, a.Length, b.Length);
			}
			return resultingByteArray;
		}

		/**
	 * Method to check that a String can be UTF-8 encoded. If the
	 * <code>input</code> could not be encoded, the failure is logged and
	 * false is returned.
	 * 
	 * @param input
	 *            to check
	 * @return true if encoding was possible, false otherwise
	 */
		internal static bool CanUTF8Encode (String input)
		{
			// The second argument, true, makes invalid input such as a lone surrogate throw
			// instead of being replaced silently, and that exception is what the catch relies on.
			var utf8Enc = new UTF8Encoding (false, true);
			try {
				// A null input throws ArgumentNullException here, which this catch does not
				// handle.
				utf8Enc.GetBytes (input);
			} catch (EncoderFallbackException ex) {
				logger.Error ("Unable to UTF-8 encode {0} at index {1}",
					ex.IsUnknownSurrogate () ? String.Format ("U+{0:X4} U+{1:X4}", 
						Convert.ToUInt16 (ex.CharUnknownHigh),
						Convert.ToUInt16 (ex.CharUnknownLow))
					: String.Format ("U+{0:X4}", Convert.ToUInt16 (ex.CharUnknown)), ex.Index);
				return false;
			}
			return true;
		}

		/**
	 * Method to check if a String can be ASCII encoded. If the parameter
	 * could not be encoded, the failure is logged and false is returned.
	 * 
	 * @param data
	 *            to check
	 * @return true if encoding was possible, false otherwise
	 */
		public static bool CanAsciiEncode (String data)
		{
			if (data == null) {
				return false;
			}

			// The exception fallback makes any character above U+007F throw, so failure shows up
			// as an exception instead of a '?' substitute.
			Encoding asciiEnc = Encoding.GetEncoding ("us-ascii", EncoderFallback.ExceptionFallback, DecoderFallback.ExceptionFallback);
			try {
				asciiEnc.GetBytes (data);
			} catch (EncoderFallbackException ex) {
				logger.Error ("Unable to ASCII encode {0} at index {1}",
					ex.IsUnknownSurrogate () ? String.Format ("U+{0:X4} U+{1:X4}", 
						Convert.ToUInt16 (ex.CharUnknownHigh),
						Convert.ToUInt16 (ex.CharUnknownLow))
					: String.Format ("U+{0:X4}", Convert.ToUInt16 (ex.CharUnknown)), ex.Index);
				return false;
			}
			return true;
		}

		/**
	 * Method to check that the provided string only contains digits and no
	 * other characters.
	 * 
   	 * @param str
   	 * 			the string to check
	 * @return true if the provided string contains only digits and is not null
	 */
		public static bool IsNumeric (String str)
		{
			if (str == null) {
				return false;
			}

			foreach (char c in str) {
				// Char.IsDigit accepts any Unicode decimal digit, not only 0-9. An empty string
				// returns true.
				if (!Char.IsDigit (c)) {
					return false;
				}
			}
			return true;
		}

		public static String ConvertToLogString (String str)
		{
			if (str == null) {
				return null;
			}

			var sb = new StringBuilder (str.Length + 10);
			foreach (char c in str) {
				// Tab, CR and LF are whitespace and are kept; other control characters become hex,
				// for example 0x1B becomes <1B>.
				if (Char.IsControl (c) && !Char.IsWhiteSpace (c)) {
					sb.Append (String.Format ("<{0:X2}>", (int)c));
				} else {
					sb.Append (c);
				}
			}
			return sb.ToString ();
		}

		/**
	 * Replaces all bytes outside the printable ASCII range with hex notation <XX>.
	 * 
	 * @param bytes	The byte array to convert
	 * @return	The converted byte array as a string
	 */
		public static String ConvertBytesToLogString (byte[] bytes)
		{
			if (bytes == null) {
				return null;
			}

			var sb = new StringBuilder (bytes.Length + 20);
			foreach (byte b in bytes) {
				// Bytes 32 to 126 are written as they are; any other byte becomes two hex digits,
				// for example 10 becomes <0A> and 200 becomes <C8>.
				if (b < 32 || b > 126) {
					sb.Append (String.Format ("<{0:X2}>", b));
				} else {
					sb.Append ((char)b);
				}
			}
			return sb.ToString ();
		}

		public static String ConvertUTF8BytesToString (byte[] bytes)
		{
			if (bytes == null) {
				return null;
			}

			return Encoding.UTF8.GetString (bytes, 0, bytes.Length);
		}

		public static byte[] ConvertStringToUTF8Bytes (String text)
		{
			if (text == null) {
				return null;
			}

			return Encoding.UTF8.GetBytes (text);
		}

		public static bool IsEmpty (byte[] bytes)
		{
			return (bytes == null) || (bytes.Length == 0);
		}
	}
}
