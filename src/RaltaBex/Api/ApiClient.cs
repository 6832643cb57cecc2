/*
 * Sends unauthenticated HTTP calls and wraps each result in an ApiResponse. Every verb method
 * resolves the resource through GetEndpoint and sends it through GetClient(). A 404 becomes an
 * HttpNotFoundException, and any other response is handed to the inherited ParseResponse. Each
 * method catches every exception, including that 404 one and any thrown by ParseResponse, and
 * returns a failed ApiResponse instead. Callers therefore never receive exceptions and must check
 * Success. No Authorization header is added here.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using RaltaBex.Exceptions.Http;
using RaltaBex.Store.Models.Posts;
using Newtonsoft.Json.Linq;

namespace RaltaBex.Api
{
    /// <summary>
    /// This is the base API class which provides all the basic functions we will need.
    /// Extend this class if you want to add the methods for accessing an endpoint. 
    /// </summary>
    public class ApiClient : Client
    {
        /// <summary>
        /// A GET whose status is neither 404 nor thrown on is left for ParseResponse to judge, so a
        /// 500, for example, is not rejected by this method itself.
        /// </summary>
        public override async Task<ApiResponse> Get(string resource)
        {
            try
            {
                var result = await GetClient().GetAsync(GetEndpoint(resource));

                // The 404 check runs before ParseResponse, so a not-found body is never parsed.
                // Its ErrorMessage is the exception's default message, which names the type.
                if (result.StatusCode == System.Net.HttpStatusCode.NotFound)
                {
                    throw new HttpNotFoundException();
                }
                
                return await ParseResponse(result);
            }
            catch (Exception ex)
            {
                // In a failure result Payload stays null and Status keeps its OK initializer, so
                // Success and ErrorMessage are the only signals that the call failed.
                return new ApiResponse
                {
                    Success = false,
                    ErrorMessage = ex.Message,
                };
            }
        }

        public override async Task<ApiResponse> Delete(string resource)
        {
            try
            {
                var result = await GetClient().DeleteAsync(GetEndpoint(resource));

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
        /// The PATCH request is built by hand with the model's ToJson() output as its UTF-8 JSON
        /// body. A null model throws inside the try block and comes back as a failed response.
        /// </summary>
        public override async Task<ApiResponse> Patch(string resource, BaseModel model)
        {
            try
            {
                var request = new HttpRequestMessage(new HttpMethod("PATCH"), GetEndpoint(resource));
                request.Content = new StringContent(model.ToJson(), Encoding.UTF8, "application/json");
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
        /// Serializes the model with ToJson() and posts it as application/json. It uses the same
        /// 404 and catch handling as Get.
        /// </summary>
        public override async Task<ApiResponse> Post(string resource, BaseModel model)
        {
            try
            {
                var result = await GetClient().PostAsync(GetEndpoint(resource),
                    new StringContent(model.ToJson(), Encoding.UTF8, "application/json"));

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
        /// The caller's string is sent unchanged with an application/json content type. It is not
        /// checked to be JSON first.
        /// </summary>
        public override async Task<ApiResponse> Post(string resource, string stringContent)
        {
            try
            {
                var result = await GetClient().PostAsync(GetEndpoint(resource),
                    new StringContent(stringContent, Encoding.UTF8, "application/json"));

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
        /// A null payload, the default, sends the POST with no body.
        /// </summary>
        public override async Task<ApiResponse> Post(string resource, FormUrlEncodedContent payload = null)
        {
            try
            {
                var result = await GetClient().PostAsync(GetEndpoint(resource), payload);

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
        /// Same flow as the form overload, but with multipart content. A null payload again posts
        /// with no body.
        /// </summary>
        public override async Task<ApiResponse> PostWithMultiPart(string resource, MultipartFormDataContent payload = null)
        {
            try
            {
                var result = await GetClient().PostAsync(GetEndpoint(resource), payload);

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
    }
}
