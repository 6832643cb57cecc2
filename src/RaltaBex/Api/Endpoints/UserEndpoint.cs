/*
 * Handles account calls that need no existing session: password login, registration and password
 * reset, plus account deletion. Login, Register and ResetPassword use the plain IApiClient
 * directly, while Delete goes through the protected caller. Login saves a token-only user first,
 * so that an auth retry inside ProfileEndpoint.GetUser can read the token from the current user.
 * It then fetches the full profile, copies the tokens onto it and replaces all stored users with
 * that one.
 */
using String = System.String;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using RaltaBex.Exceptions;
using RaltaBex.Exceptions.Http;
using RaltaBex.Interfaces;
using RaltaBex.Interfaces.ApiEndpoints;
using RaltaBex.Interfaces.Repositories;
using RaltaBex.Store.Models;
using FormUrlEncodedContent = System.Net.Http.FormUrlEncodedContent;
using MultipartFormDataContent = System.Net.Http.MultipartFormDataContent;
using StringContent = System.Net.Http.StringContent;

namespace RaltaBex.Api.Endpoints
{
    public class UserEndpoint : BaseEndpoint, IUserEndpoint
    {
        protected IApiClient client;
        private IProtectedEndpointCaller ProtectedCaller;

        public UserEndpoint(IApiClient client, IProtectedEndpointCaller caller)
        {
            this.client = client;
            ProtectedCaller = caller;
        }


        /// <summary>
        /// Exchanges email and password for an access and refresh token with a password grant on
        /// oauth/token, then builds the stored user from the profile fetch.
        /// </summary>
        public async Task<Store.Models.User> Login(string email, string password)
        {
            var response = await client.Post("oauth/token", new FormUrlEncodedContent(new[]{
                new KeyValuePair<String, String>("grant_type", "password"),
                new KeyValuePair<String, String>("client_id", "1"),
                new KeyValuePair<String, String>("client_secret", "YOUR_CLIENT_SECRET"),
                new KeyValuePair<String, String>("username", email),
                new KeyValuePair<String, String>("password", password),
            }));

            // Any status other than 200 is a failure. "invalid_credentials" and "Account not
            // activated" map to specific exceptions, and any other message becomes a plain
            // Exception.
            if (response.Status != System.Net.HttpStatusCode.OK)
            {
                if (response.ErrorMessage == "invalid_credentials")
                {
                    throw new IncorrectLogin();
                }
                else if (response.ErrorMessage == "Account not activated")
                {
                    throw new AccountNotVerifiedException();
                }
                else
                {
                    throw new Exception(response.ErrorMessage);
                }
            }

            var token = response.Payload["access_token"].ToObject<string>();
            var refreshToken = response.Payload["refresh_token"].ToObject<string>();

            Store.Models.User user = new RaltaBex.Store.Models.User()
            {
                Token = token,
                RefreshToken = refreshToken,
                Email = email,
            };

            //save new user before getting data
            await DI.Container.GetInstance<IUserRepository>().SaveUser(user);

            user = await DI.Container.GetInstance<IProfileEndpoint>().GetUser(token);

            // The fetched user is given the tokens from this login before it is saved.
            user.Token = token;
            user.RefreshToken = refreshToken;

            // Truncate clears every stored user, so the saved login is the only record.
            await DI.Container.GetInstance<IUserRepository>().Truncate();
            await DI.Container.GetInstance<IUserRepository>().SaveUser(user);

            return user;
        }

        /// <summary>
        /// Sends the fields as multipart strings, with terms as "1" or "0". On failure, the error
        /// fields are checked in the order email, password, terms, and the first one present
        /// decides the exception. For example, errors on both email and password raise an email
        /// exception. A failure with none of these fields returns false.
        /// </summary>
        public async Task<bool> Register(string name, string email, string password, bool termsAccepted)
        {
            var content = new MultipartFormDataContent();
            content.Add(new StringContent(name, Encoding.UTF8), "name");
            content.Add(new StringContent(email, Encoding.UTF8), "email");
            content.Add(new StringContent(password, Encoding.UTF8), "password");
            content.Add(new StringContent(termsAccepted ? "1" : "0", Encoding.UTF8), "terms");

            var response = await client.PostWithMultiPart("registration/register", content);
            if (!response.Success)
            {
                if (response.Payload?["errors"]?["email"] != null)
                {
                    // Only this exact text means the address is taken; any other email error is
                    // reported as an invalid address.
                    if (response.Payload["errors"]["email"][0].ToString() == "The email has already been taken.")
                    {
                        throw new EmailIsTakenException();
                    }

                    throw new InvalidEmailAddressException("");
                }

                if (response.Payload?["errors"]?["password"] != null)
                {
                    throw new PasswordNotOkException();
                }

                if (response.Payload?["errors"]?["terms"] != null)
                {
                    throw new TermsException();
                }
            }

            return response.Success;
        }

        public async Task<bool> ResetPassword(string email)
        {
            var response = await client.Post("auth/reset-password", new FormUrlEncodedContent(new[]{
                new KeyValuePair<String, String>("email", email)
            }));

            // Returns only the success flag. The response content is not read.
            return response.Success;
        }

        public async Task<bool> Delete(int userId)
        {
            // Sends DELETE users/{userId} through the protected caller and returns its success
            // flag with no retry.
            var response = await ProtectedCaller.PerformCall(
                apiClient => apiClient.Delete(string.Format("users/{0}", userId))
            );

            return response.Success;
        }
    }
}
