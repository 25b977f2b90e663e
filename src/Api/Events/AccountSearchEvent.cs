/*
 * Carries an immutable record of an account search made at a terminal: the ECR and terminal it
 * concerns, when it happened, and the search criteria. Instances come only from the nested
 * Builder, whose setters each store one value and return the builder for chaining. Build then
 * hands the builder to the private constructor, which copies every field.
 */
using System;
using Ixdara.Vim.Api.Common.Account;
using Ixdara.Vim.Api.Common.TerminalScreen;

namespace Ixdara.Vim.Api.Events
{
	public class AccountSearchEvent
	{
		private readonly string ecrId;
		private readonly string terminalId;
		private readonly DateTime timestamp;
		private readonly AccountSearchCriteria accountSearchCriteria;

		public string EcrId
		{
			get { return ecrId; }
		}

		public string TerminalId
		{
			get { return terminalId; }
		}

		public DateTime Timestamp
		{
			get { return timestamp; }
		}

		public AccountSearchCriteria AccountSearchCriteria
		{
			get { return accountSearchCriteria; }
		}

		public override string ToString()
		{
			return "AccountSearchEvent{" +
				"ecrId='" + ecrId + '\'' +
				", terminalId='" + terminalId + '\'' +
				", timestamp=" + timestamp +
				", accountSearchCriteria=" + accountSearchCriteria +
				'}';
		}

		/// <summary>
		/// Reading timestamp.Value cannot fail here, because Build fills a missing timestamp before
		/// calling this constructor.
		/// </summary>
		private AccountSearchEvent(Builder builder)
		{
			ecrId = builder.ecrId;
			terminalId = builder.terminalId;
			timestamp = builder.timestamp.Value;
			accountSearchCriteria = builder.accountSearchCriteria;
		}

		internal class Builder
		{
			internal string ecrId;
			internal string terminalId;
			internal DateTime? timestamp;
			internal AccountSearchCriteria accountSearchCriteria;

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

			public Builder Timestamp(DateTime val)
			{
				timestamp = val;
				return this;
			}

			public Builder AccountSearchCriteria(AccountSearchCriteria val)
			{
				accountSearchCriteria = val;
				return this;
			}

			public AccountSearchEvent Build()
			{
				// An unset timestamp becomes the local time of the Build call. It is written back
				// into the builder, so a later Build on the same builder reuses that time.
				if (timestamp == null)
				{
					timestamp = DateTime.Now;
				}
				return new AccountSearchEvent(this);
			}
		}
	}
}
