/*
 * Marker exception with no data of its own and the default message.
 */
using System;
namespace RaltaBex.Exceptions
{
    public class EmptyInputException : Exception
    {
        public EmptyInputException()
        {
        }
    }
}
