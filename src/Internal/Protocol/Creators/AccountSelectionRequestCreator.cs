/*
 * Builds account-selection requests for the Epas and Nexo protocol envelopes from the caller's
 * terminal information and AccountSelectionParameters. Both public entry points share the same two
 * private builders, so header and body are built the same way and only the envelope type differs.
 * The header takes a service id from IdGenerator and the account-selection category. The body
 * converts each API account item into its transport form through TypeConversionUtil.
 */
using System.Collections.Generic;

using Ixdara.Vim.Api.Parameters;
using Ixdara.Vim.Internal.Id;
using Ixdara.Vim.Api.TerminalInformation;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects;
using Ixdara.Vim.Internal.Protocol.Nexo.Json.TransportObjects;
using Ixdara.Vim.Internal.Util;

namespace Ixdara.Vim.Internal.Protocol.Creators
{
    internal static class AccountSelectionRequestCreator
    {
        public static EpasSaleToPOIRequest CreateEpas(TerminalInformation terminalInformation, AccountSelectionParameters accountSelectionParameters)
        {
            EpasSaleToPOIRequest request = new EpasSaleToPOIRequest();
            request.MessageHeader = CreateMessageHeader(terminalInformation, accountSelectionParameters);
            request.AccountSelectionRequest = CreateAccountSelectionRequest(accountSelectionParameters);
            return request;
        }

        public static NexoSaleToPOIRequest CreateNexo(TerminalInformation terminalInformation, AccountSelectionParameters accountSelectionParameters)
        {
            NexoSaleToPOIRequest request = new NexoSaleToPOIRequest();
            request.MessageHeader = CreateMessageHeader(terminalInformation, accountSelectionParameters);
            request.AccountSelectionRequest = CreateAccountSelectionRequest(accountSelectionParameters);
            return request;
        }

        /// <summary>
        /// Called once per envelope built, so every request asks IdGenerator for its own service
        /// id; the terminal id and EcrId come straight from the inputs.
        /// </summary>
        private static MessageHeader CreateMessageHeader(TerminalInformation terminalInformation, AccountSelectionParameters accountSelectionParameters)
        {
            string serviceId = IdGenerator.NextId(IdType.Service);
            return MessageHeaderCreator.CreateServiceRequest(terminalInformation.TerminalId, accountSelectionParameters.EcrId, serviceId, MessageCategory.AccountSelection);
        }

        private static AccountSelectionRequest CreateAccountSelectionRequest(AccountSelectionParameters accountSelectionParameters)
        {
            AccountSelectionRequest accountSelectionRequest = new AccountSelectionRequest();
            accountSelectionRequest.AccountItem = CreateAccountItems(accountSelectionParameters.AccountItems);
            
            return accountSelectionRequest;
        }

        /// <summary>
        /// An empty list yields null rather than an empty array, so the request then carries no
        /// AccountItem entries at all. The list must not be null, since Count is read before any
        /// check. Converted items keep their input order.
        /// </summary>
        private static AccountItem[] CreateAccountItems(List<Api.Common.Account.AccountItem> paramAccountItems)
        {
            if (paramAccountItems.Count == 0)
            {
                return null;
            }
            List<AccountItem> accountItems = new List<AccountItem>();
            foreach(var accountItem in paramAccountItems)
            {
                accountItems.Add(TypeConversionUtil.ToAccountItem(accountItem));
            }

            return accountItems.ToArray();
        }     
    }
}
