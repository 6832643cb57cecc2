/*
 * Serves as the base for the API clients. It hands out HTTP clients, builds endpoint addresses
 * from ConfigSettings.ApiUrl and turns replies into ApiResponse objects, while subclasses
 * implement the verbs. The HttpResponseMessage overload reads the body, parses it with the string
 * overload, then lets the HTTP status override the status found in the body and combines the two
 * success results.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using RaltaBex.Interfaces;
using RaltaBex.Store.Models.Posts;
using Newtonsoft.Json.Linq;

namespace RaltaBex.Api
{
    /// <summary>
    /// Base of the API clients: the HTTP clients, the endpoint addresses and the parsing of the answers.
    /// </summary>
    public abstract class Client : IApiClient
    {
        /// <summary>
        /// A single static HttpClient with a 60-second timeout, reused by every call of every
        /// subclass.
        /// </summary>
        private static readonly HttpClient SharedClient = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };

        protected HttpClient GetClient()
        {
            return SharedClient;
        }

        /// <summary>
        /// Each call makes a new client with a longer 120-second timeout, meant for downloads.
        /// </summary>
        protected HttpClient GetDownloadClient()
        {
            return new HttpClient { Timeout = TimeSpan.FromSeconds(120) };
        }

        protected string GetEndpoint(string resource)
        {
            return ConfigSettings.ApiUrl.TrimEnd('/') + "/" + resource.TrimStart('/');
        }

        protected async Task<ApiResponse> ParseResponse(HttpResponseMessage response)
        {
            var parsed = ParseResponse(await response.Content.ReadAsStringAsync());
            parsed.Status = response.StatusCode;
            // The reply counts as a success only when both the body and the HTTP status say so; a
            // 500 reply with {"success": true} fails.
            parsed.Success = parsed.Success && response.IsSuccessStatusCode;
            return parsed;
        }

        protected ApiResponse ParseResponse(string content)
        {
            var response = new ApiResponse();
            try
            {
                // For content that is not JSON, the raw text becomes ErrorMessage, Payload stays
                // null and Success is left unset.
                response.Payload = JToken.Parse(content);
            }
            catch (Exception)
            {
                response.ErrorMessage = content;
                return response;
            }

            if (response.Payload is JObject body)
            {
                // An explicit "success" field decides the result; without one, the result is
                // success when there is no "error" key. So {"error":"x"} fails and {"data":[]}
                // succeeds.
                response.Success = body.Value<bool?>("success") ?? body["error"] == null;
                // The error text is "error", else "message", else an empty string, so it is never
                // null for an object body.
                response.ErrorMessage = body.Value<string>("error") ?? body.Value<string>("message") ?? string.Empty;
                // An integer "status" in the body is kept, though the HttpResponseMessage overload
                // then replaces it.
                if (body["status"] != null && body["status"].Type == JTokenType.Integer)
                {
                    response.Status = (HttpStatusCode)body.Value<int>("status");
                }
            }
            else
            {
                // A JSON array or scalar has no success field, so it always counts as a success.
                response.Success = true;
            }
            return response;
        }

        public abstract Task<ApiResponse> Get(string resource);
        public abstract Task<ApiResponse> Delete(string resource);
        public abstract Task<ApiResponse> Patch(string resource, BaseModel model);
        public abstract Task<ApiResponse> Post(string resource, BaseModel model);
        public abstract Task<ApiResponse> Post(string resource, FormUrlEncodedContent payload = null);
        public abstract Task<ApiResponse> Post(string resource, string stringContent);
        public abstract Task<ApiResponse> PostWithMultiPart(string resource, MultipartFormDataContent payload = null);

        /// <summary>
        /// Subclasses that do not override this method throw NotSupportedException.
        /// </summary>
        public virtual Task<ApiResponse> PostAsync(string resource, string destination, FormUrlEncodedContent payload = null)
        {
            throw new NotSupportedException();
        }
    }
}
