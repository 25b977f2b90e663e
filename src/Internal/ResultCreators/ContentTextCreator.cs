/*
 * Turns an array of transport OutputText entries into one ContentText holding one formatted text
 * per entry, in the same order. Create returns null for a null or empty array. Otherwise
 * ToFormattedTexts maps each entry through ToFormattedText, which appends a newline unless that
 * entry's end-of-line flag is explicitly false.
 */
using System;
using System.Collections.Generic;
using Ixdara.Vim.Api.Common.Content;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects;

namespace Ixdara.Vim.Internal.ResultCreators
{
    internal class ContentTextCreator
    {
        public static ContentText Create(OutputText[] outputText)
        {
            if (outputText == null || outputText.Length == 0)
            {
                return null;
            }
            ContentText.Builder bld = new ContentText.Builder();
            bld.FormattedTexts(
                ToFormattedTexts(outputText));
            return bld.Build();
        }

        private static List<FormattedText> ToFormattedTexts(OutputText[] outputText)
        {
            // The helper repeats Create's guard, so a direct call yields an empty list rather than
            // an exception.
            if (outputText == null || outputText.Length == 0)
            {
                return new List<FormattedText>(0);
            }
            List<FormattedText> ret = new List<FormattedText>(outputText.Length);
            foreach(OutputText ot in outputText)
            {
                ret.Add(ToFormattedText(ot));
            }

            return ret;
        }

        private static FormattedText ToFormattedText(OutputText outText)
        {            
            FormattedText.Builder bld = new FormattedText.Builder();
            string text = outText.Text;
            // A missing flag counts as true. With no flag, text "A" becomes "A" plus
            // Environment.NewLine, and only an explicit false leaves the text unchanged.
            if (outText.EndOfLineFlag == null || 
                outText.EndOfLineFlag.GetValueOrDefault(true))
            {
                text += System.Environment.NewLine;
            }
            bld.Text(text);
            return bld.Build();
        }
    }
}
