/*
 * User id and password credentials built through a chained Builder. Build rejects a null, empty or
 * whitespace-only value for either field, checking the user id first. ToString masks the password
 * as ****, so the password text is never printed.
 */
using System;

namespace Ixdara.Vim.Api.Common.Credentials
{
    /// <summary>
    /// Credentials consisting of a user id and password.
    /// </summary>
    public class UserPassCredentials : Credentials
    {
        private readonly string userId;
        private readonly string password;

        public string UserId
        {
            get { return userId; }
        }

        public string Password
        {
            get { return password; }
        }

        public override string ToString()
        {
            return "UserPassCredentials{" +
                "userId='" + userId + '\'' +
                ", password='" + (password == null ? null : "****") + '\'' +
                '}';
        }
        
        private UserPassCredentials(Builder builder)
        {
            userId = builder.userId;
            password = builder.password;
        }

        public class Builder
        {
            internal string userId;
            internal string password;

            public Builder()
            {
            }

            public Builder UserId(string val)
            {
                userId = val;
                return this;
            }
            
            public Builder Password(string val)
            {
                password = val;
                return this;
            }
        
            public UserPassCredentials Build()
            {
                ValidateParameters();
                return new UserPassCredentials(this);
            }

            private void ValidateParameters()
            {
                // Only the first failure is reported: if both fields are blank, the message names
                // UserId.
                ValidateUserId();
                ValidatePassword();
            }

            private void ValidateUserId()
            {
                if (string.IsNullOrWhiteSpace(userId))
                {
                    throw new ArgumentException("UserId is required.");
                }
            }

            private void ValidatePassword()
            {
                if (string.IsNullOrWhiteSpace(password))
                {
                    throw new ArgumentException("Password is required.");
                }
            }
        }
    }
}
