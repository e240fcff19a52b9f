using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using EVLENO.Rest;

namespace EVLENO.Data
{
    /// <summary>
    /// A record of T's collection on the server, at CollectionPath (Place gives "/places").
    /// </summary>
    public class Collection<T> where T : Collection<T>
    {
        public string Id { get; set; }

        public static string CollectionPath
        {
            get { return "/" + typeof(T).Name.ToLower() + "s"; }
        }

        /// <summary>
        /// Both flags false is a plain request to the server; nothing here caches or loads
        /// relations for true.
        /// </summary>
        public static Task<T> FindById(string id, bool cached, bool related)
        {
            return CallGet<T>(string.Format("{0}/{1}", CollectionPath, id), null);
        }

        public static Task<List<T>> Find(Query query, bool cached, bool related)
        {
            return CallGet<List<T>>(CollectionPath, query);
        }

        public virtual async Task<T> Save()
        {
            Response response;
            if (Id == null)
                response = await Client.Post(CollectionPath, null, GetProperties());
            else
                response = await Client.Put(CollectionPath, Id, GetProperties());

            return Check(response).Get<T>();
        }

        public Dictionary<string, object> GetProperties()
        {
            return ObjectHelper.GetProperties(this);
        }

        protected static async Task<R> CallGet<R>(string path, Query query)
        {
            return (await CallGet(path, query)).Get<R>();
        }

        protected static async Task<Response> CallGet(string path, Query query)
        {
            return Check(await Client.Get(path, query));
        }

        protected static async Task<R> CallPost<R>(string path, Query query, Dictionary<string, object> parameters)
        {
            return (await CallPost(path, query, parameters)).Get<R>();
        }

        protected static async Task<Response> CallPost(string path, Query query, Dictionary<string, object> parameters)
        {
            return Check(await Client.Post(path, query, parameters));
        }

        /// <summary>
        /// No answer, or an error status, throws with the server's message.
        /// </summary>
        private static Response Check(Response response)
        {
            if (response.ErrorMessage != null || (int)response.StatusCode >= 400)
                throw new Exception(response.GetErrorMessage() ?? response.StatusCode.ToString());
            return response;
        }
    }
}
