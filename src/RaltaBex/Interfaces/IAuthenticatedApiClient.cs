/*
 * An IApiClient that also accepts a token through SetToken and returns a client.
 */
namespace RaltaBex.Interfaces
{
    public interface IAuthenticatedApiClient : IApiClient
    {
        IAuthenticatedApiClient SetToken(string token);
    }
}
