/*
 * Exception for an unverified account, with the four standard constructors: parameterless,
 * message, message with inner exception, and serialization.
 */
using System;
using System.Runtime.Serialization;

namespace RaltaBex.Exceptions
{
    public class AccountNotVerifiedException : Exception
    {
        public AccountNotVerifiedException() {}

        public AccountNotVerifiedException(string message) : base(message) {}

        public AccountNotVerifiedException(string message, Exception innerException) : base(message, innerException) {}

        protected AccountNotVerifiedException(SerializationInfo info, StreamingContext context) : base(info, context) {}
    }
}
