/*
 * Hosts the app's main screen: each bottom button swaps a fresh fragment into the content area,
 * PlaceList is shown at start, and Add starts the PlaceAddMap activity instead of swapping a
 * fragment.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V4.App;

namespace Core.android
{
	/// <summary>
	/// Shows PlaceList first and switches between PlaceList, PlaceSearch, UserProfile and Help; Add
	/// opens PlaceAddMap.
	/// </summary>
	[Activity (Label = "Main")]
	public class Main : FragmentActivity
	{
		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);

			SetContentView (Resource.Layout.main);

			FindViewById (Resource.Id.BtnPlaces).Click += (sender, e) => Show (new PlaceList ());
			FindViewById (Resource.Id.BtnSearch).Click += (sender, e) => Show (new PlaceSearch ());
			FindViewById (Resource.Id.BtnProfile).Click += (sender, e) => Show (new UserProfile ());
			FindViewById (Resource.Id.BtnHelp).Click += (sender, e) => Show (new Help ());
			FindViewById (Resource.Id.BtnAdd).Click += (sender, e) => StartActivity (new Intent (this, typeof (PlaceAddMap)));

			Show (new PlaceList ());
		}

		private void Show (Android.Support.V4.App.Fragment fragment)
		{
			// Replace removes whatever fragment sat in content, and nothing is added to the back
			// stack, so each press builds a new instance and back does not return to the previous
			// tab.
			SupportFragmentManager.BeginTransaction ().Replace (Resource.Id.content, fragment).Commit ();
		}
	}
}
