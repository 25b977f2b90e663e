namespace Ixdara.Vim.Api.Listeners
{
    /// <summary>
    /// Common base of the listeners that receive the result of one IVimApi operation.
    /// </summary>
    public interface IResultListener
    {
    }
}
