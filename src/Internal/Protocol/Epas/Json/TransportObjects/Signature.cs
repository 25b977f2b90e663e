/*
 * Signature data: a signature type with either an image or raw points within an area, plus a
 * nullable verified flag. The image is given as data and format strings. Points and area sizes are
 * stored as strings.
 */
namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects {
    internal class AreaSize {
        public string X;
        public string Y;
    }

    internal class RawSignature {
        public AreaSize AreaSize;
        public SignaturePoint[] SignaturePoint;
    }

    internal class SignatureImage {
        public string ImageData;
        public string ImageFormat;
    }

    internal class SignaturePoint {
        public string X;
        public string Y;
    }

    internal class _vf_Signature {
        public SignatureType SignatureType;
        public SignatureImage SignatureImage; //Optional
        public RawSignature RawSignature; //Optional
        public bool? SignatureVerified;//Optional
    }
}
