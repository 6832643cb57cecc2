/*
 * Internal exception for bad input, with parameterless, message, inner-exception and serialization
 * constructors.
 */
using System;
using System.Runtime.Serialization;

namespace RaltaBex.Exceptions
{
    internal class InputIncorrect : Exception
    {
        public InputIncorrect()
        {
        }

        public InputIncorrect(string message) : base(message)
        {
        }

        public InputIncorrect(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected InputIncorrect(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
