/*
 * Marker exception in the repository namespace, with the default message only.
 */
using System;
namespace RaltaBex.Exceptions.Repository
{
    public class NotFoundException : Exception
    {
        public NotFoundException()
        {
        }
    }
}
