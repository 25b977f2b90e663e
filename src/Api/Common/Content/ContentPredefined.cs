/*
 * Immutable wrapper for one integer reference id that selects predefined content. It is created
 * through a chained Builder whose Build does no checks.
 */
namespace Ixdara.Vim.Api.Common.Content
{
    /// <summary>
    /// Predefined content to be sent as part of request or as display instructions.
    /// </summary>
    public class ContentPredefined
    {
        private readonly int referenceId;

        public int ReferenceId
        {
            get { return referenceId; }
        }

        public override string ToString()
        {
            return "ContentPredefined{" +
                   "referenceId=" + referenceId +
                   '}';
        }

        private ContentPredefined(Builder builder)
        {
            referenceId = builder.referenceId;
        }

        public class Builder
        {
            /// <summary>
            /// If ReferenceId is never called, the id stays 0, and Build accepts it like any other
            /// int value.
            /// </summary>
            internal int referenceId;

            public Builder()
            {
            }

            public Builder ReferenceId(int val)
            {
                referenceId = val;
                return this;
            }
         
            public ContentPredefined Build()
            {
                return new ContentPredefined(this);
            }
        }
    }
}
