// Stand-in for the Android device: one UI thread with its SynchronizationContext, the activity
// stack, string and id resources, toasts and dialogs, the GPS, the camera and the gallery. It
// takes the runner's and the tests' commands and prints the screen after each.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Locations;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Stubs
{
    public static class Device
    {
        class Looper : SynchronizationContext
        {
            public override void Post(SendOrPostCallback callback, object state) { Device.Post(() => callback(state)); }
            public override void Send(SendOrPostCallback callback, object state) { Invoke(() => callback(state)); }
        }

        static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        static Thread ui;
        static bool running;
        static DateTime last;
        static readonly List<Activity> stack = new List<Activity>();
        static Type[] resources;
        static Dictionary<string, string> settings;
        static (Activity from, int code, Intent intent)? media;

        public static string Folder { get; private set; }
        internal static LocationManager Location;
        internal static AlertDialog Dialog;
        internal static readonly List<string> Toasts = new List<string>();

        static Activity Top { get { return stack.LastOrDefault(); } }

        /// <summary>Starts the app's MainLauncher activity; settings override string resources by name.</summary>
        public static void Start(Assembly app, string folder, Dictionary<string, string> overrides)
        {
            if (ui == null)
            {
                ui = new Thread(Loop) { IsBackground = true };
                ui.Start();
            }
            var designer = app.GetCustomAttribute<Android.Runtime.ResourceDesignerAttribute>();
            resources = new[] { app.GetType(designer.FullName), typeof(Android.Resource) };
            Folder = Directory.CreateDirectory(folder).FullName;
            settings = overrides;
            var launcher = app.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            Invoke(() =>
            {
                stack.ForEach(a => a.Pause());
                stack.Clear();
                Toasts.Clear();
                Dialog = null;
                media = null;
                Location = new LocationManager();
                StartActivity(null, new Intent(null, launcher), -1);
            });
            Settle();
        }

        static void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new Looper());
            foreach (var action in queue.GetConsumingEnumerable())
            {
                running = true;
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    // The exception is printed and the loop goes on; on Android, an uncaught
                    // exception on the main thread ends the app.
                    Console.Error.WriteLine("crash: " + e);
                }
                running = false;
                last = DateTime.UtcNow;
            }
        }

        internal static void Post(Action action) { queue.Add(action); }

        static T Invoke<T>(Func<T> function)
        {
            if (Thread.CurrentThread == ui)
                return function();
            T result = default(T);
            Exception error = null;
            var done = new ManualResetEventSlim();
            Post(() =>
            {
                try { result = function(); }
                catch (Exception e) { error = e; }
                finally { done.Set(); }
            });
            done.Wait();
            if (error != null)
                throw error;
            return result;
        }

        static void Invoke(Action action) { Invoke(() => { action(); return 0; }); }

        /// <summary>Waits until the UI thread has had nothing to do for half a second.</summary>
        public static void Settle()
        {
            var end = DateTime.UtcNow.AddSeconds(15);
            while (DateTime.UtcNow < end && (running || queue.Count > 0 || DateTime.UtcNow - last < TimeSpan.FromMilliseconds(500)))
                Thread.Sleep(50);
        }

        internal static void StartActivity(Activity from, Intent intent, int requestCode)
        {
            if (intent.Action != null)
            {
                // An intent with an action is not started but kept until a photo or back command
                // answers it; Android resolves it to an activity and starts that.
                media = (from, requestCode, intent);
                return;
            }
            if (intent.Flags.HasFlag(ActivityFlags.ClearTask))
            {
                stack.ForEach(a => a.Pause());
                stack.Clear();
            }
            var activity = (Activity)Activator.CreateInstance(intent.Type);
            activity.Intent = intent;
            activity.Caller = from;
            activity.RequestCode = requestCode;
            Top?.Pause();
            stack.Add(activity);
            activity.Create();
            if (Top == activity)
                activity.Resume();
        }

        /// <summary>Returns to the activity below, with its result where one was asked for.</summary>
        internal static void Finish(Activity activity)
        {
            bool top = Top == activity;
            activity.Pause();
            if (!stack.Remove(activity))
                return;
            if (activity.RequestCode >= 0)
                activity.Caller.Deliver(activity.RequestCode, activity.ResultCode, activity.ResultData);
            if (top && Top != null && !Top.Resumed)
                Top.Resume();
        }

        internal static string GetString(int id)
        {
            string name = Name("String", id);
            if (settings != null && settings.ContainsKey(name))
                return settings[name];
            var strings = XElement.Load(Path.Combine(AppContext.BaseDirectory, "Resources", "values", "strings.xml"));
            return strings.Elements("string").First(s => (string)s.Attribute("name") == name).Value;
        }

        /// <summary>The name of a resource id of the given kind: the app's, else the framework's.</summary>
        internal static string Name(string kind, int id)
        {
            return resources.Select(r => r.GetNestedType(kind)).Where(t => t != null).SelectMany(t => t.GetFields())
                .Where(f => (int)f.GetValue(null) == id).Select(f => f.Name).FirstOrDefault();
        }

        /// <summary>The id a reference such as "@+id/email", "@drawable/ic_back" or "@android:id/text1" names.</summary>
        internal static int Id(string reference)
        {
            var match = Regex.Match(reference ?? string.Empty, @"^@\+?(android:)?(\w+)/(\w+)$");
            if (!match.Success)
                return 0;
            var kind = resources[match.Groups[1].Success ? 1 : 0].GetNestedType(char.ToUpper(match.Groups[2].Value[0]) + match.Groups[2].Value.Substring(1));
            // Names are matched ignoring case and underscores, so @id/Btn_Save finds BtnSave;
            // Android resolves resource names exactly.
            return (int)kind.GetFields().First(f => string.Equals(f.Name.Replace("_", ""), match.Groups[3].Value.Replace("_", ""), StringComparison.OrdinalIgnoreCase)).GetValue(null);
        }

        internal static Type FindType(string name)
        {
            return new[] { resources[0].Assembly, typeof(Device).Assembly }.SelectMany(a => a.GetTypes()).First(t => t.Name == name);
        }

        static View Find(string name)
        {
            int id = Id("@id/" + name);
            var view = new[] { Dialog == null ? null : Dialog.Content, Top.Content }.Where(v => v != null).SelectMany(All).FirstOrDefault(v => v.Id == id);
            if (view == null)
                throw new ArgumentException("no view " + name);
            return view;
        }

        /// <summary>
        /// Runs one command: type ID TEXT, click ID, row ID N, pick N, back, gps LAT LNG, gps off,
        /// tap LAT LNG, photo FILE, wait.
        /// </summary>
        public static void Execute(string command)
        {
            var words = command.Trim().Split(' ', 3);
            Func<int, double> number = i => double.Parse(words[i], System.Globalization.CultureInfo.InvariantCulture);
            Invoke(() =>
            {
                Toasts.Clear();
                switch (words[0])
                {
                    case "type":
                        ((TextView)Find(words[1])).Text = words.Length > 2 ? words[2] : string.Empty;
                        break;
                    case "click":
                        Find(words[1]).PerformClick();
                        break;
                    case "row":
                        ((ListView)Find(words[1])).ClickRow(int.Parse(words[2]));
                        break;
                    case "pick":
                        var dialog = Dialog;
                        dialog.Dismiss();
                        dialog.Handler(dialog, new DialogClickEventArgs(int.Parse(words[1])));
                        break;
                    case "back":
                        if (media != null)
                            Answer(Result.Canceled, null);
                        else if (Dialog != null && Dialog.Adapter != null)
                            Dialog.Dismiss();
                        else
                            Top.OnBackPressed();
                        break;
                    case "gps":
                        Location.Enabled = words[1] != "off";
                        Location.Position = Location.Enabled ? new Location("gps") { Latitude = number(1), Longitude = number(2) } : null;
                        foreach (var listener in Location.Listeners.ToList())
                        {
                            if (Location.Enabled)
                                listener.OnLocationChanged(Location.Position);
                            else
                                listener.OnProviderDisabled(LocationManager.GpsProvider);
                        }
                        break;
                    case "tap":
                        Top.Content.All().OfType<MapView>().First().Map.Listener.OnMapClick(new LatLng(number(1), number(2)));
                        break;
                    case "photo":
                        string path = Path.GetFullPath(command.Trim().Substring(6));
                        if (media.Value.intent.Action == "camera")
                        {
                            string stored = media.Value.intent.Extras.GetString("path");
                            Directory.CreateDirectory(Path.GetDirectoryName(stored));
                            File.Copy(path, stored, true);
                            path = stored;
                        }
                        var data = new Intent();
                        data.PutExtras(new Bundle { Values = { { "path", path } } });
                        Answer(Result.Ok, data);
                        break;
                    case "wait":
                        break;
                    default:
                        throw new ArgumentException("unknown command " + words[0]);
                }
            });
            Settle();
        }

        static void Answer(Result result, Intent data)
        {
            var asked = media.Value;
            media = null;
            asked.from.Deliver(asked.code, result, data);
        }

        /// <summary>The view and those it holds, but for a list's rows.</summary>
        static IEnumerable<View> All(this View view)
        {
            return new[] { view }.Concat(view is ListView ? new View[0] : view.Children.SelectMany(All));
        }

        /// <summary>The screen: the activity, the toasts, a dialog with its entries, and each view.</summary>
        public static string Screen()
        {
            return Invoke(() =>
            {
                var text = new StringBuilder();
                text.AppendLine("== " + (Top == null ? "(closed)" : Top.GetType().Name));
                if (media != null)
                    text.AppendLine(media.Value.intent.Action + ": waiting for a photo");
                Toasts.ForEach(t => text.AppendLine("toast: " + t));
                if (Dialog != null)
                {
                    text.AppendLine("dialog: " + Dialog.Title);
                    if (Dialog.Content != null)
                        Print(text, Dialog.Content, "  ");
                    for (int i = 0; Dialog.Adapter != null && i < Dialog.Adapter.Count; i++)
                        Print(text, Dialog.Adapter.GetView(i, null, null), "  [" + i + "] ");
                }
                if (Top != null && Top.Content != null)
                    Print(text, Top.Content, "");
                return text.ToString();
            });
        }

        static void Print(StringBuilder text, View view, string indent)
        {
            string name = view.Id == 0 ? null : Name("Id", view.Id);
            string shown = view.Describe();
            if (name != null || shown.Length > 0)
            {
                text.AppendFormat("{0}{1} {2} {3}{4}", indent, name ?? "-", view.GetType().Name, shown,
                    view.Visibility == ViewStates.Visible ? string.Empty : " (" + view.Visibility.ToString().ToLower() + ")").AppendLine();
                indent = indent.Replace("[", " ").Replace("]", " ") + "  ";
            }
            if (view.Visibility == ViewStates.Gone)
                return;
            for (int i = 0; i < view.Children.Count; i++)
                Print(text, view.Children[i], view is ListView ? indent + "[" + i + "] " : indent);
        }
    }
}
