/*
 * Assembles and validates the parameters for one payment transaction. The abstract Builder holds
 * every field with its defaults and runs the checks in Build. Each typed subclass fixes the
 * TransactionType in its constructor and re-exposes, under the new keyword, only the setters that
 * fit that transaction; these return the subclass type so chains keep working. Build validates
 * first and then calls the private constructor, which copies the builder's state and draws a
 * service id from IdGenerator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixdara.Vim.Api.Common;
using Ixdara.Vim.Api.Common.Token;
using Ixdara.Vim.Api.Common.TerminalScreen;
using Ixdara.Vim.Internal.Global;
using Ixdara.Vim.Internal.Util;
using Ixdara.Vim.Internal.Id;

namespace Ixdara.Vim.Api.Parameters
{
	public class TransactionParameters
	{
		private readonly TransactionType transactionType;
		private readonly string ecrId;
		private readonly string terminalId;
		private readonly string serviceId;
		private readonly TransactionId ecrTransactionId;
		private readonly TransactionId terminalTransactionId;
		private readonly TransactionId terminalCardInfoReference;
		private readonly CurrencyType currency;
		private readonly decimal amount;
		/// <summary>
		/// Null means no cashback was requested, and only PurchaseBuilder can set it.
		/// </summary>
		private readonly decimal? cashbackAmount;
		private readonly bool forceOffline;
		private readonly string ecrToGatewayData;
		private readonly string ecrToAcquirerData;
		/// <summary>
		/// Both lists are the builder's own List instances, not copies, so adding to the builder
		/// after Build also changes the lists seen through an earlier result.
		/// </summary>
		private readonly List<TokenRequest> tokenRequests;
		private readonly List<ScreenAddition> approvalScreenAdditions;

		public TransactionType TransactionType
		{
			get { return transactionType; }
		}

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

		public TransactionId TerminalCardInfoReference
		{
			get { return terminalCardInfoReference; }
		}

		public CurrencyType Currency
		{
			get { return currency; }
		}

		public decimal Amount
		{
			get { return amount; }
		}

		public decimal? CashbackAmount
		{
			get { return cashbackAmount; }
		}

		public bool ForceOffline
		{
			get { return forceOffline; }
		}

		public string EcrToGatewayData
		{
			get { return ecrToGatewayData; }
		}

		public string EcrToAcquirerData
		{
			get { return ecrToAcquirerData; }
		}

		public List<TokenRequest> TokenRequests
		{
			get { return tokenRequests; }
		}

		public List<ScreenAddition> ApprovalScreenAdditions
		{
			get { return approvalScreenAdditions; }
		}

		/// <summary>
		/// string.Join renders each entry through its ToString, and a null cashbackAmount prints as
		/// nothing after the equals sign.
		/// </summary>
		public override string ToString()
		{
			return "TransactionParameters{" +
				"transactionType=" + transactionType +
				", ecrId='" + ecrId + '\'' +
				", terminalId='" + terminalId + '\'' +
				", serviceId='" + serviceId + '\'' +
				", ecrTransactionId=" + ecrTransactionId +
				", terminalTransactionId=" + terminalTransactionId +
				", terminalCardInfoReference=" + terminalCardInfoReference +
				", currency=" + currency +
				", amount=" + amount +
				", cashbackAmount=" + cashbackAmount +
				", forceOffline=" + forceOffline +
				", ecrToGatewayData='" + ecrToGatewayData + '\'' +
				", ecrToAcquirerData='" + ecrToAcquirerData + '\'' +
				", tokenRequests=[" + string.Join(", ", tokenRequests) + "]" +
				", approvalScreenAdditions=[" + string.Join(", ", approvalScreenAdditions) + "]" +
				'}';
		}

		private TransactionParameters(Builder builder)
		{
			// Value cannot throw for the typed builders, since their constructors pass a non-null
			// TransactionType. currency.Value is safe to read because ValidateCurrency ran first
			// in Build.
			transactionType = builder.transactionType.Value;
			ecrId = builder.ecrId;
			terminalId = builder.terminalId;
			// The service id does not come from the builder: each constructed instance gets the
			// result of its own IdGenerator.NextId call, so two Build calls on one builder ask the
			// generator twice.
			serviceId = IdGenerator.NextId(IdType.Service);
			ecrTransactionId = builder.ecrTransactionId;
			terminalTransactionId = builder.terminalTransactionId;
			terminalCardInfoReference = builder.terminalCardInfoReference;
			currency = builder.currency.Value;
			amount = builder.amount;
			cashbackAmount = builder.cashbackAmount;
			forceOffline = builder.forceOffline;
			ecrToGatewayData = builder.ecrToGatewayData;
			ecrToAcquirerData = builder.ecrToAcquirerData;
			tokenRequests = builder.tokenRequests;
			approvalScreenAdditions = builder.approvalScreenAdditions;
		}

		/// <summary>
		/// Offers the only public routes to CashbackAmount and ForceOffline. Build then requires a
		/// valid EcrTransactionId, a positive Amount and an EcrId.
		/// </summary>
		public class PurchaseBuilder : Builder
		{
			public PurchaseBuilder()
				: base(TransactionType.Purchase)
			{
			}

			/// <summary>
			/// Each member here hides the protected base setter with new, calls it, and returns
			/// this as PurchaseBuilder so a chain never drops back to the base type.
			/// </summary>
			public new PurchaseBuilder EcrId(string ecrId)
			{
				base.EcrId(ecrId);
				return this;
			}

			public new PurchaseBuilder EcrTransactionId(TransactionId ecrTransactionId)
			{
				base.EcrTransactionId(ecrTransactionId);
				return this;
			}

			public new PurchaseBuilder TerminalCardInfoReference(TransactionId terminalCardInfoReference)
			{
				base.TerminalCardInfoReference(terminalCardInfoReference);
				return this;
			}

			public new PurchaseBuilder Currency(CurrencyType currency)
			{
				base.Currency(currency);
				return this;
			}

			public new PurchaseBuilder Amount(decimal amount)
			{
				base.Amount(amount);
				return this;
			}

			public new PurchaseBuilder CashbackAmount(decimal cashbackAmount)
			{
				base.CashbackAmount(cashbackAmount);
				return this;
			}

			public new PurchaseBuilder ForceOffline(bool forceOffline)
			{
				base.ForceOffline(forceOffline);
				return this;
			}

			public new PurchaseBuilder EcrToGatewayData(string ecrToGatewayData)
			{
				base.EcrToGatewayData(ecrToGatewayData);
				return this;
			}

			public new PurchaseBuilder EcrToAcquirerData(string ecrToAcquirerData)
			{
				base.EcrToAcquirerData(ecrToAcquirerData);
				return this;
			}

			public new PurchaseBuilder AddTokenRequest(TokenRequest tokenRequest)
			{
				base.AddTokenRequest(tokenRequest);
				return this;
			}

			public new PurchaseBuilder AddApprovalScreenAddition(ScreenAddition addition)
			{
				base.AddApprovalScreenAddition(addition);
				return this;
			}
		}

		/// <summary>
		/// Offers no Currency setter, so a reversal keeps the default from
		/// VimGlobal.DefaultCurrency. Reversal is the only type for which Build skips the
		/// EcrTransactionId check, and it also demands a non-blank TerminalId and a valid
		/// TerminalTransactionId.
		/// </summary>
		public class ReversalBuilder : Builder
		{
			public ReversalBuilder()
				: base(TransactionType.Reversal)
			{
			}

			public new ReversalBuilder EcrId(string ecrId)
			{
				base.EcrId(ecrId);
				return this;
			}

			public new ReversalBuilder EcrTransactionId(TransactionId ecrTransactionId)
			{
				base.EcrTransactionId(ecrTransactionId);
				return this;
			}

			public new ReversalBuilder TerminalId(string terminalId)
			{
				base.TerminalId(terminalId);
				return this;
			}

			public new ReversalBuilder TerminalTransactionId(TransactionId terminalTransactionId)
			{
				base.TerminalTransactionId(terminalTransactionId);
				return this;
			}

			public new ReversalBuilder Amount(decimal amount)
			{
				base.Amount(amount);
				return this;
			}
		}

		/// <summary>
		/// Refund accepts a TerminalTransactionId, but Build does not require one for this type. A
		/// valid EcrTransactionId, an EcrId and a positive Amount are still required.
		/// </summary>
		public class RefundBuilder : Builder
		{
			public RefundBuilder()
				: base(TransactionType.Refund)
			{
			}

			public new RefundBuilder EcrId(string ecrId)
			{
				base.EcrId(ecrId);
				return this;
			}

			public new RefundBuilder EcrTransactionId(TransactionId ecrTransactionId)
			{
				base.EcrTransactionId(ecrTransactionId);
				return this;
			}

			public new RefundBuilder TerminalTransactionId(TransactionId terminalTransactionId)
			{
				base.TerminalTransactionId(terminalTransactionId);
				return this;
			}

			public new RefundBuilder TerminalCardInfoReference(TransactionId terminalCardInfoReference)
			{
				base.TerminalCardInfoReference(terminalCardInfoReference);
				return this;
			}

			public new RefundBuilder Amount(decimal amount)
			{
				base.Amount(amount);
				return this;
			}

			public new RefundBuilder Currency(CurrencyType currency)
			{
				base.Currency(currency);
				return this;
			}

			public new RefundBuilder EcrToGatewayData(string ecrToGatewayData)
			{
				base.EcrToGatewayData(ecrToGatewayData);
				return this;
			}

			public new RefundBuilder EcrToAcquirerData(string ecrToAcquirerData)
			{
				base.EcrToAcquirerData(ecrToAcquirerData);
				return this;
			}

			public new RefundBuilder AddTokenRequest(TokenRequest tokenRequest)
			{
				base.AddTokenRequest(tokenRequest);
				return this;
			}

			public new RefundBuilder AddApprovalScreenAddition(ScreenAddition addition)
			{
				base.AddApprovalScreenAddition(addition);
				return this;
			}
		}

		/// <summary>
		/// Has no TerminalId or TerminalTransactionId setters, and validation asks only for the
		/// EcrTransactionId, EcrId, Amount and a currency.
		/// </summary>
		public class OneTimeReservationBuilder : Builder
		{
			public OneTimeReservationBuilder()
				: base(TransactionType.OneTimeReservation)
			{
			}

			public new OneTimeReservationBuilder EcrId(string ecrId)
			{
				base.EcrId(ecrId);
				return this;
			}

			public new OneTimeReservationBuilder EcrTransactionId(TransactionId ecrTransactionId)
			{
				base.EcrTransactionId(ecrTransactionId);
				return this;
			}

			public new OneTimeReservationBuilder TerminalCardInfoReference(TransactionId terminalCardInfoReference)
			{
				base.TerminalCardInfoReference(terminalCardInfoReference);
				return this;
			}

			public new OneTimeReservationBuilder Currency(CurrencyType currency)
			{
				base.Currency(currency);
				return this;
			}

			public new OneTimeReservationBuilder Amount(decimal amount)
			{
				base.Amount(amount);
				return this;
			}

			public new OneTimeReservationBuilder AddApprovalScreenAddition(ScreenAddition addition)
			{
				base.AddApprovalScreenAddition(addition);
				return this;
			}
		}

		/// <summary>
		/// Build requires a valid TerminalTransactionId for this type, just as for Reversal.
		/// TerminalId may be set but is not checked.
		/// </summary>
		public class ReservationCompletionBuilder : Builder
		{
			public ReservationCompletionBuilder()
				: base(TransactionType.ReservationCompletion)
			{
			}

			public new ReservationCompletionBuilder EcrId(string ecrId)
			{
				base.EcrId(ecrId);
				return this;
			}

			public new ReservationCompletionBuilder EcrTransactionId(TransactionId ecrTransactionId)
			{
				base.EcrTransactionId(ecrTransactionId);
				return this;
			}

			public new ReservationCompletionBuilder TerminalId(string terminalId)
			{
				base.TerminalId(terminalId);
				return this;
			}

			public new ReservationCompletionBuilder TerminalTransactionId(TransactionId terminalTransactionId)
			{
				base.TerminalTransactionId(terminalTransactionId);
				return this;
			}

			public new ReservationCompletionBuilder Currency(CurrencyType currency)
			{
				base.Currency(currency);
				return this;
			}

			public new ReservationCompletionBuilder Amount(decimal amount)
			{
				base.Amount(amount);
				return this;
			}

			public new ReservationCompletionBuilder AddApprovalScreenAddition(ScreenAddition addition)
			{
				base.AddApprovalScreenAddition(addition);
				return this;
			}
		}

		/// <summary>
		/// Setters are protected, so callers reach only those a subclass re-declares.
		/// EcrTransactionId is the exception, being public here as well as on every subclass.
		/// </summary>
		public abstract class Builder
		{
			/// <summary>
			/// Readonly and set once from the subclass constructor, so the type cannot change after
			/// a builder is made.
			/// </summary>
			internal readonly TransactionType? transactionType;
			internal string ecrId;
			internal string terminalId;
			internal TransactionId ecrTransactionId;
			internal TransactionId terminalTransactionId;
			internal TransactionId terminalCardInfoReference;
			/// <summary>
			/// Starts from VimGlobal.DefaultCurrency. If that is null and Currency is never called,
			/// Build throws.
			/// </summary>
			internal CurrencyType? currency = VimGlobal.DefaultCurrency;
			/// <summary>
			/// Left at zero unless Amount is called, and ValidateAmount rejects zero, so every
			/// builder must set an amount.
			/// </summary>
			internal decimal amount;
			internal decimal? cashbackAmount = null;
			internal bool forceOffline = false;
			internal string ecrToGatewayData;
			internal string ecrToAcquirerData;
			internal List<TokenRequest> tokenRequests = new List<TokenRequest>();
			internal List<ScreenAddition> approvalScreenAdditions = new List<ScreenAddition>();

			protected Builder(TransactionType transactionType)
			{
				this.transactionType = transactionType;
			}

			protected virtual Builder EcrId(string ecrId)
			{
				this.ecrId = ecrId;
				return this;
			}

			protected virtual Builder TerminalId(string terminalId)
			{
				this.terminalId = terminalId;
				return this;
			}

			public virtual Builder EcrTransactionId(TransactionId ecrTransactionId)
			{
				this.ecrTransactionId = ecrTransactionId;
				return this;
			}

			protected virtual Builder TerminalTransactionId(TransactionId terminalTransactionId)
			{
				this.terminalTransactionId = terminalTransactionId;
				return this;
			}

			protected virtual Builder TerminalCardInfoReference(TransactionId terminalCardInfoReference)
			{
				this.terminalCardInfoReference = terminalCardInfoReference;
				return this;
			}

			protected virtual Builder Amount(decimal amount)
			{
				this.amount = amount;
				return this;
			}

			protected virtual Builder CashbackAmount(decimal cashbackAmount)
			{
				this.cashbackAmount = cashbackAmount;
				return this;
			}

			protected virtual Builder Currency(CurrencyType currency)
			{
				this.currency = currency;
				return this;
			}

			protected virtual Builder ForceOffline(bool forceOffline)
			{
				this.forceOffline = forceOffline;
				return this;
			}

			protected virtual Builder EcrToGatewayData(string ecrToGatewayData)
			{
				this.ecrToGatewayData = ecrToGatewayData;
				return this;
			}

			protected virtual Builder EcrToAcquirerData(string ecrToAcquirerData)
			{
				this.ecrToAcquirerData = ecrToAcquirerData;
				return this;
			}

			/// <summary>
			/// Null entries are ignored, and an entry already in the list (by its Equals) is
			/// skipped, so adding the same request twice keeps one copy in insertion order.
			/// </summary>
			protected virtual Builder AddTokenRequest(TokenRequest tokenRequest)
			{
				if (tokenRequest != null && !tokenRequests.Contains(tokenRequest))
				{
					tokenRequests.Add(tokenRequest);
				}
				return this;
			}

			protected virtual Builder AddApprovalScreenAddition(ScreenAddition addition)
			{
				if (addition != null && !approvalScreenAdditions.Contains(addition))
				{
					approvalScreenAdditions.Add(addition);
				}
				return this;
			}

			/// <summary>
			/// Any ArgumentException from validation produces no result, and the builder keeps its
			/// state so it can be corrected and built again.
			/// </summary>
			public virtual TransactionParameters Build()
			{
				ValidateParameters();

				return new TransactionParameters(this);
			}

			/// <summary>
			/// Checks run in this fixed order and the first failure wins. For example, a builder
			/// with a zero amount and no EcrId reports the amount, because ValidateAmount runs
			/// before ValidateEcrId.
			/// </summary>
			private void ValidateParameters()
			{
				ValidateTransactionType();
				ValidateEcrTransactionId();
				ValidateAmount();
				ValidateCashbackAmount();
				ValidateCurrency();
				ValidateEcrId();
				ValidateTerminalId();
				ValidateTerminalTransactionId();
				ValidateEcrToGatewayData();
				ValidateEcrToAcquirerData();
			}

			private void ValidateAmount()
			{
				// The upper bound is inclusive: 99999999.999999 passes, while 100000000 compares
				// greater and throws. Zero and negatives are rejected next, so the accepted range
				// is above zero up to that bound.
				if (amount.CompareTo(99999999.999999m) > 0)
				{
					throw new ArgumentException("Amount " + amount + " is greater than maximum allowed amount " + 99999999.999999m);
				}
				else if (amount == 0)
				{
					throw new ArgumentException("Amount may not be zero.");
				}
				else if (amount < 0)
				{
					throw new ArgumentException("Amount cannot be less than zero.");
				}
			}

			private void ValidateCashbackAmount()
			{
				// Cashback must be zero or more and strictly below the total. With Amount 50, a
				// cashback of 20 passes, 50 throws, and 0 is allowed.
				if (cashbackAmount != null)
				{
					// Only purchases may carry cashback, which matches PurchaseBuilder being the
					// sole subclass that exposes the setter.
					if (transactionType != TransactionType.Purchase)
					{
						throw new ArgumentException("Cashback is only allowed for purchase transactions.");
					}
					else if (cashbackAmount < 0)
					{
						throw new ArgumentException("CashbackAmount cannot be less than zero.");
					}
					else if (cashbackAmount >= amount)
					{
						throw new ArgumentException("CashbackAmount " + cashbackAmount + " is greater than or equal to total amount " + amount);
					}
				}
			}

			private void ValidateCurrency()
			{
				if (currency == null)
				{
					throw new ArgumentException("Currency is required.");
				}
			}

			private void ValidateEcrTransactionId()
			{
				// Every type except Reversal needs a valid EcrTransactionId, while a reversal may
				// leave it null.
				if (transactionType != TransactionType.Reversal && IsTransactionIdInvalid(ecrTransactionId))
				{
					throw new ArgumentException("A valid EcrTransactionId is required. (Make sure DateTime.Kind is specified).");
				}
			}

			private void ValidateTransactionType()
			{
				// This cannot fail for the shown subclasses, which always pass a non-null type,
				// but it guards the .Value read in the constructor.
				if (transactionType == null)
				{
					throw new ArgumentException("TransactionType is required.");
				}
			}

			private void ValidateEcrId()
			{
				if (string.IsNullOrWhiteSpace(ecrId))
				{
					throw new ArgumentException("EcrId is required.");
				}
			}

			private void ValidateTerminalId()
			{
				// TerminalId is required only for reversals, and other types pass even when it is
				// blank.
				if (transactionType == TransactionType.Reversal && TerminalIdIsInvalid())
				{
					throw new ArgumentException("TerminalId is required.");
				}
			}

			private void ValidateTerminalTransactionId()
			{
				// Reversals and reservation completions must both carry a valid
				// TerminalTransactionId, while other types skip this check.
				if (transactionType == TransactionType.Reversal || transactionType == TransactionType.ReservationCompletion)
				{
					if (IsTransactionIdInvalid(terminalTransactionId))
					{
						throw new ArgumentException("A valid TerminalTransactionId is required. (Make sure DateTime.Kind is specified).");
					}
				}
			}

			private void ValidateEcrToGatewayData()
			{
				// Null data skips the check. Only non-null text must pass BytesUtil.CanUTF8Encode,
				// and rejected text is echoed in the message.
				if (ecrToGatewayData != null && !BytesUtil.CanUTF8Encode(ecrToGatewayData))
				{
					throw new ArgumentException("Invalid ecr-to-gateway data. Not possible to UTF-8 encode: " + ecrToGatewayData);
				}
			}

			private void ValidateEcrToAcquirerData()
			{
				if (ecrToAcquirerData != null && !BytesUtil.CanUTF8Encode(ecrToAcquirerData))
				{
					throw new ArgumentException("Invalid ecr-to-acquirer data. Not possible to UTF-8 encode: " + ecrToAcquirerData);
				}
			}

			private bool IsTransactionIdInvalid(TransactionId transId)
			{
				// An id counts as invalid when it is null, has a blank Id, or has a timestamp
				// equal to DateTime.MinValue or of Kind Unspecified. A DateTime built from a plain
				// constructor call without a DateTimeKind is Unspecified and fails, whereas
				// DateTime.UtcNow or DateTime.Now pass.
				return transId == null || string.IsNullOrWhiteSpace(transId.Id) || transId.Timestamp == DateTime.MinValue || transId.Timestamp.Kind == DateTimeKind.Unspecified;
			}

			private bool TerminalIdIsInvalid()
			{
				return string.IsNullOrWhiteSpace(terminalId);
			}
		}
	}
}
