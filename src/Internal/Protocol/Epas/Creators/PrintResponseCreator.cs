/*
 * Builds the terminal's reply to a received print request, either a success or a failure carrying
 * an error condition. Both public methods first check that the request holds a PrintRequest and
 * return null if it does not. Otherwise they clone the request header as a response header and
 * echo the request's document qualifier. A Response is attached whose result is decided solely by
 * whether an error condition was given.
 */
using NLog;
using System;
using POIResponse=Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Response.SaleToPOIResponse;
using POIRequest=Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Request.SaleToPOIRequest;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Request;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Response;

namespace Ixdara.Vim.Internal.Protocol.Epas.Creators
{
    static class PrintResponseCreator
    {
        private static readonly NLog.Logger logger = NLog.LogManager.GetLogger(typeof(PrintResponseCreator).ToString());

        /// <summary>
        /// Passing (null, null) makes CreateResponse pick Result.Success and leave the error fields
        /// unset.
        /// </summary>
        public static POIResponse CreateSuccessResponse(POIRequest request)
        {
            if (IsPrintRequestNull(request))
            {
                return null;
            }

            var response = CreateResponse(null, null);

            return CreateSaleToPOIResponse(request, response);
        }

        /// <summary>
        /// errorCondition is not nullable here, so once CreateResponse wraps it the value is never
        /// null and the result is always Failure.
        /// </summary>
        public static POIResponse CreateFailureResponse(POIRequest request, ErrorCondition errorCondition, String additionalResponse)
        {
            if (IsPrintRequestNull(request))
            {
                return null;
            }

            var response = CreateResponse(errorCondition, additionalResponse);

            return CreateSaleToPOIResponse(request, response);
        }

        /// <summary>
        /// A missing PrintRequest is logged, and the public callers then return null instead of a
        /// response. Callers must therefore handle a null result.
        /// </summary>
        private static bool IsPrintRequestNull(POIRequest request)
        {
            if (request.PrintRequest == null)
            {
                logger.Error("Error creating PrintResponse message. PrintRequest is null.");
                return true;
            }
            return false;
        }

        private static Response CreateResponse(ErrorCondition? errorCondition, String additionalResponse)
        {
            Response response = new Response()
            {
                Result = errorCondition == null ? Result.Success : Result.Failure,                
            };

            // additionalResponse is attached only on failure and is ignored for success.
            if (errorCondition != null)
            {
                response.ErrorCondition = errorCondition;
                response.AdditionalResponse = additionalResponse;
            }

            return response;
        }

        /// <summary>
        /// The response header comes from the request header via CloneAsResponse, so the reply
        /// stays paired with its request.
        /// </summary>
        private static POIResponse CreateSaleToPOIResponse(POIRequest request, Response response)
        {
            POIResponse SaleToPOIResponse = new POIResponse
            {
                MessageHeader = request.MessageHeader.CloneAsResponse(),

                PrintResponse = CreatePrintResponse(request.PrintRequest, response)
            };

            return SaleToPOIResponse;
        }

        /// <summary>
        /// Echoes the DocumentQualifier from the request's PrintOutput, which assumes PrintOutput
        /// is set on the request.
        /// </summary>
        private static PrintResponse CreatePrintResponse(PrintRequest printRequest, Response response)
        {
            PrintResponse printResponse = new PrintResponse
            {
                DocumentQualifier = printRequest.PrintOutput.DocumentQualifier,

                Response = response
            };

            return printResponse;
        }
    }
}
