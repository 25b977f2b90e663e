/*
 * Represents an immutable card event from a terminal: the ECR and terminal it belongs to, when it
 * occurred and its CardEventType. Values are gathered in the nested Builder through chained
 * setters, and Build creates the event through the private constructor, which copies them
 * unchanged.
 */
using System;
using Ixdara.Vim.Api.Common;
using Ixdara.Vim.Api.Common.TerminalScreen;

namespace Ixdara.Vim.Api.Events
{
	public class CardEvent
	{
		private readonly string ecrId;
		private readonly string terminalId;
		private readonly DateTime timestamp;
		private readonly CardEventType type;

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
		
		public CardEventType Type
		{
			get { return type; }
		}

		public override string ToString()
		{
			// Null strings print as nothing between the quotes, since C# concatenation turns null
			// into an empty string.
			return "CardEvent{" +
				"ecrId='" + ecrId + '\'' +
				", terminalId='" + terminalId + '\'' +
				", timestamp=" + timestamp +
				", type=" + type +
				'}';
		}

		private CardEvent(Builder builder)
		{
			ecrId = builder.ecrId;
			terminalId = builder.terminalId;
			timestamp = builder.timestamp;
			type = builder.type;
		}

		internal class Builder
		{
			/// <summary>
			/// Build applies no default, so an event built without calling Timestamp has
			/// DateTime.MinValue.
			/// </summary>
			internal DateTime timestamp;
			internal string terminalId;
			internal CardEventType type;
			internal string ecrId;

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

			public Builder Type(CardEventType val)
			{
				type = val;
				return this;
			}

			public CardEvent Build()
			{
				return new CardEvent(this);
			}
		}
	}
}
