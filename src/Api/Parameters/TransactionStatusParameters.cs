/*
 * Collects and checks the parameters for a transaction status request: an ECR id, a reference
 * service id and a TransactionStatusType. The public Builder takes each value through chained
 * setters. Build validates all three in order, throwing ArgumentException on the first missing
 * one, and only then calls the private constructor.
 */
using System;
using Ixdara.Vim.Api.Common;

namespace Ixdara.Vim.Api.Parameters
{
	public class TransactionStatusParameters
	{
		private readonly string ecrId;
		private readonly string referenceServiceId;
		private readonly TransactionStatusType transactionStatusType;

		public string EcrId
		{
			get { return ecrId; }
		}

		public string ReferenceServiceId
		{
			get { return referenceServiceId; }
		}

		/// <summary>
		/// Declared nullable although the backing field is not, so a built instance always returns
		/// a value here.
		/// </summary>
		public TransactionStatusType? TransactionStatusType
		{
			get { return transactionStatusType; }
		}

		public override string ToString()
		{
			return "TransactionStatusParameters{" +
				"ecrId='" + ecrId + '\'' +
				", referenceServiceId='" + referenceServiceId + '\'' +
				", transactionStatusType=" + transactionStatusType +
				'}';
		}

		private TransactionStatusParameters(Builder builder)
		{
			ecrId = builder.ecrId;
			referenceServiceId = builder.referenceServiceId;
			// Value is safe to read because Build rejects a null TransactionStatusType before this
			// constructor runs.
			transactionStatusType = builder.transactionStatusType.Value;
		}

		public class Builder
		{
			internal string ecrId;
			internal string referenceServiceId;
			internal TransactionStatusType? transactionStatusType;

			public Builder EcrId(string ecrId)
			{
				this.ecrId = ecrId;
				return this;
			}

			public Builder ReferenceServiceId(string referenceServiceId)
			{
				this.referenceServiceId = referenceServiceId;
				return this;
			}

			/// <summary>
			/// Accepts null, which is kept until Build reports it as missing.
			/// </summary>
			public Builder TransactionStatusType(TransactionStatusType? transactionStatusType)
			{
				this.transactionStatusType = transactionStatusType;
				return this;
			}

			public TransactionStatusParameters Build()
			{
				ValidateEcrId();
				ValidateReferenceServiceId();
				ValidateTransactionStatusType();
				return new TransactionStatusParameters(this);
			}

			private void ValidateEcrId()
			{
				if (string.IsNullOrWhiteSpace(ecrId))
				{
					throw new ArgumentException("EcrId is required.");
				}
			}

			private void ValidateReferenceServiceId()
			{
				if (string.IsNullOrWhiteSpace(referenceServiceId))
				{
					throw new ArgumentException("ReferenceServiceId is required.");
				}
			}

			private void ValidateTransactionStatusType()
			{
				if (transactionStatusType == null)
				{
					throw new ArgumentException("TransactionStatusType is required.");
				}
			}
		}
	}
}
