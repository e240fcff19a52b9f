// Stand-in for Android's views and widgets (Android.Views, Android.Widget, Android.Text): only the
// members the app calls. Layouts are read by LayoutInflater from the app's Resources folder.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Widget;
using Stubs;

namespace Android.Text
{
    public class TextChangedEventArgs : EventArgs
    {
    }
}

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

    public class View : Java.Lang.Object
    {
        internal List<View> Children = new List<View>();

        /// <summary>
        /// Id starts at 0 here, so FindViewById(0) finds the first view without an id; Android
        /// views start at NO_ID, -1, and looking for it gives null.
        /// </summary>
        public int Id { get; set; }
        public ViewStates Visibility { get; set; }
        public bool Selected { get; set; }
        public event EventHandler Click;

        public View FindViewById(int id)
        {
            return Id == id ? this : Children.Select(c => c.FindViewById(id)).FirstOrDefault(v => v != null);
        }

        public T FindViewById<T>(int id) where T : View { return (T)FindViewById(id); }

        public virtual void PerformClick() { Click?.Invoke(this, EventArgs.Empty); }

        internal virtual string Describe() { return string.Empty; }

        internal virtual IEnumerable<View> Shown() { return Children; }
    }

    public class ViewGroup : View
    {
    }

    public class LayoutInflater
    {
        readonly Context context;

        public LayoutInflater(Context context) { this.context = context; }

        /// <summary>
        /// root is ignored and the new view is never attached to it, whereas Android attaches the
        /// inflated layout to a non-null root.
        /// </summary>
        public View Inflate(int layout, ViewGroup root)
        {
            if (layout == Resource.Layout.SelectDialogItem)
                return new TextView { Id = Resource.Id.Text1 };
            return Make(XElement.Load(System.IO.Path.Combine(AppContext.BaseDirectory, "Resources", "layout", Device.Name("Layout", layout) + ".xml")));
        }

        View Make(XElement element)
        {
            XNamespace android = "http://schemas.android.com/apk/res/android";
            string attribute(string name) { return (string)element.Attribute(android + name); }
            View view;
            if (element.Name.LocalName == "fragment")
            {
                var fragment = (Android.Support.V4.App.Fragment)Activator.CreateInstance(Device.FindType(attribute("name").Split('.').Last()));
                var activity = (Android.Support.V4.App.FragmentActivity)context;
                view = activity.SupportFragmentManager.Add(fragment, Device.Id(attribute("id")), null);
            }
            else
            {
                var type = typeof(TextView).Assembly.GetType("Android.Widget." + element.Name.LocalName) ?? typeof(ViewGroup);
                view = (View)Activator.CreateInstance(type);
                view.Children.AddRange(element.Elements().Select(Make));
            }
            view.Id = Device.Id(attribute("id"));
            if (attribute("text") != null)
                ((TextView)view).Text = attribute("text");
            if (attribute("src") != null)
                ((ImageView)view).SetImageResource(Device.Id(attribute("src")));
            if (attribute("visibility") != null)
                view.Visibility = Enum.Parse<ViewStates>(attribute("visibility"), true);
            return view;
        }
    }
}

namespace Android.Widget
{
    using Android.Views;

    public enum ToastLength { Short, Long }

    public class Toast
    {
        string text;

        public static Toast MakeText(Context context, string text, ToastLength length) { return new Toast { text = text }; }

        public void Show() { Device.Toasts.Add(text); }
    }

    public class TextView : View
    {
        string text = string.Empty;
        int drawable;

        public event EventHandler<Android.Text.TextChangedEventArgs> TextChanged;

        public string Text
        {
            get { return text; }
            set { text = value ?? string.Empty; TextChanged?.Invoke(this, new Android.Text.TextChangedEventArgs()); }
        }

        public int CompoundDrawablePadding { get; set; }

        /// <summary>
        /// Only the left drawable is kept; Android shows all four sides.
        /// </summary>
        public void SetCompoundDrawablesWithIntrinsicBounds(int left, int top, int right, int bottom) { drawable = left; }

        internal override string Describe()
        {
            return string.Format("\"{0}\"{1}", text, drawable == 0 ? string.Empty : " icon=" + Device.Name("Drawable", drawable));
        }
    }

    public class EditText : TextView { }

    public class Button : TextView { }

    public class CheckBox : Button
    {
        public bool Checked { get; set; }

        public override void PerformClick() { Checked = !Checked; base.PerformClick(); }

        internal override string Describe() { return (Checked ? "[x] " : "[ ] ") + base.Describe(); }
    }

    public class ProgressBar : View { }

    public class ImageView : View
    {
        internal string Image;

        public void SetImageResource(int id) { Image = Device.Name("Drawable", id); }
        public void SetImageURI(Android.Net.Uri uri) { Image = uri.ToString(); }
        public void SetImageBitmap(Android.Graphics.Bitmap bitmap) { Image = bitmap == null ? null : string.Format("bitmap ({0}x{1})", bitmap.Width, bitmap.Height); }

        internal override string Describe() { return "image=" + (Image ?? "none"); }
    }

    public class ImageButton : ImageView { }

    public abstract class BaseAdapter : Java.Lang.Object
    {
        internal event Action Changed;

        public abstract int Count { get; }
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);
        public void NotifyDataSetChanged() { Changed?.Invoke(); }
    }

    public abstract class BaseAdapter<T> : BaseAdapter
    {
        public abstract T this[int position] { get; }
    }

    public class ListView : ViewGroup
    {
        BaseAdapter adapter;

        public class ItemClickEventArgs : EventArgs
        {
            public int Position { get; set; }
        }

        public event EventHandler<ItemClickEventArgs> ItemClick;

        public BaseAdapter Adapter
        {
            get { return adapter; }
            // A null adapter throws here, while Android's ListView accepts one.
            set { adapter = value; adapter.Changed += Fill; Fill(); }
        }

        /// <summary>Makes a row for each of the adapter's items, handing back the row it had.</summary>
        void Fill()
        {
            // Rows are made for every item at once; Android's ListView asks only for the rows on
            // screen.
            Children = Enumerable.Range(0, adapter.Count).Select(i => adapter.GetView(i, i < Children.Count ? Children[i] : null, this)).ToList();
        }

        internal void ClickRow(int position) { ItemClick?.Invoke(this, new ItemClickEventArgs { Position = position }); }

        internal override string Describe() { return Children.Count + " rows"; }
    }
}
