namespace Ixdara.Vim.Api.Common.Credentials
{
    /// <summary>
    /// Abstract common to different credentials.
    /// </summary>
    public abstract class Credentials
    {
        /// <summary>
        /// Base type for credential kinds; it has no members of its own.
        /// </summary>
        protected Credentials()
        {
        }
    }
}
