/*
 * Connection change kinds: connect failed, closed or reestablished.
 */
namespace Ixdara.Vim.Api.Events
{
    public enum ConnectionChangedEventType
    {
        ConnectFailed,
        Closed,
        Reestablished
    }
}
