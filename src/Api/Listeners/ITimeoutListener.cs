/*
 * Single timeout callback that receives a TimeoutReason.
 */
using Ixdara.Vim.Api.Common;

namespace Ixdara.Vim.Api.Listeners
{
    public interface ITimeoutListener
    {
        void OnTimeout(TimeoutReason reason);
    }
}
