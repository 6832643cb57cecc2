/*
 * Public exception for a failed token refresh, offering the parameterless, message, message with
 * inner exception and serialization constructors.
 */
using System;
using System.Runtime.Serialization;

namespace RaltaBex.Exceptions
{
    public class UnableToRefreshToken : Exception
    {
        public UnableToRefreshToken()
        {
        }

        public UnableToRefreshToken(string message) : base(message)
        {
        }

        public UnableToRefreshToken(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected UnableToRefreshToken(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
