/*
 * Marker exception with no fields, only the default message.
 */
using System;
namespace RaltaBex.Exceptions
{
    public class PasswordNotOkException : Exception
    {
        public PasswordNotOkException()
        {
        }
    }
}
