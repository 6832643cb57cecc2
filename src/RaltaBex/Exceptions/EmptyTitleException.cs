/*
 * Marker exception with only a parameterless constructor and the default message.
 */
using System;
namespace RaltaBex.Exceptions
{
    public class EmptyTitleException : Exception
    {
        public EmptyTitleException()
        {
        }
    }
}
