/*
 * Internal exception for terms handling, with parameterless, message, inner-exception and
 * serialization constructors.
 */
using System;
using System.Runtime.Serialization;

namespace RaltaBex.Exceptions
{
    internal class TermsException : Exception
    {
        public TermsException()
        {
        }

        public TermsException(string message) : base(message)
        {
        }

        public TermsException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected TermsException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
