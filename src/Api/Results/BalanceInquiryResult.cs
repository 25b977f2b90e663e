/*
 * Holds the answer to a balance inquiry: the ecr and terminal identifiers plus the payment account
 * status that was returned. Values are set on the nested internal Builder through chained calls.
 * The private constructor copies them into readonly fields when Build runs, and no value is
 * validated.
 */
using Ixdara.Vim.Api.Common.BalanceInquiry;

namespace Ixdara.Vim.Api.Results
{
    public class BalanceInquiryResult
    {
        private readonly string ecrId;
        private readonly string terminalId;
        private readonly PaymentAccountStatus paymentAccountStatus;

        public string EcrId
        {
            get { return ecrId; }
        }

        public string TerminalId
        {
            get { return terminalId; }
        }

        public PaymentAccountStatus PaymentAccountStatus
        {
            get { return paymentAccountStatus; }
        }

        /// <summary>
        /// Uses PaymentAccountStatus's own ToString for the status part; a null status prints as
        /// nothing after the equals sign.
        /// </summary>
        public override string ToString()
        {
            return "BalanceInquiryResult{" +
                "ecrId='" + ecrId + '\'' +
                ", terminalId='" + terminalId + '\'' +
                ", paymentAccountStatus=" + paymentAccountStatus +
                '}';
        }

        private BalanceInquiryResult(Builder builder)
        {
            ecrId = builder.ecrId;
            terminalId = builder.terminalId;
            paymentAccountStatus = builder.paymentAccountStatus;
        }

        /// <summary>
        /// Each setter stores its argument and returns this builder so that calls chain; the last
        /// call for a field wins.
        /// </summary>
        internal class Builder
        {
            internal string ecrId;
            internal string terminalId;
            internal PaymentAccountStatus paymentAccountStatus;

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
            public Builder PaymentAccountStatus(PaymentAccountStatus val)
            {
                paymentAccountStatus = val;
                return this;
            }

            public BalanceInquiryResult Build()
            {
                return new BalanceInquiryResult(this);
            }
        }
    }
}
