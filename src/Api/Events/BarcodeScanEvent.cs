/*
 * Holds an immutable record of a barcode scan reported by a terminal, with the ECR and terminal
 * identifiers, the time and the scanned Barcode. The nested Builder collects each value through
 * chained setters, and Build passes itself to the private constructor, which copies all four
 * fields.
 */
using System;
using Ixdara.Vim.Api.Common;
using Ixdara.Vim.Api.Common.TerminalScreen;

namespace Ixdara.Vim.Api.Events
{
	public class BarcodeScanEvent
	{
		private readonly string ecrId;
		private readonly string terminalId;
		private readonly DateTime timestamp;
		private readonly Barcode barcode;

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

		public Barcode Barcode
		{
			get { return barcode; }
		}

		public override string ToString()
		{
			return "BarcodeScanEvent{" +
				"ecrId='" + ecrId + '\'' +
				", terminalId='" + terminalId + '\'' +
				", timestamp=" + timestamp +
				", barcode=" + barcode +
				'}';
		}

		private BarcodeScanEvent(Builder builder)
		{
			ecrId = builder.ecrId;
			terminalId = builder.terminalId;
			timestamp = builder.timestamp;
			barcode = builder.barcode;
		}

		internal class Builder
		{
			/// <summary>
			/// This is not nullable and Build gives it no default, so if Timestamp is never called
			/// the event carries default(DateTime), which is DateTime.MinValue.
			/// </summary>
			internal DateTime timestamp;
			internal Barcode barcode;
			internal string ecrId;
			internal string terminalId;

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

			public Builder Barcode(Barcode val)
			{
				barcode = val;
				return this;
			}

			public BarcodeScanEvent Build()
			{
				return new BarcodeScanEvent(this);
			}
		}
	}
}
