/*
 * Exposes the library type name and its version, which is the first three parts of the assembly
 * version, both read from BuildGeneratedConfig.
 */
using Ixdara.Vim.Internal.Global;

namespace Ixdara.Vim.Api
{
    public static class VimInfo
    {
        public static string VimType
        {
            get
            {
                return BuildGeneratedConfig.VimType;
            }
        }

        public static string VimVersion
        {
            get
            {
                return BuildGeneratedConfig.VimVersion;
            }
        }
    }

}
