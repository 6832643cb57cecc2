/*
 * Internal exception for a failed login, offering the parameterless, message, inner-exception and
 * serialization constructors.
 */
using System;
using System.Runtime.Serialization;

namespace RaltaBex.Exceptions
{
    internal class IncorrectLogin : Exception
    {
        public IncorrectLogin()
        {
        }

        public IncorrectLogin(string message) : base(message)
        {
        }

        public IncorrectLogin(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected IncorrectLogin(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
