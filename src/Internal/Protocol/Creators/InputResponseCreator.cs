/*
 * Builds the reply to a terminal input request, for three message families: Epas, Nexo and Gpa.
 * Each public builder first rejects a null request by logging and returning null. It then makes
 * one Response marked success or failure and, unless it is reporting a failure, an Input payload
 * holding text, a signature or a yes/no confirmation. It wraps both in an InputResponse under a
 * header taken from the request header. The three families share the same inner transport types
 * through the aliases below, so only the outer envelope class differs between them. The class
 * holds no state except its logger.
 */
using NLog;
using Ixdara.Vim.Api.Common.SignatureCapture;
using Ixdara.Vim.Api.DeviceRequests.Input;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects;
using Ixdara.Vim.Internal.Protocol.Gpa.Json.TransportObjects;
using Ixdara.Vim.Internal.Protocol.Nexo.Json.TransportObjects;
using Ixdara.Vim.Internal.Util;
using DisplayOutput = Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.DisplayOutput;
using EpasSaleToPOIResponse = Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.EpasSaleToPOIResponse;
using GpaSaleToPOIResponse = Ixdara.Vim.Internal.Protocol.Gpa.Json.TransportObjects.GpaSaleToPOIResponse;
using Input = Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Input;
using InputData = Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.InputData;
using InputRequest = Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.InputRequest;
using InputResponse = Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.InputResponse;
using InputResult = Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.InputResult;
using MessageHeader = Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.MessageHeader;
using NexoSaleToPOIResponse = Ixdara.Vim.Internal.Protocol.Nexo.Json.TransportObjects.NexoSaleToPOIResponse;
using OutputResult = Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.OutputResult;
using Response = Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Response;

namespace Ixdara.Vim.Internal.Protocol.Creators
{
    /// <summary>
    /// Stateless helper: callers must check every public method's result for null before sending,
    /// because a null request gives null rather than an exception.
    /// </summary>
    internal static class InputResponseCreator
    {
        /// <summary>
        /// Logger named with the class's full type name; only IsInputRequestNull writes to it.
        /// </summary>
        private static readonly Logger logger = LogManager.GetLogger(typeof(InputResponseCreator).ToString());

        /// <summary>
        /// Reports successful text entry; the text is tagged with the command from the request's
        /// own InputData, so InputData must not be null even though only the request itself is
        /// checked.
        /// </summary>
        public static EpasSaleToPOIResponse CreateTextResponseEpas(MessageHeader requestHeader, InputRequest inputRequest, string text)
        {
            // A null request logs an error and yields null, so no partial message is ever built.
            if (IsInputRequestNull(inputRequest))
            {
                return null;
            }

            // Two nulls give Result.Success with ErrorCondition and AdditionalResponse left unset.
            var response = CreateResponse(null, null);
            // Reads InputData.InputCommand, so this dereferences InputData before any Device or
            // InfoQualify is copied.
            var input = CreateTextInput(text, inputRequest.InputData.InputCommand);

            var epasResponse = new EpasSaleToPOIResponse
            {
                MessageHeader = requestHeader.CloneAsResponse(),
                InputResponse = CreateInputResponse(inputRequest, response, input)
            };

            return epasResponse;
        }

        /// <summary>
        /// Same flow as the text variant, but the payload carries the converted signature and
        /// always uses the SignatureCapture command, whatever the request asked for.
        /// </summary>
        public static EpasSaleToPOIResponse CreateSignatureResponseEpas(MessageHeader requestHeader, InputRequest inputRequest, Signature signature)
        {
            if (IsInputRequestNull(inputRequest))
            {
                return null;
            }

            var response = CreateResponse(null, null);
            var input = CreateSignatureInput(signature);

            var epasResponse = new EpasSaleToPOIResponse
            {
                MessageHeader = requestHeader.CloneAsResponse(),
                InputResponse = CreateInputResponse(inputRequest, response, input)
            };

            return epasResponse;
        }

        /// <summary>
        /// Same flow, with a payload that records only whether the operator answered yes.
        /// </summary>
        public static EpasSaleToPOIResponse CreateConfirmationResponseEpas(MessageHeader requestHeader, InputRequest inputRequest, ConfirmType confirmType)
        {
            if (IsInputRequestNull(inputRequest))
            {
                return null;
            }

            var response = CreateResponse(null, null);
            var input = CreateConfirmationInput(confirmType);

            var epasResponse = new EpasSaleToPOIResponse
            {
                MessageHeader = requestHeader.CloneAsResponse(),
                InputResponse = CreateInputResponse(inputRequest, response, input)
            };

            return epasResponse;
        }

        /// <summary>
        /// Builds a failure reply with no Input payload: InputResult carries only the failed
        /// Response, and additionalResponse travels with the error condition.
        /// </summary>
        public static EpasSaleToPOIResponse CreateFailureResponseEpas(MessageHeader requestHeader, InputRequest inputRequest, ErrorCondition errorCondition,
            string additionalResponse)
        {
            if (IsInputRequestNull(inputRequest))
            {
                return null;
            }

            // A non-null errorCondition flips Result to Failure and stores both error fields.
            var response = CreateResponse(errorCondition, additionalResponse);

            var epasResponse = new EpasSaleToPOIResponse
            {
                MessageHeader = requestHeader.CloneAsResponse(),
                InputResponse = CreateInputResponse(inputRequest, response, null)
            };

            return epasResponse;
        }

        /// <summary>
        /// Nexo counterpart of CreateTextResponseEpas: the inner InputResponse is built identically
        /// and only the envelope type is NexoSaleToPOIResponse.
        /// </summary>
        public static NexoSaleToPOIResponse CreateTextResponseNexo(MessageHeader requestHeader, InputRequest inputRequest, string text)
        {
            if (IsInputRequestNull(inputRequest))
            {
                return null;
            }

            var response = CreateResponse(null, null);
            var input = CreateTextInput(text, inputRequest.InputData.InputCommand);

            var epasResponse = new NexoSaleToPOIResponse
            {
                MessageHeader = requestHeader.CloneAsResponse(),
                InputResponse = CreateInputResponse(inputRequest, response, input)
            };

            return epasResponse;
        }

        /// <summary>
        /// Nexo signature reply; the payload matches the Epas version.
        /// </summary>
        public static NexoSaleToPOIResponse CreateSignatureResponseNexo(MessageHeader requestHeader, InputRequest inputRequest, Signature signature)
        {
            if (IsInputRequestNull(inputRequest))
            {
                return null;
            }

            var response = CreateResponse(null, null);
            var input = CreateSignatureInput(signature);

            var epasResponse = new NexoSaleToPOIResponse
            {
                MessageHeader = requestHeader.CloneAsResponse(),
                InputResponse = CreateInputResponse(inputRequest, response, input)
            };

            return epasResponse;
        }

        /// <summary>
        /// Nexo confirmation reply; the payload matches the Epas version.
        /// </summary>
        public static NexoSaleToPOIResponse CreateConfirmationResponseNexo(MessageHeader requestHeader, InputRequest inputRequest, ConfirmType confirmType)
        {
            if (IsInputRequestNull(inputRequest))
            {
                return null;
            }

            var response = CreateResponse(null, null);
            var input = CreateConfirmationInput(confirmType);

            var epasResponse = new NexoSaleToPOIResponse
            {
                MessageHeader = requestHeader.CloneAsResponse(),
                InputResponse = CreateInputResponse(inputRequest, response, input)
            };

            return epasResponse;
        }

        /// <summary>
        /// Nexo failure reply; like the Epas version, it carries no Input payload.
        /// </summary>
        public static NexoSaleToPOIResponse CreateFailureResponseNexo(MessageHeader requestHeader, InputRequest inputRequest, ErrorCondition errorCondition,
            string additionalResponse)
        {
            if (IsInputRequestNull(inputRequest))
            {
                return null;
            }

            var response = CreateResponse(errorCondition, additionalResponse);

            var epasResponse = new NexoSaleToPOIResponse
            {
                MessageHeader = requestHeader.CloneAsResponse(),
                InputResponse = CreateInputResponse(inputRequest, response, null)
            };

            return epasResponse;
        }

        /// <summary>
        /// Gpa counterpart: same inner objects, wrapped in GpaSaleToPOIResponse.
        /// </summary>
        public static GpaSaleToPOIResponse CreateTextResponseGpa(MessageHeader requestHeader, InputRequest inputRequest, string text)
        {
            if (IsInputRequestNull(inputRequest))
            {
                return null;
            }

            var response = CreateResponse(null, null);
            var input = CreateTextInput(text, inputRequest.InputData.InputCommand);

            var gpaResponse = new GpaSaleToPOIResponse
            {
                MessageHeader = requestHeader.CloneAsResponse(),
                InputResponse = CreateInputResponse(inputRequest, response, input)
            };

            return gpaResponse;
        }

        public static GpaSaleToPOIResponse CreateSignatureResponseGpa(MessageHeader requestHeader, InputRequest inputRequest, Signature signature)
        {
            if (IsInputRequestNull(inputRequest))
            {
                return null;
            }

            var response = CreateResponse(null, null);
            var input = CreateSignatureInput(signature);

            var gpaResponse = new GpaSaleToPOIResponse
            {
                MessageHeader = requestHeader.CloneAsResponse(),
                InputResponse = CreateInputResponse(inputRequest, response, input)
            };

            return gpaResponse;
        }

        public static GpaSaleToPOIResponse CreateConfirmationResponseGpa(MessageHeader requestHeader, InputRequest inputRequest, ConfirmType confirmType)
        {
            if (IsInputRequestNull(inputRequest))
            {
                return null;
            }

            var response = CreateResponse(null, null);
            var input = CreateConfirmationInput(confirmType);

            var gpaResponse = new GpaSaleToPOIResponse
            {
                MessageHeader = requestHeader.CloneAsResponse(),
                InputResponse = CreateInputResponse(inputRequest, response, input)
            };

            return gpaResponse;
        }

        /// <summary>
        /// Gpa failure reply; it carries no Input payload.
        /// </summary>
        public static GpaSaleToPOIResponse CreateFailureResponseGpa(MessageHeader requestHeader, InputRequest inputRequest, ErrorCondition errorCondition,
            string additionalResponse)
        {
            if (IsInputRequestNull(inputRequest))
            {
                return null;
            }

            var response = CreateResponse(errorCondition, additionalResponse);

            var gpaResponse = new GpaSaleToPOIResponse
            {
                MessageHeader = requestHeader.CloneAsResponse(),
                InputResponse = CreateInputResponse(inputRequest, response, null)
            };

            return gpaResponse;
        }

        /// <summary>
        /// Shared guard for all twelve builders: it logs one fixed error message and returns true
        /// only when the request reference is null, and does not inspect InputData or
        /// DisplayOutput.
        /// </summary>
        private static bool IsInputRequestNull(InputRequest inputRequest)
        {
            if (inputRequest == null)
            {
                logger.Error("Error creating InputResponse message. InputRequest is null.");
                return true;
            }
            return false;
        }

        /// <summary>
        /// Maps the optional error to a result, for example null gives Success, and ErrorCondition
        /// X with text "busy" gives Failure with X and "busy" stored.
        /// </summary>
        private static Response CreateResponse(ErrorCondition? errorCondition, string additionalResponse)
        {
            var resp = new Response
            {
                Result = errorCondition == null ? Result.Success : Result.Failure
            };

            // On success additionalResponse is dropped even if non-null, so it can only accompany
            // an error.
            if (errorCondition != null)
            {
                resp.ErrorCondition = errorCondition;
                resp.AdditionalResponse = additionalResponse;
            }

            return resp;
        }

        /// <summary>
        /// Unlike the other payloads, the command here is echoed from the request rather than
        /// fixed, so the reply names whatever text command the terminal was asked to run.
        /// </summary>
        private static Input CreateTextInput(string s, InputCommand inputCommand)
        {
            return new Input
            {
                InputCommand = inputCommand,
                TextInput = s
            };
        }

        private static Input CreateSignatureInput(Signature sign)
        {
            // The command is fixed to SignatureCapture, and the signature is stored after
            // conversion by ToSignature into the transport form.
            return new Input
            {
                InputCommand = InputCommand.SignatureCapture,
                _vf_Signature = sign.ToSignature(),
            };
        }

        private static Input CreateConfirmationInput(ConfirmType confirmType)
        {
            return new Input
            {
                InputCommand = InputCommand.GetConfirmation,
                ConfirmedFlag = confirmType == ConfirmType.Yes,
            };
        }

        /// <summary>
        /// The same Response instance is placed in both OutputResult and InputResult, so a change
        /// made through either one is seen by both.
        /// </summary>
        private static InputResponse CreateInputResponse(InputRequest request, Response response, Input input)
        {
            var inputResponse = new InputResponse
            {
                OutputResult = CreateOutputResult(request.DisplayOutput, response),
                InputResult = CreateInputResult(request.InputData, response, input)
            };

            return inputResponse;
        }

        /// <summary>
        /// Mirrors the display part of the request: with no DisplayOutput, the reply has no
        /// OutputResult at all.
        /// </summary>
        private static OutputResult CreateOutputResult(DisplayOutput displayOutput, Response response)
        {
            if (displayOutput == null)
            {
                return null;
            }
            // Device and InfoQualify are copied from the request so the result refers to the same
            // display target that was asked for.
            var result = new OutputResult
            {
                Device = displayOutput.Device,
                InfoQualify = displayOutput.InfoQualify,
                Response = response
            };
            return result;
        }


        /// <summary>
        /// InputData is dereferenced without a null check, so every request reaching here must
        /// carry it; input is null for failure replies.
        /// </summary>
        private static InputResult CreateInputResult(InputData inputData, Response response, Input input)
        {
            var result = new InputResult
            {
                Device = inputData.Device,
                InfoQualify = inputData.InfoQualify,
                Response = response,
                Input = input
            };
            return result;
        }
    }
}
