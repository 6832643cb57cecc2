/*
 * Renews a user's access token by posting the refresh token as an OAuth refresh_token grant to
 * "oauth/token". It returns the new access and refresh tokens as a pair. A missing refresh token
 * or a rejected reply ends in UnableToRefreshToken.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using RaltaBex.Exceptions;
using RaltaBex.Interfaces;
using RaltaBex.Interfaces.ApiEndpoints;

namespace RaltaBex.Api.Endpoints
{
    public class AuthenticatedUser : IAuthenticatedUser
    {
        private readonly IApiClient client;

        public AuthenticatedUser(IApiClient client)
        {
            this.client = client;
        }

        public async Task<(string token, string refreshToken)> RenewToken(Store.Models.User user)
        {
            // A null user or an empty refresh token throws before any request is sent.
            if (string.IsNullOrEmpty(user?.RefreshToken))
            {
                throw new UnableToRefreshToken();
            }

            var response = await client.Post("oauth/token", new FormUrlEncodedContent(new[]{
                new KeyValuePair<string, string>("grant_type", "refresh_token"),
                new KeyValuePair<string, string>("client_id", "1"),
                new KeyValuePair<string, string>("client_secret", "YOUR_CLIENT_SECRET"),
                new KeyValuePair<string, string>("refresh_token", user.RefreshToken),
            }));

            // Accepts only an HTTP 200 status together with an access_token in the payload.
            if (response.Status != System.Net.HttpStatusCode.OK || response.Payload?["access_token"] == null)
            {
                throw new UnableToRefreshToken();
            }

            return (response.Payload["access_token"].ToObject<string>(), response.Payload["refresh_token"].ToObject<string>());
        }
    }
}
