using System;

namespace Ixdara.Vim.Internal
{
    /// <summary>
    /// The string that stands for an enum member on the wire.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    internal class JsonStringAttribute : Attribute
    {
        public string Value { get; private set; }

        public JsonStringAttribute(string value)
        {
            Value = value;
        }
    }
}
