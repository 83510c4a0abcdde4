using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Cargo.MELMENO.Core.API
{
    /// <summary>
    /// JSON calls to the cloud services: the body is serialised and the reply deserialised with
    /// Newtonsoft, whatever the status code, so callers read the server's error fields. A token,
    /// when given, goes as a bearer credential. When the environment variable OVERSIGHT_API_URL is
    /// set it replaces every base address.
    /// </summary>
    public class APIHelper
    {
        private static readonly HttpClient client = new HttpClient();

        private static string Url(string baseAddress, string relativeUrl)
        {
            var overrideBase = Environment.GetEnvironmentVariable("OVERSIGHT_API_URL");
            if (!string.IsNullOrEmpty(overrideBase))
                baseAddress = overrideBase.EndsWith("/") ? overrideBase : overrideBase + "/";
            return baseAddress + relativeUrl;
        }

        private static async Task<T> SendAsync<T>(HttpRequestMessage request, string token)
        {
            if (!string.IsNullOrEmpty(token))
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            using (var response = await client.SendAsync(request))
            {
                var body = await response.Content.ReadAsStringAsync();
                return JsonConvert.DeserializeObject<T>(body);
            }
        }

        public Task<T> PostAsync<T>(string baseAddress, string relativeUrl, object body, string token = null)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, Url(baseAddress, relativeUrl))
            {
                Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json")
            };
            return SendAsync<T>(request, token);
        }

        public async Task<T> GetAsyncCallForSites<T>(string baseAddress, string relativeUrlWithQuery, string token)
        {
            try
            {
                var result = await SendAsync<T>(new HttpRequestMessage(HttpMethod.Get, Url(baseAddress, relativeUrlWithQuery)), token);
                return result != null ? result : Activator.CreateInstance<T>();
            }
            catch (Exception)
            {
                // The site list is read without a null check, so a failed call yields an empty one.
                return Activator.CreateInstance<T>();
            }
        }
    }
}
