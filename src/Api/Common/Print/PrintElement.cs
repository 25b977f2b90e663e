namespace Ixdara.Vim.Api.Common.Print
{
    /// <summary>
    /// Abstract common to different print elements.
    /// </summary>
    public abstract class PrintElement
    {
        /// <summary>
        /// Base type for receipt print elements; it has no members of its own.
        /// </summary>
        protected PrintElement()
        {
        }
    }
}
