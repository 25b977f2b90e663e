/*
 * Card events: inserted or removed.
 */
namespace Ixdara.Vim.Api.Events
{
    public enum CardEventType
    {
        CardInserted,
        CardRemoved
    }
}
