/*
 * Immutable pair of a token string and its expiry time, fixed by the constructor.
 */
using System;

namespace privoLio.AIIntegration.Service
{
    public class ApiToken
    {
        public string Value { get; }
        public DateTime Expiration { get; }

        public ApiToken(string value, DateTime expiration)
        {
            Value = value;
            Expiration = expiration;
        }
    }
}
