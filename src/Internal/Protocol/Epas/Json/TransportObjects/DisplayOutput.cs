/*
 * Output sent to a device: the device and info qualifier, timing and response flags, and the
 * content itself. That content is predefined references, text segments, XHTML, a barcode or a
 * signature, as OutputFormat selects.
 */
namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects {
    internal class DisplayOutput {
        public bool? ResponseRequiredFlag;
        public int? MinimumDisplayTime;
        public Device Device;
        public InfoQualify InfoQualify;
        public OutputContent OutputContent;
        /// <summary>
        /// OutputSignature is a plain string, separate from the _vf_OutputSignature object inside
        /// OutputContent.
        /// </summary>
        public string OutputSignature;
    }

    internal class OutputContent {
        public OutputFormat OutputFormat;
        public PredefinedContent PredefinedContent;

        // Required when Output Format in PredefinedContent
        public OutputText[] OutputText;

        // Required when Output Format is XHTML
        public string OutputXHTML;
            
        // Required when Output Format is Barcode
        public OutputBarcode OutputBarcode;
        public _vf_OutputSignature _vf_OutputSignature;
    }

    /// <summary>
    /// One text segment with optional position and styling. Every field except Text is nullable, so
    /// unset styling is omitted from the JSON and nothing is sent as a default.
    /// </summary>
    internal class OutputText {
        public string Text;
        public int? CharacterSet;
        public string Font;
        public int? StartRow;
        public int? StartColumn;
        public Color? Color;
        public CharacterWidth? CharacterWidth;
        public CharacterHeight? CharacterHeight;
        public CharacterStyle? CharacterStyle;
        public Alignment? Alignment;
        public bool? EndOfLineFlag;
    }

    internal class PredefinedContent {
        public string ReferenceID;
        public string Language;
    }

    internal class _vf_OutputSignature {
        public _vf_Signature _vf_Signature;
    }
}
