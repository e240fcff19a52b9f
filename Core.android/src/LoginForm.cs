/*
 * Signs a user in with email and password. The fields are checked on the UI thread and a
 * non-cancelable progress dialog is shown. OnSave then posts to /login on a worker thread, stores
 * the returned token and calls /check_access_token to load User.Current. Control returns to the UI
 * thread, which either dismisses the dialog and opens Main as a fresh task, or dismisses it and
 * shows the error.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Content;

using EVLENO.Rest;

using Model;

namespace Core.android {
	[ Activity (Label = "LoginForm") ]			
	public class LoginForm : Activity {
		
		private EditText TxtEmail;
		private EditText TxtPassword;
		
		private ProgressDialog dialog;
		
		protected override void OnCreate (Android.OS.Bundle bundle) {
			
			base.OnCreate (bundle);
			
			SetContentView (Resource.Layout.login);
			
			FindViewById (Resource.Id.login_search).Click += OnLoginPressed;
			
			TxtEmail = FindViewById<EditText> (Resource.Id.email);
			TxtPassword = FindViewById<EditText> (Resource.Id.password);
		}
		
		private void OnLoginPressed (object sender, EventArgs e) {
			
			if (TxtEmail.Text.Length == 0)
			{
				Toast.MakeText (this, "Por favor ingrese su correo", ToastLength.Long).Show ();
				return;
			}
			
			if (TxtPassword.Text.Length == 0)
			{
				Toast.MakeText (this, "Por favor ingrese su contraseña", ToastLength.Long).Show ();
				return;
			}
			
			// Non-cancelable, so the user can't act until OnSaveSuccess or OnSaveFailed dismisses
			// it.
			dialog = new ProgressDialog (this);
			dialog.Show ();
			
			dialog.SetContentView (Resource.Layout.waiting);
			dialog.SetCancelable (false);
			
			// The lookup searches the waiting layout set above, so that layout must contain a view
			// with Android's Text1 id.
			dialog.FindViewById <TextView> (Android.Resource.Id.Text1).Text = "Espere mientras se inicia la sesión...";
			
			ThreadPool.QueueUserWorkItem ((o) => OnSave ());
		}
		
		private async void OnSave()
		{
			try
			{
				var response = await Client.Post ("/login", null, new Dictionary<string, object> {
					
					{ "email", TxtEmail.Text },
					{ "password", TxtPassword.Text }
					
				});
				
				// Server errors are turned into exceptions so that the single catch dismisses the
				// dialog and shows the message.
				if (response.HasErrors ())
					throw new Exception (response.GetErrorMessage ());
				
				// Saved so that Login can restore the session on a later launch, and also set on
				// Client for the request that follows.
				SessionHelper.SetAccessToken (this, response.GetString ("access_token"));
				
				Client.SetAccessToken (response.GetString ("access_token"));
				
				response = await Client.Post ("/check_access_token", null, new Dictionary<string, object> {
					
					{ "access_token", Client.GetAccessToken () }
					
				});
				
				if (response.HasErrors ())
					throw new Exception (response.GetErrorMessage ());
				
				User.Current = response.Get <User> ();
				
				RunOnUiThread (() => OnSaveSuccess ());
			}
			
			catch (Exception e)
			{
				RunOnUiThread (() => OnSaveFailed (e.Message));
			}
		}
		
		private void OnSaveFailed (String message) {
			
			dialog.Dismiss ();
			Toast.MakeText (this, message, ToastLength.Long).Show ();
		}
		
		private void OnSaveSuccess () {
			
			dialog.Dismiss ();
			
			Intent intent = new Intent (this, typeof (Main));
			// ClearTask with NewTask leaves Main as the only activity in the task, so Back doesn't
			// return to the sign-in screens.
			intent.AddFlags (ActivityFlags.ClearTask | ActivityFlags.NewTask);
			this.StartActivity (intent);
		}
			
	}
	
}
