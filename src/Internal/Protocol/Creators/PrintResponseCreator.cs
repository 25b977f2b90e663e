/*
 * Builds the reply to a received print request in Epas, Nexo or Gpa envelope form. Each public
 * method first rejects a null request, then builds a Response whose Result is Success or Failure.
 * It wraps that Response with a response-form copy of the request header and the request's
 * DocumentQualifier. A null print request is logged, and the method returns null instead of a
 * message, so callers must check the result.
 */
using Ixdara.Vim.Api.Common.Print;
using Ixdara.Vim.Api.Common.TextFormatting;
using Ixdara.Vim.Internal;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects;
using Ixdara.Vim.Internal.Protocol.Gpa.Json.TransportObjects;
using Ixdara.Vim.Internal.Protocol.Nexo.Json.TransportObjects;

namespace Ixdara.Vim.Internal.Protocol.Creators
{
  internal static class PrintResponseCreator
  {
    /// <summary>
    /// Passes no error condition, so CreateResponse leaves ErrorCondition and AdditionalResponse
    /// unset.
    /// </summary>
    public static EpasSaleToPOIResponse CreateSuccessResponseEpas(
        MessageHeader requestHeader, PrintRequest printRequest)
    {
            // Runs before anything else because CreatePrintResponse reads
            // printRequest.PrintOutput, which needs a non-null request.
            if (IsPrintRequestNull(printRequest)) return null;

      var response = CreateResponse(null, null);
      return new EpasSaleToPOIResponse
      {
        MessageHeader = requestHeader.CloneAsResponse(),
        PrintResponse = CreatePrintResponse(printRequest, response)
      };
    }

    /// <summary>
    /// The ErrorCondition argument converts implicitly to the nullable parameter of CreateResponse.
    /// A failure response therefore always carries Result.Failure together with the given condition
    /// and text.
    /// </summary>
    public static EpasSaleToPOIResponse CreateFailureResponseEpas(
        MessageHeader requestHeader, PrintRequest printRequest,
        ErrorCondition errorCondition, string additionalResponse)
    {
            if (IsPrintRequestNull(printRequest)) return null;

      var response = CreateResponse(errorCondition, additionalResponse);
      return new EpasSaleToPOIResponse
      {
        MessageHeader = requestHeader.CloneAsResponse(),
        PrintResponse = CreatePrintResponse(printRequest, response)
      };
    }

    /// <summary>
    /// Takes the same steps as the Epas success variant, with a Nexo envelope.
    /// </summary>
    public static NexoSaleToPOIResponse CreateSuccessResponseNexo(
        MessageHeader requestHeader, PrintRequest printRequest)
    {
            if (IsPrintRequestNull(printRequest)) return null;

      var response = CreateResponse(null, null);
      return new NexoSaleToPOIResponse
      {
        MessageHeader = requestHeader.CloneAsResponse(),
        PrintResponse = CreatePrintResponse(printRequest, response)
      };
    }

    /// <summary>
    /// Takes the same steps as the Epas failure variant, with a Nexo envelope.
    /// </summary>
    public static NexoSaleToPOIResponse CreateFailureResponseNexo(
        MessageHeader requestHeader, PrintRequest printRequest,
        ErrorCondition errorCondition, string additionalResponse)
    {
            if (IsPrintRequestNull(printRequest)) return null;

      var response = CreateResponse(errorCondition, additionalResponse);
      return new NexoSaleToPOIResponse
      {
        MessageHeader = requestHeader.CloneAsResponse(),
        PrintResponse = CreatePrintResponse(printRequest, response)
      };
    }

    /// <summary>
    /// Takes the same steps as the Epas success variant, with a Gpa envelope.
    /// </summary>
    public static GpaSaleToPOIResponse CreateSuccessResponseGpa(
        MessageHeader requestHeader, PrintRequest printRequest)
    {
            if (IsPrintRequestNull(printRequest)) return null;

      var response = CreateResponse(null, null);
      return new GpaSaleToPOIResponse
      {
        MessageHeader = requestHeader.CloneAsResponse(),
        PrintResponse = CreatePrintResponse(printRequest, response)
      };
    }

    /// <summary>
    /// Takes the same steps as the Epas failure variant, with a Gpa envelope.
    /// </summary>
    public static GpaSaleToPOIResponse CreateFailureResponseGpa(
        MessageHeader requestHeader, PrintRequest printRequest,
        ErrorCondition errorCondition, string additionalResponse)
    {
            if (IsPrintRequestNull(printRequest)) return null;

      var response = CreateResponse(errorCondition, additionalResponse);
      return new GpaSaleToPOIResponse
      {
        MessageHeader = requestHeader.CloneAsResponse(),
        PrintResponse = CreatePrintResponse(printRequest, response)
      };
    }

        private static bool IsPrintRequestNull(PrintRequest printRequest)
        {
            if (printRequest == null)
            {
                logger.Error("Error creating PrintResponse message. PrintRequest is null.");
                return true;
            }
            return false;
        }

        /// <summary>
        /// Result depends only on whether errorCondition is null. For example, (null, null) gives
        /// Success with no error fields. Any condition gives Failure with that condition plus
        /// additionalResponse, which may itself be null.
        /// </summary>
        private static Response CreateResponse(ErrorCondition? errorCondition, string additionalResponse)
    {
      var response = new Response
      {
        Result = errorCondition == null ? Result.Success : Result.Failure
      };

      if (errorCondition != null)
      {
        response.ErrorCondition = errorCondition;
        response.AdditionalResponse = additionalResponse;
      }

      return response;
    }

    /// <summary>
    /// Copies the request's DocumentQualifier into the response. It assumes PrintOutput is set,
    /// since only the request itself is null-checked.
    /// </summary>
    private static PrintResponse CreatePrintResponse(
        PrintRequest printRequest, Response response)
    {
      var printResponse = new PrintResponse
      {
        DocumentQualifier = printRequest.PrintOutput.DocumentQualifier,
        Response = response
      };

      return printResponse;
    }

        /// <summary>
        /// A single logger, named after the class, used only for the null-request error.
        /// </summary>
        private static readonly NLog.Logger logger = NLog.LogManager.GetLogger(typeof(PrintResponseCreator).ToString());
  }
}
