// Stand-in for Android's application framework (Android.App, Android.Content, Android.OS), which
// can't be had here: only the members the app calls. The device itself is Stubs.Device.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Stubs;

namespace Java.Lang
{
    public class Object
    {
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Assembly)]
    public class ResourceDesignerAttribute : Attribute
    {
        public ResourceDesignerAttribute(string fullName) { FullName = fullName; }
        public string FullName;
        public bool IsApplication { get; set; }
    }
}

namespace Android
{
    /// <summary>The framework's own resource ids that the app uses.</summary>
    public class Resource
    {
        public class Layout { public const int SelectDialogItem = 17367057; }
        public class Id { public const int Text1 = 16908308; }
        public class Drawable { public const int IcMenuCamera = 17301559; public const int IcMenuGallery = 17301570; }
    }
}

namespace Android.OS
{
    public class Bundle
    {
        internal Dictionary<string, object> Values = new Dictionary<string, object>();

        public string GetString(string key) { return Values.GetValueOrDefault(key) as string; }
        public int GetInt(string key) { return Values.GetValueOrDefault(key) is int value ? value : 0; }
        public double GetDouble(string key, double defaultValue) { return Values.GetValueOrDefault(key) is double value ? value : defaultValue; }
        public void PutString(string key, string value) { Values[key] = value; }
        public void PutInt(string key, int value) { Values[key] = value; }
        public void PutDouble(string key, double value) { Values[key] = value; }
    }
}

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags { NewTask = 0x10000000, ClearTask = 0x8000 }

    public enum FileCreationMode { Private }

    public class Intent
    {
        internal Type Type;
        internal string Action;
        internal ActivityFlags Flags;

        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(Context context, Type type) { Type = type; }

        /// <summary>Null until something is put in, as on Android.</summary>
        public Bundle Extras { get; private set; }

        public void PutExtras(Bundle extras)
        {
            Extras = Extras ?? new Bundle();
            foreach (var value in extras.Values)
                Extras.Values[value.Key] = value.Value;
        }

        public void AddFlags(ActivityFlags flags) { Flags |= flags; }
    }

    public interface ISharedPreferences
    {
        string GetString(string key, string defaultValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor Remove(string key);
        bool Commit();
    }

    /// <summary>Shared preferences kept as key=value lines in the device's folder.</summary>
    class Preferences : ISharedPreferences, ISharedPreferencesEditor
    {
        readonly string path;
        readonly Dictionary<string, string> values;

        public Preferences(string name)
        {
            path = System.IO.Path.Combine(Device.Folder, name + ".prefs");
            values = System.IO.File.Exists(path) ? System.IO.File.ReadAllLines(path).Select(l => l.Split('=', 2)).ToDictionary(p => p[0], p => p[1]) : new Dictionary<string, string>();
        }

        public string GetString(string key, string defaultValue) { return values.GetValueOrDefault(key, defaultValue); }
        /// <summary>
        /// The editor is the preferences object itself, so puts are visible before Commit; on
        /// Android, editor changes show only after commit or apply.
        /// </summary>
        public ISharedPreferencesEditor Edit() { return this; }
        public ISharedPreferencesEditor PutString(string key, string value) { values[key] = value; return this; }
        public ISharedPreferencesEditor Remove(string key) { values.Remove(key); return this; }

        public bool Commit()
        {
            System.IO.File.WriteAllLines(path, values.Select(v => v.Key + "=" + v.Value));
            return true;
        }
    }

    public class Context : Java.Lang.Object
    {
        public const string LocationService = "location";

        public Android.Content.Res.Resources Resources { get; } = new Android.Content.Res.Resources();

        /// <summary>
        /// Each call reads the file afresh, and mode is ignored; Android returns the same instance
        /// for a given name.
        /// </summary>
        public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) { return new Preferences(name); }
        /// <summary>
        /// Any service other than location gives null in this stub.
        /// </summary>
        public object GetSystemService(string name) { return name == LocationService ? Device.Location : null; }
        public string GetString(int id) { return Device.GetString(id); }
    }
}

namespace Android.Content.Res
{
    public class Resources
    {
        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();
    }
}

namespace Android.Util
{
    public class DisplayMetrics
    {
        /// <summary>
        /// Density is fixed at 2 here; on Android it depends on the screen.
        /// </summary>
        public float Density = 2;
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
    }

    public enum Result { Canceled = 0, Ok = -1 }

    public class Activity : Context
    {
        internal Activity Caller;
        internal int RequestCode = -1;
        internal Result ResultCode = Result.Canceled;
        internal Intent ResultData;
        internal View Content;
        internal bool Resumed;

        public Intent Intent { get; internal set; }
        public LayoutInflater LayoutInflater { get { return new LayoutInflater(this); } }

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }

        internal void Create() { OnCreate(null); }
        internal void Resume() { Resumed = true; OnResume(); }
        internal void Pause() { if (Resumed) { Resumed = false; OnPause(); } }
        internal void Deliver(int requestCode, Result resultCode, Intent data) { OnActivityResult(requestCode, resultCode, data); }

        public void SetContentView(int layout) { Content = LayoutInflater.Inflate(layout, null); }
        public View FindViewById(int id) { return Content == null ? null : Content.FindViewById(id); }
        public T FindViewById<T>(int id) where T : View { return (T)FindViewById(id); }
        /// <summary>
        /// This always queues the action, even on the UI thread; Android runs it at once when
        /// called from the UI thread.
        /// </summary>
        public void RunOnUiThread(Action action) { Device.Post(action); }
        public void StartActivity(Intent intent) { Device.StartActivity(this, intent, -1); }
        public void StartActivityForResult(Intent intent, int requestCode) { Device.StartActivity(this, intent, requestCode); }
        public void SetResult(Result resultCode, Intent data) { ResultCode = resultCode; ResultData = data; }
        public virtual void OnBackPressed() { Finish(); }
        public void Finish() { Device.Finish(this); }
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) { Which = which; }
        public int Which { get; private set; }
    }

    public class AlertDialog
    {
        protected Context Context;
        internal View Content;
        internal string Title;
        internal BaseAdapter Adapter;
        internal EventHandler<DialogClickEventArgs> Handler;

        public AlertDialog(Context context) { Context = context; }

        /// <summary>
        /// Only one dialog is kept, so showing another replaces it, whereas Android can show
        /// several at once.
        /// </summary>
        public void Show() { Device.Dialog = this; }
        public void Dismiss() { if (Device.Dialog == this) Device.Dialog = null; }
        public void SetContentView(int layout) { Content = new LayoutInflater(Context).Inflate(layout, null); }
        /// <summary>
        /// Ignored here; Android honours it for back presses and touches outside the dialog.
        /// </summary>
        public void SetCancelable(bool cancelable) { }
        public T FindViewById<T>(int id) where T : View { return (T)Content.FindViewById(id); }

        public class Builder
        {
            readonly AlertDialog dialog;

            public Builder(Context context) { dialog = new AlertDialog(context); }

            public Builder SetTitle(string title) { dialog.Title = title; return this; }
            public Builder SetAdapter(BaseAdapter adapter, EventHandler<DialogClickEventArgs> handler) { dialog.Adapter = adapter; dialog.Handler = handler; return this; }
            public AlertDialog Show() { dialog.Show(); return dialog; }
        }
    }

    public class ProgressDialog : AlertDialog
    {
        public ProgressDialog(Context context) : base(context) { }
    }
}
