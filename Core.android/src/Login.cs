using System;
using System.Collections.Generic;
using System.Threading;

using Android.App;
using Android.OS;
using Android.Content;

using EVLENO.Rest;

using Model;

namespace Core.android {
	/// <summary>
	/// The first screen: opens LoginForm or Register, or Main at once when the token stored by an
	/// earlier sign-in is still valid.
	/// </summary>
	[ Activity (Label = "Core", MainLauncher = true) ]
	public class Login : Activity {

		protected override void OnCreate (Bundle bundle) {

			base.OnCreate (bundle);

			SetContentView (Resource.Layout.start);

			Client.BaseUrl = GetString (Resource.String.server_url);

			FindViewById (Resource.Id.BtnLogin).Click += (sender, e) => StartActivity (new Intent (this, typeof (LoginForm)));
			FindViewById (Resource.Id.BtnRegister).Click += (sender, e) => StartActivity (new Intent (this, typeof (Register)));

			string token = SessionHelper.GetAccessToken (this);

			if (token != null)
				ThreadPool.QueueUserWorkItem ((o) => OnRestore (token));
		}

		private async void OnRestore (string token) {

			Client.SetAccessToken (token);

			var response = await Client.Post ("/check_access_token", null, new Dictionary<string, object> {

				{ "access_token", token }

			});

			// A refused token is dropped and this screen stays.
			if (response.HasErrors ()) {
				RunOnUiThread (() => SessionHelper.Logout (this));
				return;
			}

			User.Current = response.Get <User> ();

			RunOnUiThread (() => {
				Intent intent = new Intent (this, typeof (Main));
				intent.AddFlags (ActivityFlags.ClearTask | ActivityFlags.NewTask);
				StartActivity (intent);
			});
		}
	}
}
