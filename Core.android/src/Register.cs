/*
 * Creates an account that requires a profile photo. OnSavePressed checks the fields in order and
 * stops at the first failure with a toast. The photo comes from the camera or the gallery through
 * MediaPicker, and OnActivityResult turns it into a compressed JPEG in the picture field. OnSave
 * then sends everything to /register, stores the token and loads User.Current through
 * /check_access_token, following the same dialog and UI-thread handoff as LoginForm.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Generic;

using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Content;
using Android.Net;
using Android.Graphics;

using EVLENO.Data;

using EVLENO.Rest;

using Koush;

using Xamarin.Media;

using Model;

namespace Core.android {
	[ Activity (Label = "Register") ]			
	public class Register : Activity {
		
		private EditText TxtUsername;
		private EditText TxtCountry;
		private EditText TxtEmail;
		private EditText TxtPassword;
		private EditText TxtRePassword;
		
		/// <summary>
		/// Null until OnActivityResult processes a chosen photo; it holds the JPEG bytes that are
		/// uploaded.
		/// </summary>
		private EVLENO.Data.File picture;
		
		private ProgressDialog dialog;
		
		protected override void OnCreate (Android.OS.Bundle bundle) {
			
			base.OnCreate (bundle);
			
			SetContentView (Resource.Layout.register);
			
			FindViewById (Resource.Id.register_save).Click += OnSavePressed;
			FindViewById (Resource.Id.choose_photo).Click += OnPicturePressed;
			
			TxtUsername = FindViewById<EditText> (Resource.Id.username_edit);
			TxtCountry = FindViewById<EditText> (Resource.Id.country_edit);
			TxtEmail = FindViewById<EditText> (Resource.Id.email);
			TxtPassword = FindViewById<EditText> (Resource.Id.password);
			TxtRePassword = FindViewById<EditText> (Resource.Id.retype_password_edit);
		}
		
		private void OnSavePressed (object sender, EventArgs e) {
			
			if (TxtUsername.Text.Length == 0)
			{
				Toast.MakeText (this, "Por favor ingrese un nombre de usuario", ToastLength.Long).Show ();
				return;
			}
			
			if (TxtCountry.Text.Length == 0)
			{
				Toast.MakeText (this, "Por favor ingrese un país", ToastLength.Long).Show ();
				return;
			}
			
			const string pattern = @"^(?(\"")(\"".+?(?<!\\)\""@)|(([0-9a-z]((\.(?!\.))|[-!#\$%&'\*\+/=\?\^`\{\}\|~\w])*)(?<=[0-9a-z])@))(?(\[)(\[(\d{1,3}\.){3}\d{1,3}\])|(([0-9a-z][-\w]*[0-9a-z]*\.)+[a-z0-9][\-a-z0-9]{0,22}[a-z0-9]))$";
			
			// string.Format turns a null value into an empty string, so IsMatch never receives
			// null; IgnoreCase lets uppercase letters match the pattern's lowercase ranges.
			if (!Regex.IsMatch (string.Format ("{0}", TxtEmail.Text), pattern, RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds (250)))
			{
				Toast.MakeText (this, "Por favor ingrese un email válido", ToastLength.Long).Show ();
				return;
			}
			
			if (TxtPassword.Text.Length == 0)
			{
				Toast.MakeText (this, "Por favor ingrese una contraseña", ToastLength.Long).Show ();
				return;
			}
			
			// An exact, case-sensitive comparison, so even a trailing space makes the passwords
			// count as different.
			if (!TxtPassword.Text.Equals (TxtRePassword.Text))
			{
				Toast.MakeText (this, "Por favor la contraseña con coincide", ToastLength.Long).Show ();
				return;
			}
			
			// Checked last, so the user sees text-field errors before being asked for a photo.
			if (picture == null)
			{
				Toast.MakeText (this, "Por favor seleccione una foto para el perfil", ToastLength.Long).Show ();
				return;
			}
			
			dialog = new ProgressDialog (this);
			dialog.Show ();
			
			dialog.SetContentView (Resource.Layout.waiting);
			dialog.SetCancelable (false);
			
			dialog.FindViewById <TextView> (Android.Resource.Id.Text1).Text = "Espere mientras se crea su cuenta...";
			
			ThreadPool.QueueUserWorkItem ((o) => OnSave ());
		}
		
		private async void OnSave()
		{
			try
			{
				// The picture goes out with the text fields, and the repeated password is sent as
				// well.
				var response = await Client.Post ("/register", null, new Dictionary<string, object> {
					
					{ "username", TxtUsername.Text },
					{ "country", TxtCountry.Text },
					{ "email", TxtEmail.Text },
					{ "password", TxtPassword.Text },
					{ "re-password", TxtRePassword.Text },
					{ "picture", picture }
					
				});
				
				if (response.HasErrors ())
					throw new Exception (response.GetErrorMessage ());
				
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
			intent.AddFlags (ActivityFlags.ClearTask | ActivityFlags.NewTask);
			this.StartActivity (intent);
		}
		
		private void OnPicturePressed (object sender, EventArgs e) {
			
			List <Item> items = new List<Item> ();

			items.Add (new Item ("Cámara", Android.Resource.Drawable.IcMenuCamera, () => {

				var picker = new MediaPicker (this);

				// Both choices use request code 1; OnActivityResult doesn't look at the code, so
				// either result is handled the same way.
				StartActivityForResult (picker.GetTakePhotoUI (new StoreCameraMediaOptions {

					Name = "ProfilePic.jpg",
					Directory = "Dallelia"

				}), 1);
			}));

			items.Add (new Item ("Galería", Android.Resource.Drawable.IcMenuGallery, () => {

				var picker = new MediaPicker (this);

				StartActivityForResult (picker.GetPickPhotoUI(), 1);
			}));
			
			// The chooser is shown with an empty title.
			ItemListAdapter.ShowDialog (string.Empty, this, items);			
		}
		
		protected override void OnActivityResult (int requestCode, Result resultCode, Intent data)
		{	
			// A cancelled picker leaves any photo chosen earlier in place.
			if (resultCode == Result.Canceled)
				return;
			
			// The continuation runs on the UI thread's synchronization context, so it can touch
			// views and picture safely; t.Result throws if the media task failed, and the catch
			// turns that into a toast.
			data.GetMediaFileExtraAsync (this).ContinueWith ((t) => {

				try
				{
					// The image at the path is resized with 300 and 300, cropped square and
					// encoded as JPEG at quality 60; the using disposes the bitmap once its bytes
					// have been copied out.
					using (var resizedImage = ImageHelper.CropSquare (ImageHelper.GetResizedBitmap (t.Result.Path, 300, 300))) {

						picture = new EVLENO.Data.File ("image", EVLENO.Rest.File.Mime.JPG, ImageHelper.GetByteArray (resizedImage, Bitmap.CompressFormat.Jpeg, 60));
					}

					// The preview loads the original file from its path, not the compressed bytes
					// that will be uploaded.
					FindViewById <ImageView> (Resource.Id.comment_picture).SetImageURI (Android.Net.Uri.Parse (t.Result.Path));
				}

				catch (Exception)
				{
					Toast.MakeText (this, "No se ha podido cargar la foto", ToastLength.Long).Show ();
				}

			}, TaskScheduler.FromCurrentSynchronizationContext ());
		}
		
	}
	
}
