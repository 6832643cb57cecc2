/*
 * Carries the result of a client call: a success flag, parsed JSON payload, download path, error
 * text and HTTP status.
 */
using System.Net;
using Newtonsoft.Json.Linq;

namespace RaltaBex.Api
{
    public class ApiResponse
    {
        public bool Success { get; set; }

        public JToken Payload { get; set; }

        public string FileDestination { get; set; }

        public string ErrorMessage { get; set; } = string.Empty;

        public HttpStatusCode Status = HttpStatusCode.OK;
    }
}
