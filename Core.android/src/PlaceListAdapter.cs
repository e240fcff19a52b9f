/*
 * Binds a list of places to list rows, showing each place's name and a wheelchair icon chosen by
 * its accessible flag; SetItems swaps in a new list and refreshes the view.
 */
using System.Collections.Generic;

using Android.App;
using Android.Views;
using Android.Widget;

using Model;

namespace Core.android
{
	/// <summary>
	/// A row a place: its name and the wheelchair or no-wheelchair icon.
	/// </summary>
	public class PlaceListAdapter : BaseAdapter <Place>
	{
		private List <Place> items;
		private Activity context;

		public PlaceListAdapter (Activity context, List <Place> items)
		{
			this.context = context;
			this.items = items;
		}

		public void SetItems (List <Place> items)
		{
			this.items = items;
			this.NotifyDataSetChanged ();
		}

		public override long GetItemId (int position)
		{
			// The row position doubles as the id, so ids do not stay with a place across SetItems.
			return position;
		}

		public override Place this [int position]
		{
			get { return items[position]; }
		}

		public override int Count {
			get { return items.Count; }
		}

		public override View GetView (int position, View convertView, ViewGroup parent)
		{
			Place item = items[position];

			View view = convertView;

			// A recycled row is reused as it is, and both its fields are overwritten so no earlier
			// place shows through.
			if (view == null)
				view = context.LayoutInflater.Inflate (Resource.Layout.place_item, null);

			view.FindViewById <TextView> (Resource.Id.coordinate_name).Text = item.name;
			view.FindViewById <ImageView> (Resource.Id.coordinate_type).SetImageResource (item.accessible == 1 ? Resource.Drawable.icon_wheelchair : Resource.Drawable.icon_no_wheelchair);

			return view;
		}
	}
}
