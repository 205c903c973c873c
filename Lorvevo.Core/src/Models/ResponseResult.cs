/*
 * Carries the outcome of an HTTP call: the status code, a typed result, the response headers and
 * optional error details, all fixed at construction.
 */
using System.Net;
using System.Net.Http.Headers;

namespace Lorvevo.Models
{
    public class ResponseResultGeneric<T>
    {
        public T Result { get; private set; }

        public HttpStatusCode StatusCode { get; private set; }

        public string ErrorMessage { get; private set; }

        public int ErrorCode { get; private set; }

        public bool ShowToUser { get; private set; }

        public HttpResponseHeaders Headers { get; private set; }

        /// <summary>
        /// Only statusCode is required. With the defaults, Result is default(T) (null for reference
        /// types), ErrorCode is -1 and ShowToUser is false.
        /// </summary>
        public ResponseResultGeneric(HttpStatusCode statusCode, T result = default(T), HttpResponseHeaders headers = null, string errorMessage = null, int errorCode = -1, bool showToUser = false)
        {
            Result = result;
            StatusCode = statusCode;
            Headers = headers;
            ErrorMessage = errorMessage;
            ErrorCode = errorCode;
            ShowToUser = showToUser;
        }
    }
}
