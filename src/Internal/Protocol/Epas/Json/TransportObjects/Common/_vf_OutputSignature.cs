/*
 * Wraps a single _vf_Signature so signature output can sit inside OutputContent.
 */
namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Common
{
    internal class _vf_OutputSignature
    {
        public _vf_Signature _vf_Signature;
    }
}
