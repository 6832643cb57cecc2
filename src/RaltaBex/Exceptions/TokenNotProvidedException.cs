/*
 * Thrown by SetToken when given a null or empty token.
 */
using System;
namespace RaltaBex.Exceptions
{
    public class TokenNotProvidedException : Exception
    {
        public TokenNotProvidedException()
        {
        }
    }
}
