/*
 * Thrown by the clients on a 404 and caught into ErrorMessage.
 */
using System;
namespace RaltaBex.Exceptions.Http
{
    public class HttpNotFoundException : Exception
    {
        public HttpNotFoundException()
        {
        }
    }
}
