/*
 * Shows a dialog listing text-and-icon entries and runs an entry's callback when it is tapped.
 * ShowDialog wraps the list in an adapter, gives it to an AlertDialog, and routes clicks to
 * ListClicked, which finds the Item by the clicked index. GetView reuses a recycled row when
 * Android supplies one and fills that row's built-in text view.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace Core.android
{
	public class ItemListAdapter : BaseAdapter<Item> {
		List<Item> items;
		Activity context;

		public ItemListAdapter (Activity context, List<Item> items) {
			this.context = context;
			this.items = items;
		}

		public void SetItems (List<Item> items) {
			this.items = items;
			NotifyDataSetChanged ();
		}

		/// <summary>
		/// The position is used as the id, so ids refer to different items after SetItems swaps in
		/// another list.
		/// </summary>
		public override long GetItemId (int position) {
			return position;
		}

		public override Item this [int position] {
			get { return items [position]; }
		}

		public override int Count {
			get { return items.Count; }
		}

		public override View GetView (int position, View convertView, ViewGroup parent) {
			Item item = items [position];
			View view = convertView;

			if (view == null)
				view = context.LayoutInflater.Inflate (Android.Resource.Layout.SelectDialogItem, null);

			var tv = view.FindViewById<TextView> (Android.Resource.Id.Text1);

			tv.Text = item.Text;
			tv.SetCompoundDrawablesWithIntrinsicBounds (item.Icon, 0, 0, 0);

			// Converts 10 dp to pixels, rounding to the nearest pixel; at density 2.0 this gives
			// 20 px.
			int dps = (int)((10 * context.Resources.DisplayMetrics.Density) + 0.5f);
			tv.CompoundDrawablePadding = dps;

			return view;
		}

		/// <summary>
		/// Builds and shows the dialog.
		/// </summary>
		public static void ShowDialog (string title, Activity context, List<Item> items)
		{
			var adapter = new ItemListAdapter (context, items);
			new AlertDialog.Builder (context)
				.SetTitle (title)
				.SetAdapter (adapter, adapter.ListClicked)
				.Show ();
		}

		/// <summary>
		/// e.Which is the clicked position in items, and an entry with a null Callback does
		/// nothing.
		/// </summary>
		public void ListClicked (object sender, DialogClickEventArgs e) {
			if (items [e.Which].Callback != null) {
				items [e.Which].Callback ();
			}
		}
	}

	public class Item {
		public string Text;
		public int Icon;
		public Action Callback;

		public Item (string text, int icon, Action callback) {
			this.Text = text;
			this.Icon = icon;
			this.Callback = callback;
		}
	}
}
