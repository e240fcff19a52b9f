// Stand-in for the Android support library's fragments (Android.Support.V4.App) and Google Play
// services' maps (Android.Gms.Maps): only the members the app calls. The map keeps its camera and
// markers and passes the user's taps (Device "tap") to its click listener.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Gms.Maps.Model;
using Android.OS;
using Android.Views;
using Stubs;

namespace Android.Support.V4.App
{
    public class Fragment : Java.Lang.Object
    {
        public FragmentActivity Activity { get; internal set; }
        public View View { get; internal set; }

        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) { return null; }
        public virtual void OnResume() { }
        public virtual void OnPause() { }

        public void StartActivity(Android.Content.Intent intent) { Activity.StartActivity(intent); }
    }

    public class FragmentManager
    {
        readonly FragmentActivity activity;
        internal readonly Dictionary<int, Fragment> Fragments = new Dictionary<int, Fragment>();

        internal FragmentManager(FragmentActivity activity) { this.activity = activity; }

        public Fragment FindFragmentById(int id) { return Fragments.GetValueOrDefault(id); }

        public FragmentTransaction BeginTransaction() { return new FragmentTransaction(this); }

        internal View Add(Fragment fragment, int id, ViewGroup container)
        {
            fragment.Activity = activity;
            fragment.View = fragment.OnCreateView(activity.LayoutInflater, container, null);
            Fragments[id] = fragment;
            return fragment.View;
        }

        internal void Replace(int containerId, Fragment fragment)
        {
            if (Fragments.ContainsKey(containerId) && activity.Resumed)
                Fragments[containerId].OnPause();
            var container = activity.FindViewById<ViewGroup>(containerId);
            container.Children.Clear();
            container.Children.Add(Add(fragment, containerId, container));
            if (activity.Resumed)
                fragment.OnResume();
        }
    }

    public class FragmentTransaction
    {
        readonly FragmentManager manager;
        readonly List<Action> actions = new List<Action>();

        internal FragmentTransaction(FragmentManager manager) { this.manager = manager; }

        public FragmentTransaction Replace(int containerId, Fragment fragment) { actions.Add(() => manager.Replace(containerId, fragment)); return this; }

        /// <summary>
        /// Runs the queued replacements at once and returns 0; Android schedules a commit on the
        /// main thread and returns a negative number unless the transaction was added to the back
        /// stack.
        /// </summary>
        public int Commit() { actions.ForEach(a => a()); return 0; }
    }

    /// <summary>Resumes and pauses its fragments with it.</summary>
    public class FragmentActivity : Android.App.Activity
    {
        FragmentManager manager;

        public FragmentManager SupportFragmentManager { get { return manager = manager ?? new FragmentManager(this); } }

        protected override void OnResume()
        {
            base.OnResume();
            foreach (var fragment in SupportFragmentManager.Fragments.Values.ToList())
                fragment.OnResume();
        }

        protected override void OnPause()
        {
            base.OnPause();
            foreach (var fragment in SupportFragmentManager.Fragments.Values.ToList())
                fragment.OnPause();
        }
    }
}

namespace Android.Gms.Maps
{
    using Android.Support.V4.App;

    public interface IOnMapReadyCallback
    {
        void OnMapReady(GoogleMap map);
    }

    public class CameraUpdate
    {
        internal LatLng Target;
        internal float Zoom;
    }

    public class CameraUpdateFactory
    {
        public static CameraUpdate NewLatLngZoom(LatLng target, float zoom) { return new CameraUpdate { Target = target, Zoom = zoom }; }
    }

    public class GoogleMap : Java.Lang.Object
    {
        internal CameraUpdate Camera;
        internal List<Marker> Markers = new List<Marker>();
        internal IOnMapClickListener Listener;

        public interface IOnMapClickListener
        {
            void OnMapClick(LatLng point);
        }

        public void SetOnMapClickListener(IOnMapClickListener listener) { Listener = listener; }
        public void MoveCamera(CameraUpdate update) { Camera = update; }

        public Marker AddMarker(MarkerOptions options)
        {
            var marker = new Marker { Position = options.Position, Map = this };
            Markers.Add(marker);
            return marker;
        }
    }

    /// <summary>The map's view: what the screen shows of the camera and the markers.</summary>
    class MapView : View
    {
        internal GoogleMap Map = new GoogleMap();

        internal override string Describe()
        {
            return string.Format("map camera={0} markers={1}", Map.Camera == null ? "-" : Map.Camera.Target + " zoom " + Map.Camera.Zoom,
                string.Join(" ", Map.Markers.Select(m => m.Position)));
        }
    }

    public class SupportMapFragment : Fragment
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) { return new MapView(); }

        public void GetMapAsync(IOnMapReadyCallback callback) { Device.Post(() => callback.OnMapReady(((MapView)View).Map)); }
    }
}

namespace Android.Gms.Maps.Model
{
    public class LatLng : Java.Lang.Object
    {
        /// <summary>
        /// Values are stored as given; Google's LatLng clamps latitude to between -90 and 90 and
        /// wraps longitude into -180 up to 180.
        /// </summary>
        public LatLng(double latitude, double longitude) { Latitude = latitude; Longitude = longitude; }

        public double Latitude { get; private set; }
        public double Longitude { get; private set; }

        public override string ToString() { return FormattableString.Invariant($"{Latitude},{Longitude}"); }
    }

    public class Marker : Java.Lang.Object
    {
        internal GoogleMap Map;

        public LatLng Position { get; internal set; }

        public void Remove() { Map.Markers.Remove(this); }
    }

    public class BitmapDescriptor : Java.Lang.Object
    {
    }

    public class BitmapDescriptorFactory
    {
        public static BitmapDescriptor FromResource(int id) { return new BitmapDescriptor(); }
    }

    public class MarkerOptions : Java.Lang.Object
    {
        internal LatLng Position;

        public MarkerOptions SetPosition(LatLng position) { Position = position; return this; }
        /// <summary>
        /// The icon is ignored, so markers keep no icon here, unlike Google Maps, which draws them
        /// with it.
        /// </summary>
        public MarkerOptions InvokeIcon(BitmapDescriptor icon) { return this; }
    }
}
