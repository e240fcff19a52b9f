/*
 * Loads one place from the server on a pool thread, fills the screen on the UI thread once it
 * arrives, and passes its id, name and accessible flag on to Comments; a failed load only shows a
 * toast.
 */
using System;
using System.Threading;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;

using EVLENO.Data;

using Model;

namespace Core.android
{
	/// <summary>
	/// One place, loaded by the "id" extra: its name, description, accessible icon and what it has
	/// and needs; Comments opens its comments.
	/// </summary>
	[Activity (Label = "PlaceDetails")]
	public class PlaceDetails : Activity
	{
		/// <summary>
		/// Stays null until the load succeeds; OnCommentsPressed relies on that to ignore presses
		/// made before the data arrives.
		/// </summary>
		private Place Data;

		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);

			SetContentView (Resource.Layout.PlaceDetails);

			FindViewById (Resource.Id.BtnComments).Click += OnCommentsPressed;

			ThreadPool.QueueUserWorkItem (o => OnLoadData ());
		}

		private async void OnLoadData ()
		{
			try {
				// Both flags false make FindById a plain GET of /places/{id}, since the collection
				// path for Place is /places.
				Data = await Collection<Place>.FindById (Intent.Extras.GetString ("id"), false, false);
				RunOnUiThread (OnLoadedData);
			} catch (Exception e) {
				RunOnUiThread (() => Toast.MakeText (this, e.Message, ToastLength.Long).Show ());
			}
		}

		private void OnLoadedData ()
		{
			FindViewById<TextView> (Resource.Id.coordinate_name).Text = Data.name;
			FindViewById<TextView> (Resource.Id.TxtContent).Text = Data.description;
			// accessible is an int flag: only 1 shows the wheelchair icon, and any other value
			// shows the no-wheelchair icon.
			FindViewById<ImageView> (Resource.Id.coordinate_type).SetImageResource (Data.accessible == 1 ? Resource.Drawable.icon_wheelchair : Resource.Drawable.icon_no_wheelchair);
			FindViewById<TextView> (Resource.Id.TxtHas).Text = string.Format ("Tiene {0} de 5 facilidades", Data.CountHas ());
			FindViewById<TextView> (Resource.Id.TxtNeed).Text = string.Format ("Necesita {0} de 5 facilidades", Data.CountNeed ());
		}

		private void OnCommentsPressed (object sender, EventArgs e)
		{
			if (Data == null)
				return;

			Bundle extras = new Bundle ();
			extras.PutString ("id", Data.Id);
			extras.PutString ("name", Data.name);
			extras.PutInt ("accessible", Data.accessible);
			Intent intent = new Intent (this, typeof (Comments));
			intent.PutExtras (extras);
			StartActivity (intent);
		}
	}
}
