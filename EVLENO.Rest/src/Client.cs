/*
 * Builds each request's URL from BaseUrl plus a path, turns parameters into multipart form parts,
 * attaches the bearer header whenever a token is set, and hands back a Response instead of
 * throwing. Get and Post append a query string, while Put appends the id as a path segment.
 * Network failures end up in ErrorMessage, and HTTP error statuses are left for callers to judge.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace EVLENO.Rest
{
    /// <summary>
    /// Sends the requests to the server at BaseUrl, a setting the app gives; once a token is set
    /// it goes with every request as a bearer token.
    /// </summary>
    public static class Client
    {
        public static string BaseUrl;

        private static string accessToken;
        /// <summary>
        /// A single HttpClient serves every call instead of one per request.
        /// </summary>
        private static readonly HttpClient http = new HttpClient();

        public static void SetAccessToken(string token)
        {
            accessToken = token;
        }

        public static string GetAccessToken()
        {
            return accessToken;
        }

        public static Task<Response> Get(string path, Query query)
        {
            return Send(HttpMethod.Get, path + (query == null ? string.Empty : query.ToQueryString()), null);
        }

        public static Task<Response> Post(string path, Query query, Dictionary<string, object> parameters)
        {
            return Send(HttpMethod.Post, path + (query == null ? string.Empty : query.ToQueryString()), parameters);
        }

        public static Task<Response> Put(string path, string id, Dictionary<string, object> parameters)
        {
            // For example, path /places and id 42 give /places/42.
            return Send(HttpMethod.Put, string.Format("{0}/{1}", path, id), parameters);
        }

        private static async Task<Response> Send(HttpMethod method, string path, Dictionary<string, object> parameters)
        {
            // BaseUrl is joined by plain concatenation, so a base ending in a slash followed by
            // the path /places gives a double slash.
            var response = new Response { Url = BaseUrl + path };
            var request = new HttpRequestMessage(method, response.Url);
            if (accessToken != null)
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

            if (parameters != null)
            {
                var form = new MultipartFormDataContent();
                foreach (var parameter in parameters)
                {
                    var file = parameter.Value as File;
                    if (file != null)
                    {
                        // A file read back from the server has only its Url and is not sent again.
                        if (file.Data == null)
                            continue;
                        var content = new ByteArrayContent(file.Data);
                        content.Headers.ContentType = new MediaTypeHeaderValue(file.ContentType);
                        form.Add(content, parameter.Key, file.Name);
                    }
                    else if (parameter.Value != null)
                    {
                        // Values that are not files become text parts formatted with the invariant
                        // culture, so 1.5 is sent as 1.5 whatever the device locale; null values
                        // are left out.
                        form.Add(new StringContent(Convert.ToString(parameter.Value, CultureInfo.InvariantCulture)), parameter.Key);
                    }
                }
                request.Content = form;
            }

            try
            {
                var answer = await http.SendAsync(request);
                response.StatusCode = answer.StatusCode;
                response.Content = await answer.Content.ReadAsStringAsync();
            }
            catch (Exception exc)
            {
                // Only a failed send or read lands here; a 4xx or 5xx answer still fills
                // StatusCode and Content.
                response.ErrorMessage = exc.Message;
            }

            return response;
        }
    }
}
