using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace ObdaRo
{
    public static class Http
    {

        /// <summary>
        /// Picks the request by comparing T with four supported types at run time;
        /// httpCompletionOption is used only when T is HttpResponseMessage.
        /// </summary>
        public static async Task<T> GetAsync<T>(string requestUri, HttpCompletionOption httpCompletionOption = HttpCompletionOption.ResponseHeadersRead)
        {
            using (HttpClient httpClient = new HttpClient())
            {
                if (typeof(T) == typeof(string))
                {
                    // The cast through object is needed because the compiler cannot convert string
                    // straight to an open generic T; the same pattern applies in every branch.
                    return (T)(object)await httpClient.GetStringAsync(requestUri);
                }
                else if (typeof(T) == typeof(byte[]))
                {
                    return (T)(object)await httpClient.GetByteArrayAsync(requestUri);
                }
                else if (typeof(T) == typeof(Stream))
                {
                    return (T)(object)await httpClient.GetStreamAsync(requestUri);
                }
                else if (typeof(T) == typeof(HttpResponseMessage))
                {
                    return (T)(object)await httpClient.GetAsync(requestUri, httpCompletionOption);
                }
            }
            // Reached only when T is none of the four handled types, after the using block has
            // already disposed the client.
            throw new Exception("Unexpected Type");
        }

        /// <summary>
        /// Same dispatch as the overload above, but on a client the caller supplies and keeps, so
        /// it is not disposed here.
        /// </summary>
        public static async Task<T> GetAsync<T>(string requestUri, HttpClient httpClient, HttpCompletionOption httpCompletionOption = HttpCompletionOption.ResponseHeadersRead)
        {
            if (typeof(T) == typeof(string))
            {
                return (T)(object)await httpClient.GetStringAsync(requestUri);
            }
            else if (typeof(T) == typeof(byte[]))
            {
                return (T)(object)await httpClient.GetByteArrayAsync(requestUri);
            }
            else if (typeof(T) == typeof(Stream))
            {
                return (T)(object)await httpClient.GetStreamAsync(requestUri);
            }
            else if (typeof(T) == typeof(HttpResponseMessage))
            {
                return (T)(object)await httpClient.GetAsync(requestUri, httpCompletionOption);
            }
            throw new Exception("Unexpected Type");
        }
        
    }
}
