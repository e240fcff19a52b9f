/*
 * Sends a comment to the server under its place's comments path and returns the server's copy.
 * Save updates when Id is set and creates otherwise, and CheckResponse must pass before the
 * response is read into a Comment.
 */
using System;
using System.Net;

using EVLENO;
using EVLENO.Data;
using System.Threading.Tasks;
using EVLENO.Rest;

namespace Model
{
    public class Comment : Collection<Comment>
    {
        public Comment()
        {
        }

        public class Query : EVLENO.Rest.Query
        {
            public int place_id { get; set; }
        }

        public User user { get; set; }
        public string comment { get; set; }
        public string place_id { get; set; }
        public string created_at { get; set; }

        public async override Task<Comment> Save()
        {
            Response response = null;
            // With place_id "7" the path becomes CollectionPath/places/7/comments; a null place_id
            // leaves that segment empty.
            string query = string.Format("{0}/{1}/{2}/{3}", CollectionPath, "places", place_id, "comments");
            var parameters = ObjectHelper.GetProperties(this);

            if (Id != null)
            {
                response = await Client.Put(query, Id, parameters);
            }
            else
            {
                response = await Client.Post(query, null, parameters);
            }

            // Runs before Get so that a null or failed response throws instead of being parsed.
            CheckResponse(response);

            return response.Get<Comment>();
        }

        static void CheckResponse(Response response)
        {
            if (response == null) throw new Exception("Unkown exception: response was null");
            if (response.Content == null) throw new Exception("Unkown exception: response content was null");
            // Only 200 OK passes; any other status, 201 included, throws with the server's error
            // code and message.
            if (response.StatusCode != HttpStatusCode.OK)
            {
                throw new Exception(string.Format("Exception: ({0}) {1}", response.GetErrorCode(), response.GetErrorMessage()));
            }
        }
    }
}
