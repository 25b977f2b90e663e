/*
 * Builds the SaleToPOIResponse that answers a DisplayRequest with success or failure. Both public
 * methods return null when the request has no DisplayRequest. Otherwise they build one shared
 * Response and copy the request header in response form. They also emit one OutputResult per
 * requested display output, each echoing that output's device and info qualifier.
 */
using NLog;
using System.Collections.Generic;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Common;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Request;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Response;

namespace Ixdara.Vim.Internal.Protocol.Epas.Creators {
    internal static class DisplayResponseCreator {
        private static readonly Logger logger = LogManager.GetLogger(typeof (DisplayResponseCreator).ToString());

        /// <summary>
        /// Passing no error condition to CreateResponse is what marks the result as a success.
        /// </summary>
        public static SaleToPOIResponse CreateSuccessResponse(SaleToPOIRequest request) {
            if (IsDisplayRequestNull(request)) {
                return null;
            }
            Response response = CreateResponse(null, null);
            return CreateSaleToPOIResponse(request, response);
        }

        /// <summary>
        /// The error condition and additional text are set only on failure responses. A success
        /// response leaves both empty.
        /// </summary>
        public static SaleToPOIResponse CreateFailureResponse(SaleToPOIRequest request, ErrorCondition errorCondition, string additionalResponse) {
            if (IsDisplayRequestNull(request)) {
                return null;
            }
            Response response = CreateResponse(errorCondition, additionalResponse);
            return CreateSaleToPOIResponse(request, response);
        }
        
        /// <summary>
        /// The request itself must not be null. Only its DisplayRequest is checked, and a missing
        /// one is logged so the caller receives null.
        /// </summary>
        private static bool IsDisplayRequestNull(SaleToPOIRequest request) {
            if (request.DisplayRequest == null) {
                logger.Error("Error creating DisplayResponse message. DisplayRequest is null.");
                return true;
            }
            return false;
        }

        /// <summary>
        /// The error condition being null is what selects the result: no condition gives Success,
        /// and any condition gives Failure along with the additional text.
        /// </summary>
        private static Response CreateResponse(ErrorCondition? errorCondition, string additionalResponse) {
            var response = new Response {
                Result = errorCondition == null ? Result.Success : Result.Failure
            };
            if (errorCondition != null) {
                response.ErrorCondition = errorCondition;
                response.AdditionalResponse = additionalResponse;
            }
            return response;
        }

        /// <summary>
        /// The response header is derived from the request header, so the reply can be matched to
        /// the request it answers.
        /// </summary>
        private static SaleToPOIResponse CreateSaleToPOIResponse(SaleToPOIRequest request, Response response) {
            return new SaleToPOIResponse {
                MessageHeader = request.MessageHeader.CloneAsResponse(),
                DisplayResponse = CreateDisplayResponse(request.DisplayRequest, response)
            };
        }

        private static DisplayResponse CreateDisplayResponse(DisplayRequest displayRequest, Response response) {
            return new DisplayResponse {
                OutputResult = GetOutputResults(displayRequest, response)
            };
        }
        
        /// <summary>
        /// Every result refers to the same Response object. For example, a request with two display
        /// outputs yields two results sharing one Success or Failure.
        /// </summary>
        private static OutputResult[] GetOutputResults(DisplayRequest displayRequest, Response response) {
            var outputResults = new List<OutputResult>();
            foreach (var displayOutput in displayRequest.DisplayOutput) {
                var outputResult = CreateOutputResult(displayOutput, response);
                outputResults.Add(outputResult);
            }
            return outputResults.ToArray();
        }

        /// <summary>
        /// Device and InfoQualify are echoed unchanged, so each result identifies the output it
        /// reports on.
        /// </summary>
        private static OutputResult CreateOutputResult(DisplayOutput displayOutput, Response response) {
            return new OutputResult {
                Device = displayOutput.Device,
                InfoQualify = displayOutput.InfoQualify,
                Response = response
            };
        }
    }
}
