/*
 * Keeps login state by handing an access token to Client; Setup stores it from a response or raw
 * values, and Clear resets it to null.
 */
using Model;
using EVLENO.Rest;

namespace Model
{
	public class Session
	{
		public Session()
		{
		}

        public virtual void Setup(Response response)
        {
            // Reads the access_token and user strings and forwards them to the overridable
            // two-argument overload.
            Setup(response.GetString("access_token"), response.GetString("user"));
        }

        public virtual void Setup(string accessToken, string rawUser)
        {
            Client.SetAccessToken(accessToken);
        }

        public virtual bool Restore()
        {
        	return false;
        }

        public virtual void Clear()
        {
            Client.SetAccessToken(null);
        }
    }
}
