/*
 * Converts signatures in both directions between the API Signature type and the JSON transport
 * objects. Reading, the image is decoded from Base64 and the area and points are parsed from
 * hexadecimal strings. Writing, the reverse encodings are applied and the signature type is chosen
 * by whether image data exists. Each helper returns null when its source part is missing, so any
 * part of a result may be absent.
 */
using System;
using Ixdara.Vim.Api.Common.SignatureCapture;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects;
using _vf_OutputSignature = Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects._vf_OutputSignature;

namespace Ixdara.Vim.Internal.Util
{
    internal static class SignatureUtil
    {
        /// <summary>
        /// Returns null when either the wrapper or its inner signature is absent. The image,
        /// format, area and points are converted separately, so a missing part only leaves that
        /// builder field null.
        /// </summary>
        public static Signature ToSignature(_vf_OutputSignature sign)
        {
            if(sign == null || sign._vf_Signature == null)
            {
                return null;
            }
            return new Signature.Builder()
                .ImageData(ToImageData(sign._vf_Signature.SignatureImage))
                .ImageFormat(ToImageFormatType(sign._vf_Signature.SignatureImage))
                .Area(ToArea(sign._vf_Signature.RawSignature))
                .Points(ToPoints(sign._vf_Signature.RawSignature))
                .Build();
        }

        private static byte[] ToImageData(SignatureImage signatureImage)
        {
            if(signatureImage == null || signatureImage.ImageData == null)
            {
                return null;
            }
            // Invalid Base64 text makes Convert throw a FormatException.
            return Convert.FromBase64String(signatureImage.ImageData);
        }

        private static ImageFormatType? ToImageFormatType(SignatureImage signatureImage)
        {
            if(signatureImage == null || signatureImage.ImageFormat == null)
            {
                return null;
            }
            // The match ignores case under the current culture, so "PNG", "png" and the "Png" that
            // ToImageFormat writes all map to PNG; any other format string gives null.
            if(signatureImage.ImageFormat.Equals("PNG", StringComparison.CurrentCultureIgnoreCase))
            {
                return ImageFormatType.PNG;
            }
            return null;
        }

        private static SignatureArea ToArea(RawSignature rawSignature)
        {
            if(rawSignature == null || rawSignature.AreaSize == null)
            {
                return null;
            }
            // The width and height arrive as hex strings, for example "1F4" gives 500.
            int x = ToInt(rawSignature.AreaSize.X);
            int y = ToInt(rawSignature.AreaSize.Y);
            return new SignatureArea(x, y);
        }

        private static SignaturePt[] ToPoints(RawSignature rawSignature)
        {
            if(rawSignature == null || rawSignature.SignaturePoint == null)
            {
                return null;
            }

            // The array is sized from the input, and the points keep their input order.
            var points = new SignaturePt[rawSignature.SignaturePoint.Length];
            int i = 0;
            foreach (var point in rawSignature.SignaturePoint)
            {
                points[i++] = new SignaturePt(ToInt(point.X), ToInt(point.Y));
            }
            return points;
        }

        /// <summary>
        /// This extension overload converts in the opposite direction. It copies the verified flag
        /// as is and builds each transport part independently.
        /// </summary>
        public static _vf_Signature ToSignature(this Signature sign)
        {
            if(sign == null)
            {
                return null;
            }
            return new _vf_Signature
            {
                SignatureType = SignType(sign),
                SignatureImage = CreateSignatureImage(sign),
                RawSignature = CreateRawSignature(sign),
                SignatureVerified = sign.Verified
            };
        }

        /// <summary>
        /// Image data takes priority. A signature with both image and points is typed as an image,
        /// and one without image data is typed as points even when Points is null.
        /// </summary>
        private static SignatureType SignType(Signature sign)
        {
            if(sign.ImageData != null)
            {
                return SignatureType.SignatureImage;
            }
            return SignatureType.SignaturePoints;
        }

        private static RawSignature CreateRawSignature(Signature sign)
        {
            // Points and area are only sent together; if either is missing, no raw signature is
            // produced.
            if(sign.Points == null || sign.Area == null)
            {
                return null;
            }
            return new RawSignature
            {
                AreaSize = ToAreaSize(sign.Area),
                SignaturePoint = ToPoints(sign.Points)
            };
        }

        private static AreaSize ToAreaSize(SignatureArea area)
        {
            if(area == null)
            {
                return null;
            }
            return new AreaSize
            {
                X = ToHexString(area.X),
                Y = ToHexString(area.Y)
            };
        }

        private static SignaturePoint[] ToPoints(SignaturePt[] points)
        {
            if(points == null)
            {
                return null;
            }
            var result = new SignaturePoint[points.Length];
            int i = 0;
            foreach (var point in points)
            {
                result[i++] = ToPoint(point);
            }
            return result;
        }

        private static SignaturePoint ToPoint(SignaturePt point)
        {
            return new SignaturePoint
            {
                X = ToHexString(point.X),
                Y = ToHexString(point.Y)
            };
        }

        private static string ToHexString(int value)
        {
            // A negative coordinate is written as its magnitude, so -10 and 10 both become "A".
            value = Math.Abs(value);
            if(value == int.MaxValue)
            {
                return "FFFF";
            }
            // The "X" format gives uppercase hex with no prefix or padding, for example 255
            // becomes "FF".
            return value.ToString("X");
        }

        private static int ToInt(string hex)
        {
            // Parses base 16, so "FF" gives 255; a string with non-hex characters makes Convert
            // throw a FormatException.
            return System.Convert.ToInt32(hex, 16);
        }

        private static SignatureImage CreateSignatureImage(Signature sign)
        {
            // No image data means no image object, which matches the points type that SignType
            // picks in that case.
            if(sign.ImageData == null)
            {
                return null;
            }
            return new SignatureImage
            {
                ImageFormat = sign.ImageFormat.HasValue ? ToImageFormat(sign.ImageFormat.Value) : null,
                ImageData = ToBase64(sign.ImageData)
            };
        }

        private static string ToImageFormat(ImageFormatType imageFormat)
        {
            switch(imageFormat)
            {
                case ImageFormatType.PNG:
                    return "Png";
                default:
                    return null;
            }
        }

        private static string ToBase64(byte[] imageData)
        {
            if(imageData == null)
            {
                return null;
            }
            return Convert.ToBase64String(imageData);
        }
    }
}
