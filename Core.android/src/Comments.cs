/*
 * Shows one place's comments and lets the signed-in user post a new one. OnCreate fills the header
 * from the intent extras, binds CommentListAdapter to the shared DataList and queues OnLoadData on
 * a thread-pool thread. OnLoadData fetches the place once, then its comments, and hands the list
 * to the adapter through RunOnUiThread. Publishing follows the same worker-then-UI-thread pattern:
 * the comment returned by the server is put at the top at once, and then a full reload runs.
 * CommentListAdapter draws each comment as a row with the author's picture, username and text.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Content;

using Koush;

using EVLENO.Data;

using EVLENO.Rest;

using Model;

namespace Core.android
{
	[ Activity (Label = "Comments") ]			
	public class Comments : Activity
	{
		private TextView TxtComment;

		private CommentListAdapter Adapter;
		/// <summary>
		/// The adapter holds this same reference until OnLoadData assigns a new list, so an insert
		/// here shows up in the adapter's items.
		/// </summary>
		private List<Comment> DataList = new List<Comment> ();

		/// <summary>
		/// Fetched once by OnLoadData from the intent's id and reused by every reload and by
		/// OnPublish, which needs it already loaded.
		/// </summary>
		private Place Data;

		private Button BtnToggleComments;

		private ListView List;
		
		protected override void OnCreate (Android.OS.Bundle bundle)
		{
			base.OnCreate (bundle);

			SetContentView (Resource.Layout.comment_list);

			TxtComment = FindViewById <TextView> (Resource.Id.comment_content);

			Adapter = new CommentListAdapter (this, DataList);

			List = FindViewById<ListView> (Resource.Id.comment_list);
			List.Adapter = Adapter;

			FindViewById <TextView> (Resource.Id.coordinate_name).Text = Intent.Extras.GetString ("name");
			// GetInt returns 0 for a missing extra, so only a value of 1 shows the wheelchair
			// icon.
			FindViewById <ImageView> (Resource.Id.coordinate_type).SetImageResource(Intent.Extras.GetInt ("accessible") == 1 ? Resource.Drawable.icon_wheelchair : Resource.Drawable.icon_no_wheelchair);
			FindViewById (Resource.Id.comment_publish).Click += OnPublishPressed;

			BtnToggleComments = FindViewById <Button> (Resource.Id.toggle_comments);
			BtnToggleComments.Click += OnToggleCommentsPressed;

			if (User.Current.picture != null)
			{
				UrlImageViewHelper.SetUrlDrawable (FindViewById <ImageView> (Resource.Id.comment_picture), User.Current.picture.Url);
			}

			ThreadPool.QueueUserWorkItem ((o) => OnLoadData ());
		}

		private async void OnLoadData()
		{
			try
			{
				if (Data == null)
				{
					Data = await Collection <Place>.FindById (Intent.Extras.GetString ("id"), false, false);
				}

				// This replaces the reference rather than filling the list, so the adapter keeps
				// the old list until OnLoadedData passes it the new one.
				DataList = await Data.Comments ();

				RunOnUiThread (() => OnLoadedData ());
			}

			catch (Exception e)
			{
				RunOnUiThread (() => Toast.MakeText (this, e.Message, ToastLength.Long).Show ());
			}
		}

		private void OnLoadedData()
		{
			Adapter.SetItems (DataList);
		}

		private void OnPublishPressed (object sender, EventArgs e) {

			if (TxtComment.Text.Length == 0)
			{
				Toast.MakeText (this, "Por favor ingrese su comentario", ToastLength.Short).Show ();
				return;
			}

			ThreadPool.QueueUserWorkItem ((o) => OnPublish (TxtComment.Text));
		}

		private async void OnPublish (string commentContent) {

			try
			{
				var comment = await Data.AddComment (new Comment {
					
					comment = commentContent

				});

				RunOnUiThread (() => OnPublishSuccess (comment));
			}
			
			catch (Exception e)
			{
				RunOnUiThread (() => OnPublishFailed (e.Message));
			}
			
		}

		private void OnPublishFailed (String message) {

			Toast.MakeText (this, message, ToastLength.Long).Show ();
		}

		private void OnPublishSuccess (Comment comment) {

			TxtComment.Text = string.Empty;
			// Shows the new comment at the top straight away; the reload queued below then
			// replaces the whole list with the server's copy.
			DataList.Insert (0, comment);

			OnLoadedData ();
			
			ThreadPool.QueueUserWorkItem ((o) => OnLoadData ());
		}

		private void OnToggleCommentsPressed (object sender, EventArgs e)
		{
			// Selected serves as the hidden flag: it starts false, so the first press hides the
			// list.
			BtnToggleComments.Selected = !BtnToggleComments.Selected;

			if (BtnToggleComments.Selected)
			{
				List.Visibility = ViewStates.Gone;
				BtnToggleComments.Text = "Mostrar comentarios";
			}
			else
			{
				List.Visibility = ViewStates.Visible;
				BtnToggleComments.Text = "Ocultar comentarios";
			}
		}

	}

	public class CommentListAdapter : BaseAdapter <Comment>
	{
		private List <Comment> items;
		private Activity context;
		
		public CommentListAdapter (Activity context, List <Comment> items)
		{
			this.context = context;
			this.items = items;
		}

		public void SetItems (List <Comment> items)
		{
			// Takes the caller's list by reference, without copying, and redraws.
			this.items = items;
			this.NotifyDataSetChanged ();
		}
		
		public override long GetItemId (int position)
		{
			// Ids are positions, so a comment's id shifts whenever a comment is put in front of
			// it.
			return position;
		}
		
		public override Comment this [int position]
		{  
			get { return items[position]; }
		}
		
		public override int Count {
			get { return items.Count; }
		}

		public override View GetView (int position, View convertView, ViewGroup parent)
		{
			Comment item = items[position];

			View view = convertView;
			
			// Rows are inflated only when no recycled view is given, so every field below is set
			// again to overwrite the values of the earlier comment.
			if (view == null)
				view = context.LayoutInflater.Inflate (Resource.Layout.comment_item, null);

			// A reused row is cleared when this comment has no user picture.
			if (item.user != null && item.user.picture != null)
			{
				UrlImageViewHelper.SetUrlDrawable (view.FindViewById <ImageView> (Resource.Id.comment_picture), item.user.picture.Url);
			}
			else
			{
				view.FindViewById <ImageView> (Resource.Id.comment_picture).SetImageBitmap (null);
			}

			view.FindViewById <TextView> (Resource.Id.coordinate_name).Text = item.user.username;
			view.FindViewById <TextView> (Resource.Id.comment_content).Text = item.comment;

			return view;
		}
	}
}
