using System;
using System.Collections.Generic;
using System.Text;

namespace Ixdara.Vim.CompactFramework.Helpers
{
    static class StringHelper
    {
        /// <summary>
        /// Treats null, empty and all-whitespace strings alike; an empty string skips the loop and
        /// returns true.
        /// </summary>
        internal static bool IsNullOrWhiteSpace(string value)
        {
            if (value == null) return true;

            for (int i = 0; i < value.Length; i++)
            {
                if (!char.IsWhiteSpace(value[i])) return false;
            }
            return true;
        }
        
        /// <summary>
        /// Concatenates the elements of a specified Object array.
        /// </summary>
        /// <typeparam name="T">The type of the members of values.</typeparam>
        /// <param name="separator">The string to use as a separator. separator is included in the returned string only if value has more than one element.</param>
        /// <param name="values">A collection that contains the elements to concatenate.</param>
        /// <returns>A string that consists of the elements of value delimited by the separator string. -or- String.Empty if value is empty.</returns>
        internal static string Join<T>(string separator, IEnumerable<T> values)
        {
            // Only values is required; a null separator is treated as empty rather than rejected.
            if (values == null) throw new ArgumentNullException("values");
            if (separator == null) separator = string.Empty;

            using (IEnumerator<T> enumerator = values.GetEnumerator())
            {
                // An empty sequence yields an empty string with no StringBuilder allocated.
                if (!enumerator.MoveNext()) return string.Empty;

                var result = new StringBuilder();
                // A null element or a null ToString result contributes nothing, but its separator
                // is still written, so [a, null, b] with "," gives "a,,b".
                if (enumerator.Current != null)
                {
                    var joinItem = enumerator.Current.ToString();
                    if (joinItem != null)
                    {
                        result.Append(joinItem);
                    }
                }

                // Separator goes before each later element, so it appears only between elements,
                // never trailing.
                while (enumerator.MoveNext())
                {
                    result.Append(separator);
                    if (enumerator.Current != null)
                    {
                        var joinItem = enumerator.Current.ToString();
                        if (joinItem != null)
                        {
                            result.Append(joinItem);
                        }
                    }
                }

                return result.ToString();
            }
        }
    }
}
