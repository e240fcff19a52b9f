/*
 * Shows the logged-in user's name, picture and accessibility counts, and offers edit and logout.
 * Each resume first draws the cached User.Current and then refetches that user by id on a pool
 * thread before drawing again. Logout clears the session and restarts at Login in a new task.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Android.Text;
using Android.Views;
using Android.Widget;
using System;
using Model;
using Koush;
using EVLENO.Rest;
using EVLENO.Data;

namespace Core.android
{
	public class UserProfile : Android.Support.V4.App.Fragment
	{	
		private View view;

		public UserProfile()
		{
		}

		public override Android.Views.View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			if (container == null) {
				return null;
			}

			view = inflater.Inflate(Resource.Layout.UserProfile, null);

			view.FindViewById(Resource.Id.BtnEdit).Click += new EventHandler (OnEditPressed);
			view.FindViewById(Resource.Id.BtnLogout).Click += new EventHandler (OnLogoutPressed);

			return view;
		}
		
		public override void OnResume()
		{
			base.OnResume();

			// Drawing the cached user first keeps the screen filled while the refresh is in
			// flight.
			UpdateUI ();
			System.Threading.ThreadPool.QueueUserWorkItem (o => OnLoadData ());
		}

		public async void OnLoadData()
		{
			try {
				// User.Current is replaced with the fetched copy before the UI is redrawn; a
				// fragment that has been left since has no activity to redraw in.
				User.Current = await EVLENO.Data.Collection<User>.FindById (User.Current.Id, false, false);
				Activity?.RunOnUiThread(() => UpdateUI());
			} catch (Exception ex) {
				// On failure the cached values drawn earlier stay on screen.
				Activity?.RunOnUiThread(() => Toast.MakeText(Activity, ex.Message, ToastLength.Long).Show());
			}
		}

		private void UpdateUI()
		{
			// Without a picture the ImageView keeps whatever drawable it already has.
			if (User.Current.picture != null)
				view.FindViewById<ImageView> (Resource.Id.ImagePicture).SetUrlDrawable (User.Current.picture.Url);
			view.FindViewById<TextView> (Resource.Id.TxtContent).Text = User.Current.username;
			view.FindViewById<TextView> (Resource.Id.TxtAccessibleCount).Text = User.Current.accessible.ToString();
			view.FindViewById<TextView> (Resource.Id.TxtNoAccessibleCount).Text = User.Current.not_accessible.ToString();
		}

		private void OnEditPressed(object sender, EventArgs e)
		{
			StartActivity(new Intent (this.Activity, typeof (UserForm)));
		}

		private void OnLogoutPressed(object sender, EventArgs e)
		{
			SessionHelper.Logout (Activity);

			Intent intent = new Intent (Activity, typeof (Login));
			// ClearTask with NewTask removes the existing activities, so Back cannot return to
			// this profile after logout.
			intent.AddFlags (ActivityFlags.ClearTask | ActivityFlags.NewTask);
			StartActivity (intent);
		}
	}	
}
