/*
 * An empty abstract base class with no members.
 */
namespace RaltaBex.Api.Endpoints
{
    public abstract class BaseEndpoint
    {
    }
}
