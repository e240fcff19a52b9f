/*
 * Represents a user account and wraps the account endpoints: fetching the current user,
 * registering, logging in with a username and password or with an access token, checking the held
 * token and requesting a password reset. The login-type calls hand their result to the static
 * CurrentSession, so it must be assigned before any of them runs. FacebookUpdate also replaces the
 * static Current user.
 */
using System.Threading.Tasks;
using EVLENO.Data;
using EVLENO.Rest;
using System.Collections.Generic;
using System;

namespace Model
{
    public class User : Collection<User>
    {
        public User()
        {
        }

		/// <summary>
		/// Process-wide state shared by every caller; FacebookUpdate overwrites Current.
		/// </summary>
		public static User Current;
        public static Session CurrentSession;

        public EVLENO.Data.File picture { get; set; }
        public string facebook_id { get; set; }
        public string username { get; set; }
        public string email { get; set; }
        public string country { get; set; }
        public string password { get; set; }
        public int accessible { get; set; }
        public int not_accessible { get; set; }

        public static async Task<User> Me()
        {
            return await CallGet<User>("/me", null);
        }

        public async Task<bool> Register()
        {
            var response = await CallPost("/register", null, GetProperties());
            // Setup takes access_token from the register response, so that token becomes the
            // client's token right away.
            CurrentSession.Setup(response);
            return true;
        }

        private class QueryAccessToken : EVLENO.Rest.Query
        {
            public string Access_Token { get; set; }
        }

		public static async Task<bool> Login(string username, string password)
		{
			var parameters = new Dictionary<string, object>();
			parameters.Add("username", username);
			parameters.Add("password", password);

			var response = await CallPost("/login", null, parameters);
			CurrentSession.Setup(response);
			return true;
		}

        public static async Task<bool> FacebookLogin(string accessToken)
        {
            var query = new QueryAccessToken();
            query.Access_Token = accessToken;
            // Same /login path as Login, but a GET carrying the token as a query instead of a POST
            // with credentials.
            var response = await CallGet("/login", query);
            CurrentSession.Setup(response);
            return true;
        }

        public async Task<User> FacebookUpdate()
        {
            User.Current = await CallPost<User>("/me/update", null, GetProperties());
            return User.Current;
        }

        public static async Task<bool> CheckAccessToken()
        {
            var parameters = new Dictionary<string, object>();
            // Sends the token Client already holds; afterwards that same token goes back to Setup
            // with the raw response content as the user.
            parameters.Add("access_token", Client.GetAccessToken());

            var response = await CallPost("/check_access_token", null, parameters);
            CurrentSession.Setup(Client.GetAccessToken(), response.Content);
            return true;
        }

        public static async Task<Response> ForgotPassword(string username)
        {
            var parameters = new Dictionary<string, object>();
            parameters.Add("username", username);
            // Unlike the other calls, the raw Response is returned and no session is set up.
            return await CallPost("/forgot_password", null, parameters);
        }
    }
}
