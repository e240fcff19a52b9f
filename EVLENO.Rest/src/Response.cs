/*
 * Holds the outcome of an HTTP request and reads fields from its JSON Content on demand. Each
 * accessor parses Content again and swallows failures, falling back to null, 0 or false, and a set
 * ErrorMessage wins over the body.
 */
using System.Net.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Net;

namespace EVLENO.Rest
{
    public class Response
    {
        public string Url;
        public HttpStatusCode StatusCode;
        public string Content;
        public string ErrorMessage;

        public Response()
        {
        }

        public string GetErrorMessage()
        {
            if (ErrorMessage == null)
            {
                try
                {
                    // Expects a body like {"error":{"message":...}}; the error token is turned
                    // back into text and parsed again, so an error that is not an object lands in
                    // the catch and null is returned.
                    string err = JObject.Parse(Content).SelectToken("error").ToString();
                    return JObject.Parse(err).SelectToken("message").ToString();
                }
                catch (Exception exc) { }
            }

            return ErrorMessage;
        }

        public T Get<T>()
        {
            return JsonConvert.DeserializeObject<T>(Content);
        }

        public int GetErrorCode()
        {
            int errorCode = 0;

            try
            {
                string err = JObject.Parse(Content).SelectToken("error").ToString();
                // Stays 0 when Content is not JSON, has no error object, or has a code that is not
                // an integer.
                errorCode = int.Parse(JObject.Parse(err).SelectToken("code").ToString());

            }
            catch (Exception exc) { }

            return errorCode;
        }

        public string GetString(string key)
        {
            try
            {
                return JObject.Parse(Content).SelectToken(key).ToString();
            }
            catch (Exception exc) { }

            return null;
        }

        public bool HasErrors()
        {
            if (ErrorMessage == null)
            {
                try
                {
                    // A plain substring test on the raw body, so any occurrence of "error" counts;
                    // null Content throws here, is caught, and yields false.
                    return Content.Contains("error");
                }
                catch (Exception exc) { }
            }

            return ErrorMessage != null;
        }
    }
}
