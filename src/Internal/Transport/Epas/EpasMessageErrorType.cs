/*
 * Classifies a rejected EPAS message as empty, too short or too long.
 */
namespace Ixdara.Vim.Internal.Transport.Epas
{
    enum EpasMessageErrorType
    {
        EPAS_MESSAGE_EMPTY = 0,
        EPAS_MESSAGE_SHORT = 1,
        EPAS_MESSAGE_LONG = 2
    }
}
