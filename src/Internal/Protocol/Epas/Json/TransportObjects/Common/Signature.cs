/*
 * Models a signature either as an image or as captured points within an area; coordinates and
 * sizes are strings, and SignatureType defaults to ManuallySignedOnCardSlip.
 */
namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Common {
    internal class AreaSize {
        public string X;
        public string Y;
    }
    internal class CapturedSignature {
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
    internal class _vf_Signature
    {
        public SignatureType SignatureType;
        public SignatureImage SignatureImage;
        public CapturedSignature CapturedSignature;
        public bool? SignatureVerified;
    }
}
