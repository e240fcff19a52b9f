/*
 * Loads an image file scaled down toward a requested size, crops a bitmap to a centred square, and
 * compresses a bitmap into bytes. GetResizedBitmap decodes twice. The first pass reads only the
 * image's dimensions, a power-of-two sample size is chosen from them, and the second pass decodes
 * the pixels at that size.
 */
using System.IO;
using Android.Graphics;

namespace Core.android
{
	public class ImageHelper
	{
		public ImageHelper ()
		{
		}

		public static Bitmap GetResizedBitmap (string path, int reqWidth, int reqHeight)
		{
			BitmapFactory.Options options = new BitmapFactory.Options { InJustDecodeBounds = true };

			BitmapFactory.DecodeFile (path, options);
			options.InSampleSize = CalculateInSampleSize (options, reqWidth, reqHeight);
			options.InJustDecodeBounds = false;

			return BitmapFactory.DecodeFile (path, options);
		}

		public static Bitmap CropSquare (Bitmap bitmap)
		{
			if (bitmap.Width >= bitmap.Height) {
				// Keeps the middle Height-wide slice, so a 400x300 bitmap is cut from x = 50 to x
				// = 350.
				return Bitmap.CreateBitmap (bitmap, bitmap.Width / 2 - bitmap.Height / 2, 0, bitmap.Height, bitmap.Height);
			} else {
				return Bitmap.CreateBitmap (bitmap, 0, bitmap.Height / 2 - bitmap.Width / 2, bitmap.Width, bitmap.Width);
			}
		}

		public static byte[] GetByteArray (Bitmap bitmap, Bitmap.CompressFormat format, int compression = 60)
		{
			byte[] bitmapData = null;
			using (var ms = new MemoryStream ()) {
				bitmap.Compress (format, compression, ms);
				bitmapData = ms.ToArray ();
			}

			return bitmapData;
		}

		static int CalculateInSampleSize (BitmapFactory.Options options, int reqWidth, int reqHeight)
		{
			int height = options.OutHeight;
			int width = options.OutWidth;
			int inSampleSize = 1;

			if (height > reqHeight || width > reqWidth) {
				int halfHeight = height / 2;
				int halfWidth = width / 2;

				// The sample size doubles while both halved dimensions still exceed the request,
				// so the decoded image stays at least the requested size. For example, a 4000x3000
				// image requested at 300x300 gives 8, which decodes to about 500x375.
				while ((halfWidth / inSampleSize) > reqWidth && (halfHeight / inSampleSize) > reqHeight) {
					inSampleSize *= 2;
				}
			}

			return inSampleSize;
		}
	}
}
