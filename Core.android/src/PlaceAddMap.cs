/*
 * Lets the user pick a point for a new place on a map, then hands that point to the place form.
 * OnCreate hides the map and the Continue button; OnMapReady centers the camera and reveals the
 * map, and each map tap moves the single marker and reveals Continue. Continue sends the marker's
 * coordinates, merged into any extras this activity was started with, to PlaceForm for a result.
 * OnActivityResult then either backs out or opens PlaceDetails with the returned extras. Counts of
 * accessible and non-accessible places are fetched off the UI thread and written into the header.
 */
using Android.App;
using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using Android.Locations;
using System;
using System.Threading;

namespace Core.android
{
	[Activity (Label = "PlaceAddMap")]			
	public class PlaceAddMap : FragmentActivity, IOnMapReadyCallback, GoogleMap.IOnMapClickListener
	{
		private Button BtnContinue;
		private TextView TxtContinue;
		private SupportMapFragment MapFragment;
		private GoogleMap Map;
		private Marker CurrentMarker;

		public PlaceAddMap ()
		{
		}

		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate(bundle);

			SetContentView(Resource.Layout.PlaceAddMap);

			TxtContinue = FindViewById<TextView>(Resource.Id.TxtContinue);

			BtnContinue = FindViewById<Button>(Resource.Id.BtnContinue);
			// Continue stays hidden until the first tap creates a marker, so OnContinuePressed is
			// not reachable while CurrentMarker is null.
			BtnContinue.Visibility = ViewStates.Gone;
			BtnContinue.Click += new EventHandler(OnContinuePressed);

			MapFragment = (SupportMapFragment)SupportFragmentManager.FindFragmentById(Resource.Id.map);
			MapFragment.GetMapAsync (this);

			// The map stays invisible until OnMapReady has moved the camera, so the default world
			// view is never shown.
			MapFragment.View.Visibility = ViewStates.Invisible;

			ImageButton BtnBack = FindViewById<ImageButton> (Resource.Id.BtnBack);
			BtnBack.SetImageResource (Resource.Drawable.ic_back);
			BtnBack.Selected = true;

			ImageButton BtnExit = FindViewById<ImageButton>(Resource.Id.BtnExit);
			BtnExit.SetImageResource (Resource.Drawable.ic_cancel);
			BtnExit.Click += (sender, e) => {
				OnBackPressed();
			};

			// The counts load on a pool thread; OnLoadInfo awaits the two counts one after the
			// other and posts the result back to the UI thread.
			System.Threading.ThreadPool.QueueUserWorkItem (o => OnLoadInfo ());
		}
			
		protected override void OnActivityResult (int requestCode, Android.App.Result resultCode, Intent data)
		{
			base.OnActivityResult(requestCode, resultCode, data);
			// When the activity was opened with extras, any returning result just backs out,
			// whatever the result code.
			if (Intent.Extras != null) {
				OnBackPressed ();
			} else {
				// A result other than Ok leaves this activity open so the user can choose another
				// point.
				if (resultCode == Android.App.Result.Ok) {
					if (data != null && data.Extras != null) {
						Intent intent = new Intent (this, typeof (PlaceDetails));
						intent.PutExtras (data.Extras);
						StartActivity (intent);
					}
					Finish ();
				}
			}
		}

		public void OnMapReady(GoogleMap map)
		{
			Map = map;
			Map.SetOnMapClickListener (this);

			if (Intent.Extras != null) {
				Location location = new Location ("default");
				location.Latitude = Intent.Extras.GetDouble("latitude",0);
				location.Longitude = Intent.Extras.GetDouble("longitude",0);
				CenterMap (location);
				// Treats the passed point as a tap, which places the marker and shows Continue; a
				// missing key reads as 0.
				OnMapClick(new LatLng(Intent.Extras.GetDouble("latitude",0), Intent.Extras.GetDouble("longitude",0)));
			} else {
				CenterMap (LocationHelper.DefaultLocation);
			}

			MapFragment.View.Visibility = ViewStates.Visible;
		}

		private void CenterMap(Location location)
		{
			LatLng coordinates = new LatLng(location.Latitude, location.Longitude);
			// Zoom 16 is applied both to the passed-in point and to the default location.
			Map.MoveCamera(CameraUpdateFactory.NewLatLngZoom(coordinates, 16));
		}

		public void OnMapClick (LatLng point)
		{
			BtnContinue.Visibility = ViewStates.Visible;
			TxtContinue.Visibility = ViewStates.Gone;
			// Only one marker exists at a time; the previous one is removed before the new one is
			// added.
			if (CurrentMarker != null)
				CurrentMarker.Remove();
			MarkerOptions options = new MarkerOptions();
			options.SetPosition(point);
			options.InvokeIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.ic_marker));
			CurrentMarker = Map.AddMarker(options);
		}
			
		private void OnContinuePressed (object sender, EventArgs e)
		{
			// The caller's extras are reused, so anything else they carry reaches PlaceForm; any
			// latitude and longitude already there are overwritten.
			Bundle extras = Intent.Extras != null ? Intent.Extras : new Bundle ();
			extras.PutDouble ("latitude", CurrentMarker.Position.Latitude);
			extras.PutDouble ("longitude", CurrentMarker.Position.Longitude);
			Intent intent = new Intent (this, typeof (PlaceForm));
			intent.PutExtras (extras);
			// Request code 0 is not checked in OnActivityResult; any result is handled the same
			// way.
			StartActivityForResult (intent, 0);
		}
			
		private async void OnLoadInfo()
		{
			try {
				int accessible = await Model.Place.CountAccessible (1, null);
				int noAccessible = await Model.Place.CountAccessible (0, null);
				RunOnUiThread (() => OnLoadedInfo (accessible, noAccessible));
			} catch (Exception ex) {
				// On failure the header keeps its layout values and only the error message is
				// shown.
				RunOnUiThread (() => Toast.MakeText (this, ex.Message, ToastLength.Long).Show ());
			}
		}

		private void OnLoadedInfo(int accessible, int noAccessible)
		{
			string LblAccessible = "Locales accesibles";
			string LblNoAccessible = "Locales no accesibles";
			// Only exactly 1 takes the singular label; for example 0 gives "0 Locales accesibles"
			// and 1 gives "1 Local accesible".
			if (accessible == 1)
				LblAccessible = "Local accesible";
			if (noAccessible == 1)
				LblNoAccessible = "Local no accesible";

			FindViewById<TextView> (Resource.Id.TxtAccessibleCount).Text = accessible.ToString ();
			FindViewById<TextView> (Resource.Id.TxtNoAccessibleCount).Text = noAccessible.ToString ();
			FindViewById<TextView> (Resource.Id.TxtAccessibleLabel).Text = LblAccessible;
			FindViewById<TextView> (Resource.Id.TxtNoAccessibleLabel).Text = LblNoAccessible;
		}
	}
}
