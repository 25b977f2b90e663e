/*
 * Converts a protocol DisplayOutput received from the terminal into the API's DisplayOutput. It
 * uses the API builders and runs the device, format and content parts through separate mappers. A
 * null input gives null, while an unsupported device or format throws.
 */
using NLog;
using System;
using Ixdara.Vim.Api.Common;
using Ixdara.Vim.Api.DeviceRequests.Display;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Common;
using Ixdara.Vim.Internal.Util;
using DisplayOutput = Ixdara.Vim.Api.DeviceRequests.Display.DisplayOutput;

namespace Ixdara.Vim.Internal.Protocol.Epas.Creators {
    internal static class DisplayCreator {
        private static readonly Logger logger = LogManager.GetLogger(typeof (DisplayCreator).ToString());

        /// <summary>
        /// A null transport object is passed through as null. A non-null one must have
        /// OutputContent set, because ToContent reads its fields directly.
        /// </summary>
        public static DisplayOutput Create(Json.TransportObjects.Common.DisplayOutput displayOutput) {
            if (displayOutput == null) {
                return null;
            }

            var displayOutputBuilder = new DisplayOutput.Builder();
            displayOutputBuilder.DeviceType(ToDeviceType(displayOutput.Device));
            displayOutputBuilder.Content(ToContent(displayOutput.OutputContent));
            return displayOutputBuilder.Build();
        }

        /// <summary>
        /// The predefined content, text and signature are all handed to their converters whatever
        /// the format is. The builder therefore receives every part, and only the format tells
        /// which part applies.
        /// </summary>
        private static DisplayContent ToContent(OutputContent outputContent) {
            var displayContentBuilder = new DisplayContent.Builder();
            displayContentBuilder.Format(ToFormat(outputContent.OutputFormat));
            displayContentBuilder.Predefined(TypeConversionUtil.ToContentPredefined(outputContent.PredefinedContent));
            displayContentBuilder.Text(TypeConversionUtil.ToContentText(outputContent.OutputText));
            displayContentBuilder.Signature(SignatureUtil.ToSignature(outputContent._vf_OutputSignature));
            return displayContentBuilder.Build();
        }

        /// <summary>
        /// The protocol's MessageRef format corresponds to predefined content on the API side. Any
        /// format other than the three handled ones throws.
        /// </summary>
        private static DisplayFormatType ToFormat(OutputFormat outputFormat) {
            switch (outputFormat) {
                case OutputFormat.Text:
                    return DisplayFormatType.Text;
                case OutputFormat.MessageRef:
                    return DisplayFormatType.Predefined;
                case OutputFormat.Signature:
                    return DisplayFormatType.Signature;
                default:
                    var error = "Unsupported OutputFormat for DisplayOutput content: " + outputFormat.ToString();
                    logger.Error(error);
                    throw new ArgumentException(error);
            }
        }

        /// <summary>
        /// Only the cashier and customer displays are valid targets for a display output. Any other
        /// device throws ArgumentException.
        /// </summary>
        private static DeviceType ToDeviceType(Json.TransportObjects.Common.Device device) {
            switch (device) {
                case Json.TransportObjects.Common.Device.CashierDisplay:
                    return DeviceType.CashierDisplay;
                case Json.TransportObjects.Common.Device.CustomerDisplay:
                    return DeviceType.CustomerDisplay;
                default:
                    string error = "Illegal device for DisplayOutput content: " + device.ToString();
                    logger.Error(error);
                    throw new ArgumentException(error);
            }
        }
    }
}
