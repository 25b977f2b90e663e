/*
 * Builds replies to input requests received from the terminal, with one public method for each
 * kind of answer: text, signature, yes/no confirmation, or failure. Each method first checks that
 * the request carries an InputRequest, and logs and returns null if it does not. It then builds
 * one Response object and passes it, with an optional Input, to CreateSaleToPOIResponse. That
 * method copies the request's header as a response header and mirrors the request's DisplayOutput
 * and InputData into OutputResult and InputResult, so both results share the same Response
 * instance.
 */
using NLog;
using Ixdara.Vim.Api.Common.SignatureCapture;
using Ixdara.Vim.Api.DeviceRequests.Input;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Common;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Request;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Response;
using Ixdara.Vim.Internal.Util;
using ErrorCondition = Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Response.ErrorCondition;
using Response = Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Response.Response;
using Result = Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Response.Result;

namespace Ixdara.Vim.Internal.Protocol.Epas.Creators
{
    static class InputResponseCreator
    {
        private static readonly NLog.Logger logger = LogManager.GetLogger(typeof(InputResponseCreator).ToString());


        /// <summary>
        /// The text is echoed with the request's own InputCommand, so the reply answers whichever
        /// text-type command was asked.
        /// </summary>
        public static SaleToPOIResponse CreateTextResponse(SaleToPOIRequest request, string text)
        {
            if (IsInputRequestNull(request)) return null;

            var response = CreateResponse();
            var input = CreateTextInput(text, request.InputRequest.InputData.InputCommand);

            return CreateSaleToPOIResponse(request, response, input);
        }

        public static SaleToPOIResponse CreateSignatureResponse(SaleToPOIRequest request, Signature signature)
        {
            if (IsInputRequestNull(request)) return null;

            var response = CreateResponse();
            var input = CreateSignatureInput(signature);

            return CreateSaleToPOIResponse(request, response, input);
        }

        public static SaleToPOIResponse CreateConfirmationResponse(SaleToPOIRequest request, ConfirmType confirmType)
        {
            if (IsInputRequestNull(request)) return null;

            var response = CreateResponse();
            var input = CreateConfirmationInput(confirmType);

            return CreateSaleToPOIResponse(request, response, input);
        }

        /// <summary>
        /// Sends no Input at all; only the Response inside the results carries the error condition
        /// and the additional text.
        /// </summary>
        public static SaleToPOIResponse CreateFailureResponse(
            SaleToPOIRequest request,
            ErrorCondition errorCondition,
            string additionalResponse)
        {
            if (IsInputRequestNull(request)) return null;

            var response = CreateResponse(errorCondition, additionalResponse);

            return CreateSaleToPOIResponse(request, response, null);
        }

        /// <summary>
        /// Only the InputRequest part is checked, and every public caller returns null to its own
        /// caller when this is true.
        /// </summary>
        private static bool IsInputRequestNull(SaleToPOIRequest request)
        {
            if (request.InputRequest == null)
            {
                logger.Error("Error creating InputResponse message. InputRequest is null.");
                return true;
            }
            return false;
        }
        /// <summary>
        /// With no errorCondition the result is Success, and ErrorCondition and AdditionalResponse
        /// stay unset. With one, Result is Failure and both fields are filled; for example,
        /// CreateResponse(cond, "text") gives Failure with that condition and "text".
        /// </summary>
        private static Response CreateResponse(ErrorCondition? errorCondition = null, string additionalResponse = null)
        {
            var response = new Response
            {
                Result = errorCondition == null
                    ? Result.Success
                    : Result.Failure
            };

            if (errorCondition != null)
            {
                response.ErrorCondition = errorCondition;
                response.AdditionalResponse = additionalResponse;
            }
            return response;
        }

        private static Input CreateTextInput(string s, InputCommand inputCommand)
        {
            return new Input
            {
                InputCommand = inputCommand,
                TextInput = s
            };
        }

        /// <summary>
        /// The signature is converted by SignatureUtil.ToSignature and tagged with the
        /// SignatureCapture command, regardless of which command the request carried.
        /// </summary>
        private static Input CreateSignatureInput(Signature sign)
        {
            return new Input
            {
                InputCommand = InputCommand.SignatureCapture,
                _vf_Signature = SignatureUtil.ToSignature(sign)
            };
        }

        /// <summary>
        /// ConfirmedFlag is true only for ConfirmType.Yes; every other ConfirmType value is sent as
        /// false.
        /// </summary>
        private static Input CreateConfirmationInput(ConfirmType confirmType)
        {
            return new Input
            {
                InputCommand = InputCommand.GetConfirmation,
                ConfirmedFlag = (confirmType == ConfirmType.Yes)
            };
        }

        private static SaleToPOIResponse CreateSaleToPOIResponse(SaleToPOIRequest request, Response response, Input input)
        {
            return new SaleToPOIResponse
            {
                MessageHeader = request.MessageHeader.CloneAsResponse(),
                InputResponse = CreateInputResponse(request.InputRequest, response, input)
            };
        }

        private static InputResponse CreateInputResponse(InputRequest request, Response response, Input input)
        {
            return new InputResponse
            {
                OutputResult = CreateOutputResult(request.DisplayOutput, response),
                InputResult = CreateInputResult(request.InputData, response, input)
            };
        }

        /// <summary>
        /// No OutputResult is sent when the request asked for no display output; otherwise it
        /// echoes the request's Device and InfoQualify.
        /// </summary>
        private static OutputResult CreateOutputResult(DisplayOutput displayOutput, Response response)
        {
            if (displayOutput == null) return null;

            return new OutputResult
            {
                Device = displayOutput.Device,
                InfoQualify = displayOutput.InfoQualify,
                Response = response
            };
        }

        /// <summary>
        /// Requires the request's InputData to be non-null, since its Device and InfoQualify are
        /// copied without a check.
        /// </summary>
        private static InputResult CreateInputResult(InputData inputData, Response response, Input input)
        {
            return new InputResult
            {
                Device = inputData.Device,
                InfoQualify = inputData.InfoQualify,
                Response = response,
                Input = input
            };
        }
    }
}
