using System;

using Android.App;
using Android.Content;
using Android.Locations;

namespace Core.android
{
	/// <summary>
	/// Hands each GPS position to the action between Resume and Pause, and null when the GPS is off.
	/// </summary>
	public class LocationHelper : Java.Lang.Object, ILocationListener
	{
		public enum Mode
		{
			RequestLocationUpdates
		}

		/// <summary>
		/// The position Model.Place starts with.
		/// </summary>
		public static readonly Location DefaultLocation;

		private Activity activity;
		private Action<Location> action;
		private Mode mode;
		private LocationManager manager;

		static LocationHelper ()
		{
			DefaultLocation = new Location ("default") { Latitude = Model.Place.Latitude, Longitude = Model.Place.Longitude };
		}

		public LocationHelper (Activity activity, Action<Location> action, Mode mode)
		{
			this.activity = activity;
			this.action = action;
			this.mode = mode;
		}

		public void Resume ()
		{
			manager = (LocationManager)activity.GetSystemService (Context.LocationService);
			manager.RequestLocationUpdates (LocationManager.GpsProvider, 0, 0, this);

			if (!manager.IsProviderEnabled (LocationManager.GpsProvider))
				action (null);
		}

		public void Pause ()
		{
			manager.RemoveUpdates (this);
		}

		public void OnLocationChanged (Location location)
		{
			action (location);
		}

		public void OnProviderDisabled (string provider)
		{
			action (null);
		}
	}
}
