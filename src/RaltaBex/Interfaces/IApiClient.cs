/*
 * Declares asynchronous calls on a resource string, each returning an ApiResponse; request bodies
 * may be a BaseModel, form fields, multipart data or a raw string.
 */
using System.Net.Http;
using System.Threading.Tasks;
using RaltaBex.Api;
using RaltaBex.Store.Models.Posts;

namespace RaltaBex.Interfaces
{
    public interface IApiClient
    {
        Task<ApiResponse> Get(string resource);
        Task<ApiResponse> Delete(string resource);
        Task<ApiResponse> Patch(string resource, BaseModel model);
        Task<ApiResponse> Post(string resource, BaseModel model);
        Task<ApiResponse> Post(string resource, FormUrlEncodedContent payload = null);
        Task<ApiResponse> PostWithMultiPart(string resource, MultipartFormDataContent payload = null);
        Task<ApiResponse> Post(string resource, string stringContent);
        /// <summary>
        /// Takes a separate destination string alongside the resource.
        /// </summary>
        Task<ApiResponse> PostAsync(string resource, string destination, FormUrlEncodedContent payload = null);
    }
}
