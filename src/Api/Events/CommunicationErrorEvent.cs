/*
 * Describes an immutable communication error reported for a terminal. It pairs the ECR and
 * terminal identifiers and a time with an error type and a free-text details string. The nested
 * Builder gathers those five values through chained setters, and Build passes the builder to the
 * private constructor, which copies each one without checking it.
 */
using System;
using Ixdara.Vim.Api.Common;
using Ixdara.Vim.Api.Common.TerminalScreen;

namespace Ixdara.Vim.Api.Events
{
	public class CommunicationErrorEvent
	{
		private readonly string ecrId;
		private readonly string terminalId;
		private readonly DateTime timestamp;
		private readonly CommunicationErrorType type;
		private readonly string details;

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
		
		public CommunicationErrorType Type
		{
			get { return type; }
		}
		
		public string Details
		{
			get { return details; }
		}

		public override string ToString()
		{
			// Details is quoted like the identifiers, and a null value prints as an empty pair of
			// quotes because concatenation treats null as empty.
			return "CommunicationErrorEvent{" +
				"ecrId='" + ecrId + '\'' +
				", terminalId='" + terminalId + '\'' +
				", timestamp=" + timestamp +
				", type=" + type +
				", details='" + details + '\'' +
				'}';
		}

		private CommunicationErrorEvent(Builder builder)
		{
			ecrId = builder.ecrId;
			terminalId = builder.terminalId;
			timestamp = builder.timestamp;
			type = builder.type;
			details = builder.details;
		}

		internal class Builder
		{
			internal string ecrId;
			internal string terminalId;
			/// <summary>
			/// Build applies no default, so an unset timestamp leaves the event at
			/// DateTime.MinValue, and details may likewise stay null.
			/// </summary>
			internal DateTime timestamp;
			internal CommunicationErrorType type;
			internal string details;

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

			public Builder Type(CommunicationErrorType val)
			{
				type = val;
				return this;
			}

			public Builder Details(string val)
			{
				details = val;
				return this;
			}

			public CommunicationErrorEvent Build()
			{
				return new CommunicationErrorEvent(this);
			}
		}
	}
}
