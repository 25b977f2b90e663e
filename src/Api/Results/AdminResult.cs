/*
 * Reports a successful administrative request through the ecr and terminal identifiers and the
 * service identification that was handled. The nested internal Builder collects the three values
 * through chained setters. Build passes the builder to the private constructor, which copies them
 * into readonly fields without validating any of them.
 */
using Ixdara.Vim.Api.Common;

namespace Ixdara.Vim.Api.Results
{
    public class AdminResult
    {
        private readonly string ecrId;
        private readonly string terminalId;
        private readonly ServiceIdentificationType serviceIdentification;

        public string EcrId
        {
            get { return ecrId; }
        }

        public string TerminalId
        {
            get { return terminalId; }
        }

        public ServiceIdentificationType ServiceIdentification
        {
            get { return serviceIdentification; }
        }

        /// <summary>
        /// Produces a brace-wrapped dump with the ids quoted; unset ids print as empty quotes.
        /// </summary>
        public override string ToString()
        {
            return "AdminResult{" +
                   "ecrId='" + ecrId + '\'' +
                   ", terminalId='" + terminalId + '\'' +
                   ", serviceIdentification=" + serviceIdentification +
                   '}';
        }

        private AdminResult(Builder builder)
        {
            ecrId = builder.ecrId;
            terminalId = builder.terminalId;
            serviceIdentification = builder.serviceIdentification;
        }
        /// <summary>
        /// Setters overwrite earlier values and return the same instance for chaining.
        /// </summary>
        internal class Builder
        {
            internal string ecrId;
            internal string terminalId;
            internal ServiceIdentificationType serviceIdentification;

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
            public Builder ServiceIdentification(ServiceIdentificationType val)
            {
                serviceIdentification = val;
                return this;
            }

            public AdminResult Build()
            {
                return new AdminResult(this);
            }
        }
    }
}
