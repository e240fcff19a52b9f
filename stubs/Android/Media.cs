// Stand-in for Android's graphics, locations and Uri, Xamarin.Media's MediaPicker and Koush's
// UrlImageViewHelper: only the members the app calls. Bitmaps hand on to SkiaSharp; the camera,
// the gallery and the GPS are answered by the user through Stubs.Device.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Android.Content;
using Android.Widget;
using SkiaSharp;
using Stubs;

namespace Android.Graphics
{
    public class Bitmap : Java.Lang.Object, IDisposable
    {
        internal SKBitmap Image;

        public enum CompressFormat { Jpeg, Png }

        public int Width { get { return Image.Width; } }
        public int Height { get { return Image.Height; } }

        public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height)
        {
            var region = new SKBitmap();
            source.Image.ExtractSubset(region, new SKRectI(x, y, x + width, y + height));
            return new Bitmap { Image = region.Copy() };
        }

        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            using (var image = SKImage.FromBitmap(Image))
                image.Encode(format == CompressFormat.Jpeg ? SKEncodedImageFormat.Jpeg : SKEncodedImageFormat.Png, quality).SaveTo(stream);
            // Always true here; Android returns false when the bitmap could not be written.
            return true;
        }

        public void Dispose() { Image.Dispose(); }
    }

    public class BitmapFactory
    {
        public class Options
        {
            public bool InJustDecodeBounds { get; set; }
            public int InSampleSize { get; set; }
            public int OutWidth { get; set; }
            public int OutHeight { get; set; }
        }

        /// <summary>Reads only the size when InJustDecodeBounds; else decodes, one pixel in InSampleSize.</summary>
        public static Bitmap DecodeFile(string path, Options options)
        {
            using (var codec = SKCodec.Create(path))
            {
                if (codec == null)
                    return null;
                // InSampleSize is used as given, so 3 gives a third of the size; Android rounds it
                // down to a power of two. For a readable file, null options throw here, whereas
                // Android allows them.
                int sample = Math.Max(1, options.InSampleSize);
                options.OutWidth = codec.Info.Width / (options.InJustDecodeBounds ? 1 : sample);
                options.OutHeight = codec.Info.Height / (options.InJustDecodeBounds ? 1 : sample);
                if (options.InJustDecodeBounds)
                    return null;
                using (var full = SKBitmap.Decode(codec))
                    return new Bitmap { Image = full.Resize(new SKImageInfo(options.OutWidth, options.OutHeight), SKSamplingOptions.Default) };
            }
        }
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        string text;

        public static Uri Parse(string text) { return new Uri { text = text }; }

        public override string ToString() { return text; }
    }
}

namespace Android.Locations
{
    public class Location : Java.Lang.Object
    {
        public Location(string provider) { }

        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public interface ILocationListener
    {
        void OnLocationChanged(Location location);
        void OnProviderDisabled(string provider);
    }

    /// <summary>The device's GPS, which the user switches and places with Device "gps".</summary>
    public class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps";

        internal readonly List<ILocationListener> Listeners = new List<ILocationListener>();
        internal Location Position;
        internal bool Enabled = true;

        /// <summary>
        /// One switch answers for every provider here; Android answers for the named one.
        /// </summary>
        public bool IsProviderEnabled(string provider) { return Enabled; }

        public void RequestLocationUpdates(string provider, long minTime, float minDistance, ILocationListener listener)
        {
            // minTime and minDistance are ignored, and a listener added twice is kept twice;
            // Android spaces updates by them and replaces a listener's earlier request.
            Listeners.Add(listener);
            if (Enabled && Position != null)
                Device.Post(() => listener.OnLocationChanged(Position));
        }

        public void RemoveUpdates(ILocationListener listener) { Listeners.Remove(listener); }
    }
}

namespace Koush
{
    public static class UrlImageViewHelper
    {
        static readonly HttpClient http = new HttpClient();

        /// <summary>Downloads the image at the url, then shows it in the view.</summary>
        public static void SetUrlDrawable(this ImageView view, string url)
        {
            Task.Run(async () =>
            {
                using (var image = SKBitmap.Decode(await http.GetByteArrayAsync(url)))
                {
                    string shown = string.Format("{0} ({1}x{2})", url, image.Width, image.Height);
                    Device.Post(() => view.Image = shown);
                }
            });
        }
    }
}

namespace Xamarin.Media
{
    public class StoreCameraMediaOptions
    {
        public string Name { get; set; }
        public string Directory { get; set; }
    }

    public class MediaFile
    {
        public string Path { get; internal set; }
    }

    public class MediaPicker
    {
        public MediaPicker(Context context) { }

        public Intent GetTakePhotoUI(StoreCameraMediaOptions options)
        {
            var intent = new Intent("camera");
            intent.PutExtras(new Android.OS.Bundle { Values = { { "path", System.IO.Path.Combine(Device.Folder, options.Directory, options.Name) } } });
            return intent;
        }

        public Intent GetPickPhotoUI() { return new Intent("gallery"); }
    }

    public static class MediaFileExtensions
    {
        public static Task<MediaFile> GetMediaFileExtraAsync(this Intent intent, Context context)
        {
            return Task.FromResult(new MediaFile { Path = intent.Extras.GetString("path") });
        }
    }
}
