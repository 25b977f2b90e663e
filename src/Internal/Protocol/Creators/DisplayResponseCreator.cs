/*
 * Answers display requests from the terminal with display responses in the Epas, Nexo and Gpa
 * envelopes, each protocol having a success and a failure variant. Every public method first
 * rejects a null DisplayRequest by logging an error and returning null. It then builds one
 * Response and derives the header from the request's header through CloneAsResponse. The display
 * body echoes the request: one OutputResult for each DisplayOutput, in the same order, each
 * carrying that output's Device and InfoQualify. Success and failure differ only in the Response
 * passed in, where failure sets the error condition and additional text.
 */
using NLog;

using Ixdara.Vim.Internal.Id;
using Ixdara.Vim.Api.TerminalInformation;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects;
using Ixdara.Vim.Internal.Protocol.Gpa.Json.TransportObjects;
using Ixdara.Vim.Internal.Protocol.Nexo.Json.TransportObjects;

namespace Ixdara.Vim.Internal.Protocol.Creators
{
    internal static class DisplayResponseCreator
    {
        /// <summary>
        /// Written to only when a display request is missing.
        /// </summary>
        private static readonly Logger logger = LogManager.GetLogger(typeof (DisplayResponseCreator).ToString());

        /// <summary>
        /// Passing null for the error condition is what makes CreateResponse report Success.
        /// requestHeader is dereferenced without a check, so it must not be null.
        /// </summary>
        public static EpasSaleToPOIResponse CreateSuccessResponseEpas(MessageHeader requestHeader, DisplayRequest displayRequest)
        {
            if(IsDisplayRequestNull(displayRequest))
            {
                return null;
            }

            Response response = CreateResponse(null, null);
            EpasSaleToPOIResponse displayResponse = new EpasSaleToPOIResponse()
            {
                MessageHeader = requestHeader.CloneAsResponse(),
                DisplayResponse = CreateDisplayResponse(displayRequest, response)
            };

            return displayResponse;
        }

        /// <summary>
        /// The non-nullable ErrorCondition converts to a nullable that has a value. CreateResponse
        /// therefore always reports Failure here and keeps additionalResponse, even when that
        /// string is null.
        /// </summary>
        public static EpasSaleToPOIResponse CreateFailureResponseEpas(
            MessageHeader requestHeader, DisplayRequest displayRequest, ErrorCondition errorCondition,
            string additionalResponse)
        {
            if(IsDisplayRequestNull(displayRequest))
            {
                return null;
            }

            Response response = CreateResponse(errorCondition, additionalResponse);
            EpasSaleToPOIResponse displayResponse = new EpasSaleToPOIResponse()
            {
                MessageHeader = requestHeader.CloneAsResponse(),
                DisplayResponse = CreateDisplayResponse(displayRequest, response)
            };

            return displayResponse;
        }

        public static NexoSaleToPOIResponse CreateSuccessResponseNexo(MessageHeader requestHeader, DisplayRequest displayRequest)
        {
            if(IsDisplayRequestNull(displayRequest))
            {
                return null;
            }

            var response = CreateResponse(null, null);
            return new NexoSaleToPOIResponse
            {
                MessageHeader = requestHeader.CloneAsResponse(),
                DisplayResponse = CreateDisplayResponse(displayRequest, response)
            };
        }

        public static NexoSaleToPOIResponse CreateFailureResponseNexo(
            MessageHeader requestHeader, DisplayRequest displayRequest, ErrorCondition errorCondition,
            string additionalResponse)
        {
            if(IsDisplayRequestNull(displayRequest))
            {
                return null;
            }

            Response response = CreateResponse(errorCondition, additionalResponse);
            return new NexoSaleToPOIResponse
            {
                MessageHeader = requestHeader.CloneAsResponse(),
                DisplayResponse = CreateDisplayResponse(displayRequest, response)
            };
        }

        public static GpaSaleToPOIResponse CreateSuccessResponseGpa(MessageHeader requestHeader, DisplayRequest displayRequest)
        {
            if (IsDisplayRequestNull(displayRequest))
            {
                return null;
            }

            Response response = CreateResponse(null, null);
            var displayResponse = new GpaSaleToPOIResponse()
            {
                MessageHeader = requestHeader.CloneAsResponse(),
                DisplayResponse = CreateDisplayResponse(displayRequest, response)
            };

            return displayResponse;
        }

        public static GpaSaleToPOIResponse CreateFailureResponseGpa(
            MessageHeader requestHeader, DisplayRequest displayRequest, ErrorCondition errorCondition,
            string additionalResponse)
        {
            if (IsDisplayRequestNull(displayRequest))
            {
                return null;
            }

            Response response = CreateResponse(errorCondition, additionalResponse);
            var displayResponse = new GpaSaleToPOIResponse()
            {
                MessageHeader = requestHeader.CloneAsResponse(),
                DisplayResponse = CreateDisplayResponse(displayRequest, response)
            };

            return displayResponse;
        }

        /// <summary>
        /// Shared guard for all six public methods. A true result makes the caller return null, so
        /// callers of this class must handle a null envelope.
        /// </summary>
        private static bool IsDisplayRequestNull(DisplayRequest displayRequest)
        {
            if (displayRequest == null)
            {
                logger.Error("Error creating DisplayResponse message. DisplayRequest is null.");
                return true;
            }
            return false;
        }


        /// <summary>
        /// Result is chosen solely by whether an error condition is present. Null gives Success
        /// with no error fields, and any value gives Failure with both the condition and the
        /// additional text set. For example, the arguments (null, "text") still yield Success and
        /// discard the text.
        /// </summary>
        private static Response CreateResponse(ErrorCondition? errorCondition, string additionalResponse)
        {
            Response response = new Response
            {
                Result = errorCondition.HasValue ? Result.Failure : Result.Success
            };
            if (errorCondition.HasValue)
            {
                response.ErrorCondition = errorCondition;
                response.AdditionalResponse = additionalResponse;
            }
            return response;
        }

        private static DisplayResponse CreateDisplayResponse(DisplayRequest displayRequest, Response response)
        {
            DisplayResponse displayResponse = new DisplayResponse
            {
                OutputResult = GetOutputResults(displayRequest, response)
            };
            return displayResponse;
        }

        /// <summary>
        /// The request's DisplayOutput collection is enumerated directly, so it must not be null,
        /// and an empty collection produces an empty OutputResult array. Every OutputResult points
        /// at the one Response object passed in, so changing it later alters all of them at once.
        /// </summary>
        private static OutputResult[] GetOutputResults(DisplayRequest displayRequest, Response response)
        {
            var outputResults = new System.Collections.Generic.List<OutputResult>();
            foreach (DisplayOutput displayOutput in displayRequest.DisplayOutput)
            {
                var outputResult = CreateOutputResult(displayOutput, response);
                outputResults.Add(outputResult);
            }
            return outputResults.ToArray();
        }

        /// <summary>
        /// Copies only Device and InfoQualify from the output; no other output content is echoed
        /// back.
        /// </summary>
        private static OutputResult CreateOutputResult(DisplayOutput displayOutput, Response response)
        {
            OutputResult outputResult = new OutputResult
            {
                Device = displayOutput.Device,
                InfoQualify = displayOutput.InfoQualify,
                Response = response
            };
            return outputResult;
        }
    }
}
