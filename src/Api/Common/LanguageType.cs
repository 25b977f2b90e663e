/*
 * Five languages, with English first and therefore the default value.
 */
namespace Ixdara.Vim.Api.Common
{
    public enum LanguageType
    {
        English,
        Norwegian,
        Swedish,
        Danish,
        Finnish
    }
}
