/*
 * Reads and writes a single preferences key; Logout clears it on disk and also resets the
 * in-memory token that Client sends and User.Current, so the next request goes without a bearer
 * header.
 */
using Android.App;
using Android.Content;

using EVLENO.Rest;

using Model;

namespace Core.android {
	/// <summary>
	/// Keeps the access token in shared preferences, so a sign-in outlives a restart until logout.
	/// </summary>
	public static class SessionHelper {

		private const string Preferences = "session";
		private const string AccessToken = "access_token";

		public static void SetAccessToken (Context context, string token) {

			context.GetSharedPreferences (Preferences, FileCreationMode.Private).Edit ().PutString (AccessToken, token).Commit ();
		}

		public static string GetAccessToken (Context context) {

			// Null means no token is stored.
			return context.GetSharedPreferences (Preferences, FileCreationMode.Private).GetString (AccessToken, null);
		}

		public static void Logout (Activity activity) {

			activity.GetSharedPreferences (Preferences, FileCreationMode.Private).Edit ().Remove (AccessToken).Commit ();

			Client.SetAccessToken (null);
			User.Current = null;
		}
	}
}
