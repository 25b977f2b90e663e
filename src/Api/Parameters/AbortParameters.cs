/*
 * Holds the ECR id for an abort request. The nested Builder collects the id through a chained
 * setter, and Build creates the object only when the id has visible characters.
 */
using System;
namespace Ixdara.Vim.Api.Parameters
{
	public class AbortParameters
	{
		private readonly string ecrId;

		public string EcrId { get { return ecrId; } }

		public override string ToString()
		{
			return "AbortParameters{" +
					"ecrId='" + ecrId + '\'' +
					'}';
		}

		private AbortParameters(Builder builder)
		{
			ecrId = builder.ecrId;
		}

		public class Builder
		{
			internal string ecrId;

			public Builder()
			{
			}

			public Builder EcrId(string ecrId)
			{
				this.ecrId = ecrId;
				return this;
			}

			public AbortParameters Build() {
				ValidateEcrId();

				return new AbortParameters(this);
			}

			private void ValidateEcrId() {
				// Null, empty and whitespace-only ids such as "  " all throw here.
				if (string.IsNullOrWhiteSpace(this.ecrId))
                {
                    throw new System.ArgumentException("EcrId is required.");
                }
			}
		}
	}
}
