/*
 * Turns API-level account selection parameters into a protocol SaleToPOIRequest that carries an
 * AccountSelectionRequest. Create first builds the message header, which draws a fresh service id
 * and combines it with the terminal serial number, the ECR id and the AccountSelection category.
 * It then converts each supplied account item into its transport form. Item conversion maps the
 * status enum and turns the currency into a string. It also wraps the account id and timestamp as
 * a SaleAccountID. The only state is the terminal information passed to the constructor.
 */
using Newtonsoft.Json;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using Ixdara.Vim.Api.Common.Account;
using Ixdara.Vim.Api.Common.Loyalty;
using Ixdara.Vim.Api.Common.Token;
using Ixdara.Vim.Api.DeviceRequests.Display;
using Ixdara.Vim.Api.Parameters;
using Ixdara.Vim.Api.TerminalInformation;
using Ixdara.Vim.Internal.Id;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Common;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Common.Account;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Common.Token;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Request;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Request.Account;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Request.CardAcquisition;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Response;
using AccountItem = Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Request.Account.AccountItem;

namespace Ixdara.Vim.Internal.Protocol.Epas.Creators {
    internal class AccountSelectionRequestCreator {
        private static readonly Logger logger = LogManager.GetLogger(typeof (AccountSelectionRequestCreator).ToString());
        private readonly TerminalInformation terminalInformation;

        public AccountSelectionRequestCreator(TerminalInformation terminalInformation) {
            this.terminalInformation = terminalInformation;
        }
        
        /// <summary>
        /// The header is evaluated before the body, so a service id is consumed even when the body
        /// conversion later throws on an unknown account status.
        /// </summary>
        public SaleToPOIRequest Create(AccountSelectionParameters accountSelectionParameters) {
            var request = new SaleToPOIRequest {
                MessageHeader = CreateMessageHeader(accountSelectionParameters),
                AccountSelectionRequest = CreateAccountSelectionRequest(accountSelectionParameters)
            };
            return request;
        }

        private AccountSelectionRequest CreateAccountSelectionRequest(AccountSelectionParameters accountSelectionParameters) {
            var accountSelectionRequest = new AccountSelectionRequest {
                AccountItem = CreateAccountItems(accountSelectionParameters.AccountItems)
            };
            return accountSelectionRequest;
        }
        
        /// <summary>
        /// The list must not be null, because Count is read first. An empty list yields a null
        /// array rather than an empty one.
        /// </summary>
        private AccountItem[] CreateAccountItems(List<Api.Common.Account.AccountItem> paramAccountItems) {
            if (paramAccountItems.Count == 0) {
                return null;
            }
            
            var list = new List<AccountItem>();
            // Items keep their input order: two parameter items give a two-element array with the
            // first item at index 0.
            foreach (var item in paramAccountItems) {
              
                list.Add(ToAccountItem(item));
            }
            return list.ToArray();
        }

        /// <summary>
        /// Amounts, operator id and lock owner are copied unchanged. A missing AccountId only logs
        /// an error and leaves SaleAccountID null, whereas an unknown status throws and aborts the
        /// whole request.
        /// </summary>
        private AccountItem ToAccountItem(Api.Common.Account.AccountItem paramAccountItem) {
            var accountItem = new AccountItem {
                AccountStatus = ToAccountStatus(paramAccountItem.Status),
                AccountLockedBy = paramAccountItem.AccountLockedBy,
                Currency = paramAccountItem.Currency.ToString(),
                OperatorID = paramAccountItem.OperatorId,
                RemainingAmount = paramAccountItem.RemainingAmount,
                SaleAccountID = CreateSaleAccountID(paramAccountItem.AccountId),
                TotalAmount = paramAccountItem.TotalAmount
            };

            return accountItem;
        }

        /// <summary>
        /// Logging and returning null lets the item still be built without the mandatory id instead
        /// of failing the request.
        /// </summary>
        private SaleAccountID CreateSaleAccountID(AccountId accountId) {
            if (accountId == null) {
                logger.Error("Cannot create mandatory field SaleAccountID. AccountId missing!");
                return null;
            }

            return new SaleAccountID {
                AccountID = accountId.Id,
                TimeStamp = accountId.Timestamp
            };
        }

        /// <summary>
        /// Only Open, Locked and Closed are accepted. Any other value, such as an integer cast to
        /// the enum, is logged and raises ArgumentOutOfRangeException.
        /// </summary>
        private AccountStatus ToAccountStatus(AccountStatusType accountStatusType) {
            switch (accountStatusType) {
                case AccountStatusType.Open:
                    return AccountStatus.Open;
                case AccountStatusType.Locked:
                    return AccountStatus.Locked;
                case AccountStatusType.Closed:
                    return AccountStatus.Closed;
                default:
                    var error = String.Format("Discarding unknown AccountStatusType: {0}", accountStatusType);
                    logger.Error(error);
                    throw new ArgumentOutOfRangeException(error);
            }
        }

        /// <summary>
        /// Each call draws a new service id, so two requests built from the same parameters carry
        /// different headers.
        /// </summary>
        private MessageHeader CreateMessageHeader(AccountSelectionParameters accountSelectionParameters) {
            var serviceId = IdGenerator.NextId(IdType.Service);
            return MessageHeaderCreator.CreateServiceRequest(terminalInformation.SerialNumber, accountSelectionParameters.EcrId, serviceId, MessageCategory.AccountSelection);
        }
    }
}
