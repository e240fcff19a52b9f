/*
 * Collects a new place's name, description and accessibility checkboxes, pairs them with the
 * coordinates passed in the intent, and saves the place on a pool thread behind a progress dialog
 * that cannot be cancelled. On success it returns Ok to the caller with the new id and closes. On
 * failure it dismisses the dialog, shows the message as a toast and leaves the form open for
 * another try.
 */
using System;
using System.Threading;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;

using Model;

namespace Core.android
{
	/// <summary>
	/// A new place at the "latitude" and "longitude" extras; on success returns Ok with its "id".
	/// </summary>
	[Activity (Label = "PlaceForm")]
	public class PlaceForm : Activity
	{
		EditText TxtName;
		EditText TxtDescription;

		ProgressDialog dialog;

		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);

			SetContentView (Resource.Layout.PlaceForm);

			FindViewById (Resource.Id.BtnSave).Click += OnSavePressed;

			TxtName = FindViewById<EditText> (Resource.Id.place_name);
			TxtDescription = FindViewById<EditText> (Resource.Id.place_description);
		}

		/// <summary>
		/// Turns a checkbox into the 0 or 1 that the Place fields store.
		/// </summary>
		int Checked (int id)
		{
			return FindViewById<CheckBox> (id).Checked ? 1 : 0;
		}

		void OnSavePressed (object sender, EventArgs e)
		{
			// Only an empty name is refused; the description may be left empty.
			if (TxtName.Text.Length == 0) {
				Toast.MakeText (this, "Por favor ingrese el nombre del local", ToastLength.Long).Show ();
				return;
			}

			// A missing coordinate extra falls back to 0, so for example no latitude gives
			// latitude 0.
			var place = new Place {
				name = TxtName.Text,
				description = TxtDescription.Text,
				latitude = Intent.Extras.GetDouble ("latitude", 0),
				longitude = Intent.Extras.GetDouble ("longitude", 0),
				accessible = Checked (Resource.Id.accessible),
				has_ramp = Checked (Resource.Id.has_ramp),
				has_parking = Checked (Resource.Id.has_parking),
				has_elevator = Checked (Resource.Id.has_elevator),
				has_toilet = Checked (Resource.Id.has_toilet),
				has_door = Checked (Resource.Id.has_door),
				need_ramp = Checked (Resource.Id.need_ramp),
				need_parking = Checked (Resource.Id.need_parking),
				need_elevator = Checked (Resource.Id.need_elevator),
				need_toilet = Checked (Resource.Id.need_toilet),
				need_door = Checked (Resource.Id.need_door)
			};

			this.dialog = new ProgressDialog (this);
			this.dialog.Show ();
			this.dialog.SetContentView (Resource.Layout.waiting);
			this.dialog.SetCancelable (false);
			// The waiting layout must be set before this lookup, because Text1 is found inside it.
			this.dialog.FindViewById<TextView> (Android.Resource.Id.Text1).Text = "Espere mientras se guarda el local...";

			ThreadPool.QueueUserWorkItem (o => OnSave (place));
		}

		async private void OnSave (Place place)
		{
			try {
				// Save posts because a new Place has no Id, and the server's answer replaces the
				// local object, giving it the Id that OnSaveSuccess returns.
				place = await place.Save ();
				RunOnUiThread (() => OnSaveSuccess (place));
			} catch (Exception e) {
				RunOnUiThread (() => OnSaveFailed (e.Message));
			}
		}

		void OnSaveFailed (string message)
		{
			this.dialog.Dismiss ();
			Toast.MakeText (this, message, ToastLength.Long).Show ();
		}

		void OnSaveSuccess (Place place)
		{
			this.dialog.Dismiss ();

			Bundle extras = new Bundle ();
			extras.PutString ("id", place.Id);
			Intent data = new Intent ();
			data.PutExtras (extras);
			SetResult (Result.Ok, data);
			Finish ();
		}
	}
}
