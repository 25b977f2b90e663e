/*
 * Maps a transport-level PredefinedContent onto the API's ContentPredefined, returning null for
 * null input and carrying over only the reference id.
 */
using System;
using Ixdara.Vim.Api.Common.Content;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects;

namespace Ixdara.Vim.Internal.ResultCreators
{
    internal class ContentPredefinedCreator
    {
        public static ContentPredefined Create(PredefinedContent predefinedContent)
        {
            if (predefinedContent == null)
            {
                return null;
            }
            ContentPredefined.Builder bld = new ContentPredefined.Builder();
            // Convert.ToInt32 throws when the reference id cannot be represented as an int.
            bld.ReferenceId(
                Convert.ToInt32(predefinedContent.ReferenceID)
                );
            return bld.Build();
        }
    }
}
