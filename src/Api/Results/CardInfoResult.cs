/*
 * Holds the successful outcome of a card information request: ecr, terminal and service
 * identifiers, the ecr and terminal transaction ids, the payment instrument data, and lists of
 * loyalty accounts, tokens and token responses. Values are set on the nested internal Builder
 * through chained setters. Build passes the builder to the private constructor, which copies the
 * fields and replaces any list left null with an empty list. As a result the three list properties
 * are never null, while every other field may be.
 */
using System.Collections.Generic;
using Ixdara.Vim.Api.Common;
using Ixdara.Vim.Api.Common.Loyalty;
using Ixdara.Vim.Api.Common.PaymentInstrumentData;
using Ixdara.Vim.Api.Common.Token;

namespace Ixdara.Vim.Api.Results
{
    public class CardInfoResult
    {
        private readonly string ecrId;
        private readonly string terminalId;
        private readonly string serviceId;
        private readonly TransactionId ecrTransactionId;
        private readonly TransactionId terminalTransactionId;
        private readonly PaymentInstrumentData paymentInstrumentData;
        /// <summary>
        /// The list fields share whatever list the caller passed to the builder. Changes made to
        /// that list, or through the public getters, therefore show up in this result; readonly
        /// only stops the field being reassigned.
        /// </summary>
        private readonly List<LoyaltyAccount> loyaltyAccounts;
        private readonly List<Token> tokens;
        private readonly List<TokenResponse> tokenResponses;

        public string EcrId
        {
            get { return ecrId; }
        }

        public string TerminalId
        {
            get { return terminalId; }
        }

        public string ServiceId
        {
            get { return serviceId; }
        }

        public TransactionId EcrTransactionId
        {
            get { return ecrTransactionId; }
        }
        
        public TransactionId TerminalTransactionId
        {
            get { return terminalTransactionId; }
        }

        public PaymentInstrumentData PaymentInstrumentData
        {
            get { return paymentInstrumentData; }
        }

        public List<LoyaltyAccount> LoyaltyAccounts
        {
            get { return loyaltyAccounts; }
        }

        public List<Token> Tokens
        {
            get { return tokens; }
        }
        
        public List<TokenResponse> TokenResponses
        {
            get { return tokenResponses; }
        }
        
        
        /// <summary>
        /// string.Join writes the list elements separated by comma and space inside square
        /// brackets, for example tokens=[a, b] for two tokens and tokens=[] when empty. The lists
        /// cannot be null here, which matters because string.Join throws on a null collection.
        /// </summary>
        public override string ToString()
        {
            return "CardInfoResult{" +
                   "ecrId='" + ecrId + '\'' +
                   ", terminalId='" + terminalId + '\'' +
                   ", serviceId='" + serviceId + '\'' +
                   ", ecrTransactionId=" + ecrTransactionId +
                   ", terminalTransactionId=" + terminalTransactionId +
                   ", paymentInstrumentData=" + paymentInstrumentData +
                   ", loyaltyAccounts=[" + string.Join(", ",loyaltyAccounts) +
                   "], tokens=[" + string.Join(", ",tokens) +
                   "], tokenResponses=[" + string.Join(", ",tokenResponses) +
                   "]}";
        }

        private CardInfoResult(Builder builder)
        {
            ecrId = builder.ecrId;
            terminalId = builder.terminalId;
            serviceId = builder.serviceId;
            ecrTransactionId = builder.ecrTransactionId;
            terminalTransactionId = builder.terminalTransactionId;
            paymentInstrumentData = builder.paymentInstrumentData;
            // The null-coalescing fallbacks give empty lists of capacity zero. Callers can then
            // iterate LoyaltyAccounts, Tokens and TokenResponses without null checks, and ToString
            // never hands null to string.Join.
            loyaltyAccounts = builder.loyaltyAccounts ?? new List<LoyaltyAccount>(0);
            tokens = builder.tokens ?? new List<Token>(0);
            tokenResponses = builder.tokenResponses ?? new List<TokenResponse>(0);
        }
        
        internal class Builder
        {
            internal string ecrId;
            internal string terminalId;
            internal string serviceId;
            internal TransactionId ecrTransactionId;
            internal TransactionId terminalTransactionId;
            internal PaymentInstrumentData paymentInstrumentData;
            internal List<LoyaltyAccount> loyaltyAccounts;
            internal List<Token> tokens;
            internal List<TokenResponse> tokenResponses;
            public Builder() { }
            public Builder EcrId(string val)
            {
                ecrId = val;
                return this;
            }
            public Builder TerminalId(string val)
            {
                terminalId = val;
                return this;
            }
            public Builder ServiceId(string val)
            {
                serviceId = val;
                return this;
            }
            public Builder EcrTransactionId(TransactionId val)
            {
                ecrTransactionId = val;
                return this;
            }
            public Builder TerminalTransactionId(TransactionId val)
            {
                terminalTransactionId = val;
                return this;
            }
            public Builder PaymentInstrumentData(PaymentInstrumentData val)
            {
                paymentInstrumentData = val;
                return this;
            }
            /// <summary>
            /// Stores the caller's list reference as is; passing null is allowed and ends up as an
            /// empty list in the built result.
            /// </summary>
            public Builder LoyaltyAccounts(List<LoyaltyAccount> val)
            {
                loyaltyAccounts = val;
                return this;
            }

            public Builder Tokens(List<Token> val)
            {
                tokens = val;
                return this;
            }
            
            public Builder TokenResponses(List<TokenResponse> val)
            {
                tokenResponses = val;
                return this;
            }

            /// <summary>
            /// No validation is done, so the payment instrument data and all ids may be absent.
            /// </summary>
            public CardInfoResult Build()
            {
                return new CardInfoResult(this);
            }
        }   
    }
}
