/*
 * Sends calls that carry a bearer token held in the Token field, which SetToken sets and
 * BuildRequest copies into each request's Authorization header. Most verb methods read the body as
 * a string and pass it to the string overload of ParseResponse without looking at the status code.
 * The raw-string Post instead rejects 404 and parses the response object, like ApiClient.
 * PostAsync downloads a POST response to a file through GetDownloadClient, with the token set as a
 * default header on that client for the duration of the call. Every method turns exceptions into a
 * failed ApiResponse that carries the exception message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using RaltaBex.Exceptions;
using RaltaBex.Exceptions.Http;
using RaltaBex.Interfaces;
using RaltaBex.Store.Models.Posts;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RaltaBex.Api
{
    public class AuthenticatedApiClient : Client, IAuthenticatedApiClient
    {
        /// <summary>
        /// Builds a tokened DELETE request and passes the body text to ParseResponse. Status codes,
        /// including 404, are not checked here.
        /// </summary>
        public override async Task<ApiResponse> Delete(string resource)
        {
            try
            {
                var request = BuildRequest(resource, HttpMethod.Delete);
                var result = await GetClient().SendAsync(request);
                string content = await result.Content.ReadAsStringAsync();

                return ParseResponse(content);
            }
            catch (Exception ex)
            {
                return new ApiResponse
                {
                    Success = false,
                    ErrorMessage = ex.Message,
                };
            }
        }

        /// <summary>
        /// Sends model.ToJson() as the UTF-8 JSON body of a tokened PATCH request. The outcome is
        /// judged only from the body text.
        /// </summary>
        public override async Task<ApiResponse> Patch(string resource, BaseModel model)
        {
            try
            {
                var request = BuildRequest(resource, new HttpMethod("PATCH"));
                request.Content = new StringContent(model.ToJson(), Encoding.UTF8, "application/json");
                var result = await GetClient().SendAsync(request);
                string content = await result.Content.ReadAsStringAsync();

                return ParseResponse(content);
            }
            catch (Exception ex)
            {
                return new ApiResponse
                {
                    Success = false,
                    ErrorMessage = ex.Message,
                };
            }
        }

        /// <summary>
        /// Tokened GET. The body string is parsed whatever the status code.
        /// </summary>
        public override async Task<ApiResponse> Get(string resource)
        {
            try
            {
                var result = await GetClient().SendAsync(BuildRequest(resource, HttpMethod.Get));
                var content = await result.Content.ReadAsStringAsync();

                return ParseResponse(content);
            }
            catch (Exception ex)
            {
                return new ApiResponse
                {
                    Success = false,
                    ErrorMessage = ex.Message,
                };
            }
        }
        
        /// <summary>
        /// Tokened POST whose JSON body comes from the model's ToJson(). A null payload fails
        /// inside the try block and returns Success false.
        /// </summary>
        public override async Task<ApiResponse> Post(string resource, BaseModel payload)
        {
            try
            {
                var request = BuildRequest(resource, new HttpMethod("POST"));
                request.Content = new StringContent(payload.ToJson(), Encoding.UTF8, "application/json");
                var result = await GetClient().SendAsync(request);
                
                string content = await result.Content.ReadAsStringAsync();

                return ParseResponse(content);
            }
            catch (Exception ex)
            {
                return new ApiResponse
                {
                    Success = false, 
                    ErrorMessage = ex.Message,
                };
            }
        }

        /// <summary>
        /// A null form payload leaves Content unset, so the POST goes out without a body.
        /// </summary>
        public override async Task<ApiResponse> Post(string resource, FormUrlEncodedContent payload = null)
        {
            try
            {
                var request = BuildRequest(resource, new HttpMethod("POST"));
                
                if (payload != null)
                {
                    request.Content = payload;
                }

                var result = await GetClient().SendAsync(request);
                string content = await result.Content.ReadAsStringAsync();

                return ParseResponse(content);
            }
            catch (Exception ex)
            {
                return new ApiResponse
                {
                    Success = false, 
                    ErrorMessage = ex.Message,
                };
            }
        }
        
        /// <summary>
        /// Unlike the other verbs here, this one checks for 404 and hands the whole response object
        /// to ParseResponse.
        /// </summary>
        public override async Task<ApiResponse> Post(string resource, string stringContent)
        {
            try
            {
                var request = BuildRequest(resource, new HttpMethod("POST"));
                request.Content = new StringContent(stringContent, Encoding.UTF8, "application/json");
                var result = await GetClient().SendAsync(request);
                
                if (result.StatusCode == System.Net.HttpStatusCode.NotFound)
                {
                    throw new HttpNotFoundException();
                }
                
                return await ParseResponse(result);
            }
            catch (Exception ex)
            {
                return new ApiResponse
                {
                    Success = false,
                    ErrorMessage = ex.Message,
                };
            }
        }
        
        /// <summary>
        /// Multipart POST with the token header. A null payload sends no body.
        /// </summary>
        public override async Task<ApiResponse> PostWithMultiPart(string resource, MultipartFormDataContent payload = null)
        {
            try
            {
                var request = BuildRequest(resource, new HttpMethod("POST"));
                if (payload != null)
                {
                    request.Content = payload;
                }
                var result = await GetClient().SendAsync(request);
                string content = await result.Content.ReadAsStringAsync();

                return ParseResponse(content);
            }
            catch (Exception ex)
            {
                return new ApiResponse
                {
                    Success = false,
                    ErrorMessage = ex.Message,
                };
            }
        }
        
        /// <summary>
        /// Starts empty, so any call made before SetToken sends the header "Bearer " with no token.
        /// </summary>
        string Token = "";

        /// <summary>
        /// Returns this so a token can be set and a call made in one chain.
        /// </summary>
        public IAuthenticatedApiClient SetToken(string token)
        {
            // The token is stored before it is checked, so a null or empty value still replaces
            // the previous token before the exception is thrown.
            Token = token;

            if (Token == null || Token == "")
            {
                throw new TokenNotProvidedException();
            }

            return this;
        }

        /// <summary>
        /// Build a request with the token in the header.
        /// </summary>
        private HttpRequestMessage BuildRequest(string resource, HttpMethod method)
        {
            // new Uri needs an absolute address from GetEndpoint. A relative one throws
            // UriFormatException, which the calling method turns into a failed response.
            var request = new HttpRequestMessage
            {
                RequestUri = new Uri(GetEndpoint(resource)),
                Method = method,
            };

            // The header is added per request, so a later SetToken affects only requests built
            // after it.
            request.Headers.Add("Authorization", "Bearer " + Token);
            return request;
        }

        /// <summary>
        /// Downloads the POST response body to the destination file. The request from BuildRequest
        /// is used only for its URI. The payload is posted directly through the download client,
        /// which gets the token on its default headers.
        /// </summary>
        public override async Task<ApiResponse> PostAsync(string resource, string destination, FormUrlEncodedContent payload = null)
        {
            try
            {
                var request = BuildRequest(resource, new HttpMethod("POST"));
                
                if (payload != null)
                {
                    request.Content = payload;
                }
                var client = GetDownloadClient();
                // A FormatException from adding the header is swallowed, and the download goes
                // ahead.
                try {
                    client.DefaultRequestHeaders.Add("Authorization", "Bearer " + Token);
                } catch (FormatException) { }
                var result = await client.PostAsync(request.RequestUri, payload);

                // Any status other than 200, including other 2xx codes, is thrown and reported as
                // a failed response.
                if (result.StatusCode != System.Net.HttpStatusCode.OK)
                    throw new Exception("Download media file Failed with Status code: " + result.StatusCode);
                
                var contentStream = await result.Content.ReadAsStreamAsync();
                using (var fileStream = File.Create(destination))
                {
                    // Rewinds the content stream to its start before copying it into the file.
                    contentStream.Seek(0, SeekOrigin.Begin);
                    await contentStream.CopyToAsync(fileStream);

                    // A zero-byte download fails. The empty file already created at destination is
                    // left on disk.
                    if (fileStream.Length == 0) {
                        throw new Exception("Empty file");
                    }
                }

                // The header is removed only on this success path. If an exception is thrown
                // earlier, the Authorization header stays on the download client.
                client.DefaultRequestHeaders.Remove("Authorization");

                // On success, Payload is a fixed JSON object with success set to true, and
                // FileDestination holds the written path.
                return new ApiResponse
                {
                    Success = true,
                    FileDestination = destination,
                
                    Payload = JToken.Parse(@"{""success"":true}"),
                };
            }
            catch (Exception ex)
            {
                // Failure result. FileDestination stays null.
                return new ApiResponse
                {
                    Success = false, 
                    ErrorMessage = ex.Message,
                };
            }
        }
    }
}
