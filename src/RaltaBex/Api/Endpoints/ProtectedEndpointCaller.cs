/*
 * Runs API calls with the current user's token. PerformCall sets that token on the authenticated
 * client and runs the caller. If the reply is unauthenticated, it renews the token, saves the user
 * and runs the caller once more, then returns the second reply as it is. PerformDataCall makes a
 * single attempt with no renewal.
 */
using System.Net;
using System.Threading.Tasks;
using RaltaBex.Interfaces;
using RaltaBex.Interfaces.ApiEndpoints;
using RaltaBex.Interfaces.Repositories;

namespace RaltaBex.Api.Endpoints
{
    /// <summary>
    /// Calls a protected endpoint with the current user's token; an expired token is renewed once with the refresh token.
    /// </summary>
    public class ProtectedEndpointCaller : IProtectedEndpointCaller
    {
        private readonly IAuthenticatedApiClient client;
        private readonly IAuthenticatedUser authenticatedUser;
        private readonly IUserRepository users;

        public ProtectedEndpointCaller(IAuthenticatedApiClient client, IAuthenticatedUser authenticatedUser, IUserRepository users)
        {
            this.client = client;
            this.authenticatedUser = authenticatedUser;
            this.users = users;
        }

        public async Task<ApiResponse> PerformCall(CallerEvent caller)
        {
            var user = await users.CurrentUser();
            // Without a current user, the call goes out with a null token.
            var response = await caller(client.SetToken(user?.Token));

            if (IsUnauthenticated(response))
            {
                // Errors from renewal, such as UnableToRefreshToken when AuthenticatedUser finds
                // no refresh token, pass out of PerformCall unhandled.
                await Renew(user);
                // The caller runs a second time here, so it must be safe to repeat.
                response = await caller(client.SetToken(user.Token));
            }
            return response;
        }

        public async Task<byte[]> PerformDataCall(DataCallerEvent caller)
        {
            var user = await users.CurrentUser();
            return await caller(client.SetToken(user?.Token));
        }

        private static bool IsUnauthenticated(ApiResponse response)
        {
            // Either an HTTP 401 or a body message of "unauthenticated." in any letter case
            // counts; the trailing period is part of the match.
            return response.Status == HttpStatusCode.Unauthorized || response.ErrorMessage?.ToLower() == "unauthenticated.";
        }

        private async Task Renew(Store.Models.User user)
        {
            var (token, refreshToken) = await authenticatedUser.RenewToken(user);
            // The user object itself is updated before saving, so the retry reads the new token
            // from it.
            user.Token = token;
            user.RefreshToken = refreshToken;
            await users.SaveUser(user);
        }
    }
}
