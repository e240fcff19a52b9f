/*
 * An activity that edits the current user's username, country, email and profile picture. OnCreate
 * fills the fields from Model.User.Current. Saving validates the fields, copies them back into
 * that shared object, and saves it on a worker thread, then returns to the UI thread to dismiss
 * the progress dialog and report the result. The picture button offers camera or gallery, and the
 * chosen image is shrunk, cropped square, JPEG-encoded and stored on the current user.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using Android.OS;
using Android.App;
using Android.Net;
using Android.Text;
using Android.Widget;
using Android.Content;
using Android.Graphics;

using Xamarin.Media;

using Core.android;

namespace Core.android
{
	[Activity (Label = "UserForm")]
	public class UserForm : Activity
	{
		EditText TxtUsername;
		EditText TxtCountry;
		EditText TxtEmail;

		/// <summary>
		/// Created in OnSavePressed and dismissed by OnSaveSuccess or OnSaveFailed. It is made
		/// non-cancelable, so the user waits for the save to finish.
		/// </summary>
		ProgressDialog dialog;

		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);

			SetContentView (Resource.Layout.UserForm);

			FindViewById (Resource.Id.BtnSave).Click += OnSavePressed;
			FindViewById (Resource.Id.BtnPicture).Click += OnPicturePressed;

			TxtUsername = FindViewById<EditText> (Resource.Id.user_form_username);
			TxtCountry = FindViewById<EditText> (Resource.Id.user_form_country);
			TxtEmail = FindViewById<EditText> (Resource.Id.user_form_email);

			TxtUsername.Text = Model.User.Current.username;
			TxtCountry.Text = Model.User.Current.country;
			TxtEmail.Text = Model.User.Current.email;

			if (Model.User.Current.picture != null) {
				Koush.UrlImageViewHelper.SetUrlDrawable (FindViewById<ImageView> (Resource.Id.user_form_picture), Model.User.Current.picture.Url);
			}
		}

		void OnSavePressed (object sender, EventArgs e)
		{
			if (TxtUsername.Text.Length == 0) {
				Toast.MakeText (this, "Por favor ingrese un nombre de usuario", ToastLength.Long).Show ();
				return;
			}

			if (TxtCountry.Text.Length == 0) {
				Toast.MakeText (this, "Por favor ingrese un país", ToastLength.Long).Show ();
				return;
			}

			// string.Format turns a null Text into an empty string before matching. The 250 ms
			// timeout makes a runaway match throw instead of stalling the UI thread.
			if (!Regex.IsMatch (string.Format ("{0}", TxtEmail.Text), @"^(?(\"")(\"".+?(?<!\\)\""@)|(([0-9a-z]((\.(?!\.))|[-!#\$%&'\*\+/=\?\^`\{\}\|~\w])*)(?<=[0-9a-z])@))(?(\[)(\[(\d{1,3}\.){3}\d{1,3}\])|(([0-9a-z][-\w]*[0-9a-z]*\.)+[a-z0-9][\-a-z0-9]{0,22}[a-z0-9]))$", RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds (250))) {
				Toast.MakeText (this, "Por favor ingrese un email válido", ToastLength.Long).Show ();
				return;
			}

			this.dialog = new ProgressDialog (this);
			this.dialog.Show ();
			this.dialog.SetContentView (Resource.Layout.ProgressBar);
			this.dialog.SetCancelable (false);
			this.dialog.FindViewById<TextView> (Android.Resource.Id.Text1).Text = "Espere mientras se actualiza su perfil...";

			// These values are written into the shared current user before the save starts, so
			// they stay changed even if the save fails.
			Model.User.Current.username = TxtUsername.Text;
			Model.User.Current.email = TxtEmail.Text;
			Model.User.Current.country = TxtCountry.Text;

			// The save runs off the UI thread, so OnSave must marshal back with RunOnUiThread
			// before it touches any views.
			ThreadPool.QueueUserWorkItem (o => OnSave ());
		}

		async private void OnSave ()
		{
			try {
				// The user object returned by Save replaces the current one.
				Model.User.Current = await Model.User.Current.Save ();
				RunOnUiThread (OnSaveSuccess);
			} catch (Exception e) {
				RunOnUiThread (() => OnSaveFailed (e.Message));
			}
		}

		void OnSaveFailed (string message)
		{
			this.dialog.Dismiss ();
			Toast.MakeText (this, message, ToastLength.Long).Show ();
		}

		void OnSaveSuccess ()
		{
			this.dialog.Dismiss ();
			Toast.MakeText (this, "Su perfil ha sido actualizado", ToastLength.Long).Show ();

			// Closes the form after a successful save, as the back button would.
			this.OnBackPressed ();
		}

		void OnPicturePressed (object sender, EventArgs e)
		{
			var items = new List<Item> ();
			items.Add (new Item ("Cámara", Android.Resource.Drawable.IcMenuCamera, () => {
				var picker = new MediaPicker (this);
				// Both pickers use request code 1, and OnActivityResult does not check the code.
				StartActivityForResult (picker.GetTakePhotoUI (new StoreCameraMediaOptions {
					Name = "ProfilePic.jpg",
					Directory = "Dallelia"
				}), 1);
			}));

			items.Add (new Item ("Galería", Android.Resource.Drawable.IcMenuGallery, () => {
				var picker = new MediaPicker (this);
				StartActivityForResult (picker.GetPickPhotoUI (), 1);
			}));
		
			ItemListAdapter.ShowDialog (string.Empty, this, items);
		}

		protected override void OnActivityResult (int requestCode, Result resultCode, Intent data)
		{
			// A cancelled picker returns here without changing the current picture.
			if (resultCode == Result.Canceled)
				return;

			// The continuation runs on the UI thread's scheduler so it can update the ImageView
			// and show the toast. A failure in reading t.Result, decoding or cropping is caught
			// below.
			data.GetMediaFileExtraAsync (this).ContinueWith (t => {
				try {
					// Decodes the image at roughly 300x300 or larger, crops the centre square, and
					// encodes it as JPEG at quality 60. The bitmap is disposed once its bytes have
					// been copied.
					using(Bitmap bitmap = ImageHelper.CropSquare (ImageHelper.GetResizedBitmap (t.Result.Path, 300, 300))){
						// Set the user's profile picture
						Model.User.Current.picture = new EVLENO.Data.File (
							"image", // file name
							EVLENO.Rest.File.Mime.JPG, // file MIME type
							ImageHelper.GetByteArray (bitmap, Bitmap.CompressFormat.Jpeg, 60) // file content as byte array
						);
					}

					// Set the view's picture
					FindViewById<ImageView> (Resource.Id.user_form_picture).SetImageURI (Android.Net.Uri.Parse (t.Result.Path));
				} catch (Exception) {
					Toast.MakeText (this, "No se ha podido cargar la foto", ToastLength.Long).Show ();
				}
			}, TaskScheduler.FromCurrentSynchronizationContext ());
		}
	}
}
