/*
 * Loads photos for the app. CameraHelper builds a capture intent that writes to a new cache file,
 * then reads that file back downsampled and turned upright through BitmapHelpers. ImageFilePath
 * turns a picked image's Uri into a file path. GetCameraIntent must run before LoadAndResizeBitmap
 * on the same CameraHelper instance, because the target path lives only in its FilePath field.
 */
using System;
using System.IO;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Media;
using Android.Provider;

namespace RaltaBex.Droid.Helpers
{
    public static class ImageHelper
    {
        public const int REQUEST_PICK_IMAGE = 1001;
    }

    public static class BitmapHelpers
    {
        /// <summary>
        /// Decodes in two passes. With InJustDecodeBounds set, the first DecodeFile only fills the
        /// image size into options and returns no bitmap. The second pass decodes at the sample
        /// size that CalculateInSampleSize derives from that size and the limits. Resetting
        /// InJustDecodeBounds to false is what makes the second call return pixels.
        /// </summary>
        public static Bitmap LoadAndResizeBitmap(string path, int maxWidth, int maxHeight)
        {
            var options = new BitmapFactory.Options { InJustDecodeBounds = true };
            BitmapFactory.DecodeFile(path, options);
            options.InSampleSize = ImageResizerHelper.CalculateInSampleSize(options, maxWidth, maxHeight);
            options.InJustDecodeBounds = false;
            return BitmapFactory.DecodeFile(path, options);
        }

        /// <summary>
        /// Reads the EXIF orientation from the file at path, not from the bitmap. Only the 90, 180
        /// and 270 degree tags cause a rotation; normal, missing, flipped or other tags return the
        /// same bitmap. A null image or path also returns the input unchanged.
        /// </summary>
        public static Bitmap rotateImageIfRequired(Context context, Bitmap image, Android.Net.Uri uri, string path)
        {
            if (image == null || path == null) return image;

            int degrees;
            switch (new ExifInterface(path).GetAttributeInt(ExifInterface.TagOrientation, (int)Orientation.Normal))
            {
                case (int)Orientation.Rotate90: degrees = 90; break;
                case (int)Orientation.Rotate180: degrees = 180; break;
                case (int)Orientation.Rotate270: degrees = 270; break;
                default: return image;
            }
            var matrix = new Matrix();
            matrix.PostRotate(degrees);
            // The result is a new bitmap, with width and height swapped for 90 and 270 degrees;
            // the filter flag smooths the resampling. The unrotated input is not recycled here.
            return Bitmap.CreateBitmap(image, 0, 0, image.Width, image.Height, matrix, true);
        }
    }

    public class CameraHelper
    {
        /// <summary>
        /// Null until GetCameraIntent runs; each later call replaces it with a new path.
        /// </summary>
        string FilePath;

        public CameraHelper(Activity activity, Context context)
        {
        }

        public Intent GetCameraIntent()
        {
            // A Guid in the name gives every capture its own file in the cache directory.
            FilePath = System.IO.Path.Combine(Xamarin.Essentials.FileSystem.CacheDirectory, "camera_" + Guid.NewGuid() + ".jpg");
            var intent = new Intent(MediaStore.ActionImageCapture);
            // The authority is the package name plus ".fileprovider". It must match a FileProvider
            // declared for the app whose paths cover the cache directory, otherwise GetUriForFile
            // throws.
            intent.PutExtra(MediaStore.ExtraOutput, AndroidX.Core.Content.FileProvider.GetUriForFile(Application.Context, Application.Context.PackageName + ".fileprovider", new Java.IO.File(FilePath)));
            // Lets the camera app write the photo through the content Uri.
            intent.AddFlags(ActivityFlags.GrantWriteUriPermission);
            return intent;
        }

        public (Bitmap image, string filePath) LoadAndResizeBitmap(Context context, int maxWidth, int maxHeight)
        {
            // Returns (null, null) when no intent was made or the camera wrote no file, for
            // example after a cancelled capture.
            if (FilePath == null || !File.Exists(FilePath)) return (null, null);

            var image = BitmapHelpers.LoadAndResizeBitmap(FilePath, maxWidth, maxHeight);
            return (BitmapHelpers.rotateImageIfRequired(context, image, null, FilePath), FilePath);
        }
    }

    public static class ImageFilePath
    {
        /// <summary>
        /// For a file Uri the path is returned directly. Otherwise the media store's Data column is
        /// queried, and when the query gives no cursor or no row, uri.Path is returned instead.
        /// </summary>
        public static string GetPath(Context context, Android.Net.Uri uri)
        {
            if (uri.Scheme == "file") return uri.Path;

            using (var cursor = context.ContentResolver.Query(uri, new[] { MediaStore.Images.Media.InterfaceConsts.Data }, null, null, null))
            {
                if (cursor == null || !cursor.MoveToFirst()) return uri.Path;
                return cursor.GetString(cursor.GetColumnIndexOrThrow(MediaStore.Images.Media.InterfaceConsts.Data));
            }
        }
    }
}
