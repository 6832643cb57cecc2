/*
 * Delegates taking an authenticated client and returning a response or raw bytes.
 */
using System.Threading.Tasks;
using RaltaBex.Interfaces;

namespace RaltaBex.Api {
    public delegate Task<ApiResponse> CallerEvent(IAuthenticatedApiClient Client);

    public delegate Task<byte[]> DataCallerEvent(IAuthenticatedApiClient Client);
}
