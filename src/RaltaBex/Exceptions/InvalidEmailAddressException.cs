/*
 * Exception that stores its optional details text under Data["message"], not in Message.
 */
using System;
namespace RaltaBex.Exceptions
{
    public class InvalidEmailAddressException : Exception
    {
        public InvalidEmailAddressException(string details = "")
        {
            this.Data["message"] = details;
        }
    }
}
