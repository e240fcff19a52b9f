/*
 * Holds three tab fragments: a static help page, a list of places near the device, and a text
 * search over places. PlaceList and PlaceSearch each create a LocationHelper on every resume and
 * pause it on pause. PlaceList reloads its list from the location callback. PlaceSearch only
 * stores the location and queries again on resume and on each text change. Both run network calls
 * on pool threads and post results back through Activity.RunOnUiThread. That call is
 * null-conditional in the completion paths, so a fragment detached meanwhile drops the update.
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
using System.Collections.Generic;
using Model;
using EVLENO.Rest;
using EVLENO.Data;

namespace Core.android
{
	public class Help : Android.Support.V4.App.Fragment
	{	
		public Help ()
			: base()
		{
		}

		public override Android.Views.View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			// A null container means there is no parent to attach to, so no view is built.
			if (container == null) {
				return null;
			}

			return inflater.Inflate(Resource.Layout.Help, null);
		}
	}

	public class PlaceList : Android.Support.V4.App.Fragment
	{
		private LocationHelper locationHelper;
		private View View;
		private ProgressBar ProgressBar;
		List<Model.Place> Places = new List<Model.Place> ();

		public PlaceList ()
			: base()
		{
		}

		public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			if (container == null) {
				return null;
			}				

			// Keeps the inflated view so the completion callbacks can find the list and count
			// labels after OnCreateView has returned.
			View = inflater.Inflate (Resource.Layout.PlaceList, null);

			ProgressBar = View.FindViewById<ProgressBar>(Resource.Id.ProgressBar);
			ProgressBar.Visibility = ViewStates.Visible;

			// The header counts load independently of the location-driven list below.
			System.Threading.ThreadPool.QueueUserWorkItem (o => OnLoadInfo ());

			return View;
		}			

		private async void OnLoadData(Android.Locations.Location location)
		{			
			// With no fix, the default location is used after warning the user, so a list is still
			// fetched.
			if (location == null) {
				Activity.RunOnUiThread (() => Toast.MakeText(Activity, "No se ha podido optener la ubicación, asegurese de que el GPS esté encendido", ToastLength.Long).Show());
				location = LocationHelper.DefaultLocation;
			}
			// These are static fields on Model.Place, so the last location seen here is shared
			// with any other code that reads them.
			Model.Place.Latitude = location.Latitude;
			Model.Place.Longitude = location.Longitude;
			try {
				var query = new Model.Place.Query ();
				query.latitude = location.Latitude;
				query.longitude = location.Longitude;
				Places = await Model.Place.Find(query, false, false);
	        } catch (Exception ex) {
	            System.Console.WriteLine(ex.Message);
				Activity?.RunOnUiThread (() => Toast.MakeText(Activity, ex.Message, ToastLength.Long).Show());
	        }
			// Runs after a failure too, which hides the progress bar and shows whatever Places
			// held before, initially the empty list.
			Activity?.RunOnUiThread (() => OnLoadedData(location));
		}

		private void OnLoadedData(Android.Locations.Location location)
		{
			ProgressBar.Visibility = ViewStates.Gone;

			// Population
			ListView list = View.FindViewById<ListView> (Resource.Id.List);
			list.Adapter = new PlaceListAdapter (Activity, Places);
			// OnLoadedData runs once per location callback, so the handler is detached before it
			// is attached to keep one PlaceDetails launch per tap.
			list.ItemClick -= OnListItemClick;
			list.ItemClick += new EventHandler<ListView.ItemClickEventArgs> (OnListItemClick);
		}

		void OnListItemClick (object sender, ListView.ItemClickEventArgs e)
		{
			Bundle extras = new Bundle ();
			// The tapped position indexes Places, the same list the adapter was just built from.
			extras.PutString("id", Places[e.Position].Id);
			Intent intent = new Intent (Activity, typeof (PlaceDetails));
			intent.PutExtras (extras);
			StartActivity (intent);
		}

		public override void OnResume ()
		{
			base.OnResume ();

			// A fresh helper is created on each resume with OnLoadData as its callback; OnPause
			// pauses the current one.
			locationHelper = new LocationHelper (Activity, OnLoadData, LocationHelper.Mode.RequestLocationUpdates);

			locationHelper.Resume ();
		}

		public override void OnPause ()
		{
			base.OnPause ();
			locationHelper.Pause ();
		}

		private async void OnLoadInfo()
		{
			try {
				int accessible = await Model.Place.CountAccessible (1, null);
				int noAccessible = await Model.Place.CountAccessible (0, null);
				Activity?.RunOnUiThread (() => OnLoadedInfo (accessible, noAccessible));
			} catch (Exception ex) {
				Activity?.RunOnUiThread (() => Toast.MakeText(Activity, ex.Message, ToastLength.Long).Show());
			}
		}

		private void OnLoadedInfo(int accessible, int noAccessible)
		{
			string LblAccessible = "Locales accesibles";
			string LblNoAccessible = "Locales no accesibles";
			if (accessible == 1)
				LblAccessible = "Local accesible";
			if (noAccessible == 1)
				LblNoAccessible = "Local no accesible";

			View.FindViewById<TextView> (Resource.Id.TxtAccessibleCount).Text = accessible.ToString ();
			View.FindViewById<TextView> (Resource.Id.TxtNoAccessibleCount).Text = noAccessible.ToString ();
			View.FindViewById<TextView> (Resource.Id.TxtAccessibleLabel).Text = LblAccessible;
			View.FindViewById<TextView> (Resource.Id.TxtNoAccessibleLabel).Text = LblNoAccessible;
		}
	}

	public class PlaceSearch : Android.Support.V4.App.Fragment
	{
		Android.Locations.Location CurrentLocation;
		private LocationHelper locationHelper;
		private View View;
		private ProgressBar ProgressBar;
		private ListView List;
		PlaceListAdapter Adapter;
		List<Model.Place> Places = new List<Model.Place> ();
		private TextView txtSearch;

		public PlaceSearch ()
			: base()
		{
		}
		
		public override Android.Views.View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			if (container == null) {
				return null;
			}

			View = inflater.Inflate (Resource.Layout.PlaceSearch, null);

			// The adapter is built once around the initial empty list; later results reach it
			// through SetItems in OnLoadedData.
			Adapter = new PlaceListAdapter (Activity, Places);
			List = View.FindViewById<ListView>(Resource.Id.List);
			List.ItemClick += new EventHandler<ListView.ItemClickEventArgs> (OnListItemClick);
			List.Adapter = Adapter;

			ProgressBar = View.FindViewById<ProgressBar>(Resource.Id.ProgressBar);
			ProgressBar.Visibility = ViewStates.Gone;

			txtSearch = View.FindViewById<TextView> (Resource.Id.TxtContent);
			txtSearch.TextChanged += new EventHandler<Android.Text.TextChangedEventArgs> (OnSearch);

			return View;
		}

		void OnSearch (object sender, EventArgs e)
		{
			ProgressBar.Visibility = ViewStates.Visible;
			// Each keystroke queues its own query; OnLoadData drops a reply for text that has
			// changed since, so a late reply for older text cannot replace newer results.
			System.Threading.ThreadPool.QueueUserWorkItem (o => OnLoadData ());
		}

		private void OnLoadLocation(Android.Locations.Location location)
		{			
			if (location == null) {
				Activity.RunOnUiThread (() => Toast.MakeText(Activity, "No se ha podido optener la ubicación, asegurese de que el GPS esté encendido", ToastLength.Long).Show());
				location = LocationHelper.DefaultLocation;
			}
			// Only stores the location; the next search, on resume or on a text change, uses it.
			CurrentLocation = location;

		}

		private async void OnLoadData()
		{			
			// If no fix has arrived yet, the search is centered on the default location.
			if (CurrentLocation == null) {
				CurrentLocation = LocationHelper.DefaultLocation;
			}
			try {
				var query = new Model.Place.Query ();
				query.latitude = CurrentLocation.Latitude;
				query.longitude = CurrentLocation.Longitude;
				query.q = txtSearch.Text;
				var places = await Model.Place.Find(query, false, false);
				// Returning here skips OnLoadedData, so the progress bar stays up until the reply
				// for the current text arrives.
				if (query.q != txtSearch.Text)
					return;
				Places = places;
			} catch (Exception ex) {
				System.Console.WriteLine(ex.Message);
				Activity?.RunOnUiThread (() => Toast.MakeText(Activity, ex.Message, ToastLength.Long).Show());
			}

			// Reached after a failure too, hiding the progress bar while the previous results stay
			// listed.
			Activity?.RunOnUiThread (() => OnLoadedData());
		}

		private void OnLoadedData()
		{
			ProgressBar.Visibility = ViewStates.Gone;

			Adapter.SetItems (Places);
		}

		void OnListItemClick (object sender, ListView.ItemClickEventArgs e)
		{
			Bundle extras = new Bundle ();
			// Places is the list last given to the adapter, so the position matches the row shown.
			extras.PutString("id", Places [e.Position].Id);
			Intent intent = new Intent (Activity, typeof (PlaceDetails));
			intent.PutExtras (extras);
			StartActivity (intent);
		}

		public override void OnResume ()
		{
			base.OnResume ();
			locationHelper = new LocationHelper (Activity, OnLoadLocation, LocationHelper.Mode.RequestLocationUpdates);
			locationHelper.Resume ();
			// An initial query runs on each resume with the current search text, which may be
			// empty.
			System.Threading.ThreadPool.QueueUserWorkItem (o => OnLoadData ());
		}

		public override void OnPause ()
		{
			base.OnPause ();
			locationHelper.Pause ();
		}
	}
}
