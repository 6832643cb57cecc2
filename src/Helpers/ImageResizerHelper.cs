/*
 * Static helpers for images and assets. SetImage keeps a local copy of each remote image under a
 * file name built from its URL by RemoveSpecialCharacters. It downloads the image through the
 * media endpoint when that copy is missing and shows it with Glide, optionally cropped to a
 * circle. The bitmap loader reads the bounds first, picks a power-of-two sample size with
 * CalculateInSampleSize, then decodes and rotates by the EXIF orientation in FixOrientation. Other
 * members convert bitmaps to PNG bytes or streams, map drawable names to resource ids, and read
 * asset files as text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Android.Content;
using Android.Database;
using Android.Graphics;
using Android.Media;
using Android.Net;
using Android.Provider;
using Android.Widget;
using Com.Bumptech.Glide;
using Com.Bumptech.Glide.Load.Resource.Bitmap;
using Com.Bumptech.Glide.Request;
using Java.Util;
using RaltaBex.Droid.Fragments.Base;
using RaltaBex.Api.Endpoints;
using RaltaBex.Interfaces.ApiEndpoints;

namespace RaltaBex.Droid.Helpers
{
    public static class ImageResizerHelper
    {
        /// <summary>
        /// Paths that ClearDownloadedImages deletes one by one.
        /// </summary>
        public static List<string> downloadedPaths = new List<string>();

        /// <summary>
        /// When true, an existing local copy is shown without downloading again.
        /// </summary>
        public static readonly bool Persistent = true;
        /// <summary>
        /// PNG is lossless, so the quality argument 0 is ignored and the full image is encoded.
        /// </summary>
        public static async Task<byte[]> ToByteArray(Bitmap image)
        {
            MemoryStream stream = new MemoryStream();

            await image.CompressAsync(Bitmap.CompressFormat.Png, 0, stream);

            return stream.ToArray();
        }
        /// <summary>
        /// Folder holding the cached copies that SetImage looks up and loads.
        /// </summary>
        private static readonly string extractPath = MediaEndpoint.Documents;

        /// <summary>
        /// Being async void, callers cannot await it; exceptions inside the body are caught below.
        /// The cached file is used when present. Otherwise the endpoint downloads the image for
        /// itemId and returns the local path, and a null result leaves the view unchanged.
        /// </summary>
        public static async void SetImage(Context context, int itemId, string imageURL, ImageView imageView, bool circleCrop = false)
        {
            var fileName = RemoveSpecialCharacters(imageURL);
            var LocalFile = $"{extractPath}/{fileName}";
            try
            {
                RequestOptions options = new RequestOptions();

                if (File.Exists(LocalFile) && Persistent)
                {
                    if (circleCrop)
                    {
                        options.Transform(new CircleCrop());
                        Glide.With(context).ApplyDefaultRequestOptions(options).Load(LocalFile).Into(imageView);
                    }
                    else
                    {
                        options.DontTransform();
                        Glide.With(context).ApplyDefaultRequestOptions(options).Load(LocalFile).Into(imageView);
                    }
                    return;
                }

                LocalFile = await DI.Container.GetInstance<IMediaEndpoint>().DownloadFile(itemId, "image", fileName);

                if (LocalFile == null)
                {
                    return;
                }

                if (circleCrop)
                {
                    options.Transform(new CircleCrop());
                    Glide.With(context).ApplyDefaultRequestOptions(options).Load(LocalFile).Into(imageView);
                }
                else
                {
                    options.DontTransform();
                    Glide.With(context).ApplyDefaultRequestOptions(options).Load(LocalFile).Into(imageView);
                }
            }
            catch (Exception)
            {
                // If the download threw, LocalFile still holds the cache path computed above, so
                // loading from it is tried once more.
                if (LocalFile != null)
                {
                    RequestOptions options = new RequestOptions();
                    if (circleCrop)
                    {
                        options.Transform(new CircleCrop());
                        Glide.With(context).ApplyDefaultRequestOptions(options).Load(LocalFile).Into(imageView);
                    }
                    else
                    {
                        options.DontTransform();
                        Glide.With(context).ApplyDefaultRequestOptions(options).Load(LocalFile).Into(imageView);
                    }
                }
            }
        }

        public static string RemoveSpecialCharacters(string str)
        {
            if (String.IsNullOrEmpty(str))
            {
                return str;
            }
            StringBuilder sb = new StringBuilder();
            foreach (char c in str)
            {
                if ((c >= '0' && c <= '9') || (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || c == '.' || c == '_' || c == '-')
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }
        /// <summary>
        /// Encodes like ToByteArray but returns the MemoryStream itself instead of an array.
        /// </summary>
        public static async Task<MemoryStream> ToStream(Bitmap image)
        {
            MemoryStream stream = new MemoryStream();

            await image.CompressAsync(Bitmap.CompressFormat.Png, 0, stream);

            return stream;
        }
        internal static int CalculateInSampleSize(BitmapFactory.Options options, int reqWidth, int reqHeight)
        {
            // Raw height and width of image
            float height = options.OutHeight;
            float width = options.OutWidth;
            double inSampleSize = 1D;

            // Example: a 4000x3000 image requested at 1000x750 gives halves of 2000x1500. Since
            // 2000/1 > 1000 and 1500/1 > 750, the size doubles to 2; then 2000/2 is not above
            // 1000, so 2 is returned and the decode is 2000x1500. Images already within the
            // request get 1.
            if (height > reqHeight || width > reqWidth)
            {
                int halfHeight = (int)(height / 2);
                int halfWidth = (int)(width / 2);

                // Calculate the largest inSampleSize value that is a power of 2 and keeps both
                // height and width larger than the requested height and width.
                while ((halfHeight / inSampleSize) > reqHeight && (halfWidth / inSampleSize) > reqWidth)
                {
                    inSampleSize *= 2;
                }
            }

            return (int)inSampleSize;
        }

        /// <summary>
        /// Takes the text after the last ':' in the first column of the uri's first row as an image
        /// id. It then reads that id's Data column from MediaStore's external images; a null cursor
        /// from the second query yields null.
        /// </summary>
        private static string GetPathToImage(Android.Net.Uri uri)
        {
            string docId = "";
            using (var c1 = BaseActivity.Instance.ContentResolver.Query(uri, null, null, null, null))
            {
                c1.MoveToFirst();
                String document_id = c1.GetString(0);
                docId = document_id.Substring(document_id.LastIndexOf(":") + 1);
            }

            string path = null;

            string selection = MediaStore.Images.Media.InterfaceConsts.Id + " =? ";
            using (var cursor = BaseActivity.Instance.ContentResolver.Query(Android.Provider.MediaStore.Images.Media.ExternalContentUri, null, selection, new String[] { docId }, null))
            {
                if (cursor == null) return path;
                var columnIndex = cursor.GetColumnIndexOrThrow(Android.Provider.MediaStore.Images.Media.InterfaceConsts.Data);
                cursor.MoveToFirst();
                path = cursor.GetString(columnIndex);
            }
            return path;
        }

        private static async Task<BitmapFactory.Options> GetBitmapOptionsOfImageAsync(string PathName)
        {
            int height = -1;
            int width = -1;

            // First decode with inJustDecodeBounds=true to check dimensions
            BitmapFactory.Options options = new BitmapFactory.Options
            {
                InJustDecodeBounds = true
            };

            // Calculate height of bitmap
            await BitmapFactory.DecodeFileAsync(PathName, options);
            // Bounds-only decoding allocates no pixels and only fills OutWidth and OutHeight. The
            // same options object is returned for the real decode.
            height = options.OutHeight;
            width = options.OutWidth;
            Console.WriteLine($"Original Size= {width}x{height}");
            return options;
        }

        /// <summary>
        /// Drops everything from the first '.', so "icon.png" maps to the icon field of
        /// Resource.Drawable. An empty name gives 0, and so does a missing field, since GetField
        /// returns null and the resulting exception is caught.
        /// </summary>
        public static int GetImageResourceIdFromName(Android.App.Activity context, string name)
        {
            if (name == "")
            {
                return 0;
            }

            var file = name.Contains(".") ? name.Split('.').First() : name;
            try
            {
                return (int)typeof(Resource.Drawable).GetField(file).GetValue(null);
            }
            catch (Exception e)
            {
                return 0;
            }
        }
        public static async Task<Bitmap> LoadScaledDownBitmapForDisplayAsync(string PathName, int reqWidth, int reqHeight)
        {
            // Calculate inSampleSize
            BitmapFactory.Options options = await GetBitmapOptionsOfImageAsync(PathName);
            // Bounds are read before pixels are decoded. InJustDecodeBounds is then switched off,
            // so FixOrientation gets a full, subsampled bitmap.
            options.InSampleSize = CalculateInSampleSize(options, reqWidth, reqHeight);
            options.InJustDecodeBounds = false;
            return await FixOrientation(PathName, options);
        }

        public static async Task ClearDownloadedImages()
        {
            // Files are deleted one after another on the thread pool. A failure on one path is
            // ignored and the remaining paths are still tried.
            foreach (var path in downloadedPaths)
            {
                await Task.Run(() =>
                {
                    try
                    {
                        File.Delete(path);
                    }
                    catch { }
                });
            }
        }

        public static async Task<Bitmap> FixOrientation(string OriginalImageFilename, BitmapFactory.Options options)
        {
            // The bitmap is decoded before EXIF is read, so if reading the tag or rotating fails,
            // the unrotated bitmap is still returned.
            Bitmap bitmap = await BitmapFactory.DecodeFileAsync(OriginalImageFilename, options);
            ExifInterface ei = null;
            try
            {
                ei = new ExifInterface(OriginalImageFilename);
                int orientation = ei.GetAttributeInt(ExifInterface.TagOrientation, (int)Android.Media.Orientation.Normal);
                Matrix matrix = new Matrix();

                // A 90 or -90 degree turn swaps the sides, so 4000x3000 becomes 3000x4000. Normal
                // and unlisted values leave the bitmap untouched.
                switch (orientation)
                {
                    case (int)Android.Media.Orientation.Rotate180:
                    case (int)Android.Media.Orientation.FlipVertical:
                        matrix.PreRotate(180);
                        bitmap = Bitmap.CreateBitmap(bitmap, 0, 0, bitmap.Width, bitmap.Height, matrix, false);
                        matrix.Dispose(); matrix = null;
                        break;
                    case (int)Android.Media.Orientation.Transpose:
                    case (int)Android.Media.Orientation.Rotate90:
                        matrix.PreRotate(90);
                        bitmap = Bitmap.CreateBitmap(bitmap, 0, 0, bitmap.Width, bitmap.Height, matrix, false);
                        matrix.Dispose(); matrix = null;
                        break;
                    case (int)Android.Media.Orientation.Transverse:
                    case (int)Android.Media.Orientation.Rotate270:
                        matrix.PreRotate(-90);
                        bitmap = Bitmap.CreateBitmap(bitmap, 0, 0, bitmap.Width, bitmap.Height, matrix, false);
                        matrix.Dispose(); matrix = null;
                        break;
                }

            }
            catch (Exception e)
            {
            }

            return bitmap;
        }

        private static int getOrientation(Context context, Android.Net.Uri photoUri)
        {
            ICursor cursor = context.ContentResolver.Query(photoUri, new String[] { MediaStore.Images.ImageColumns.Orientation }, null, null, null);

            // Anything but exactly one row yields -1; otherwise the stored orientation value is
            // returned.
            if (cursor.Count != 1)
            {
                cursor.Close();
                return -1;
            }

            cursor.MoveToFirst();
            var result = cursor.GetInt(0);
            cursor.Close();
            cursor = null;
            return result;
        }

    }

    /// <summary>
    /// Reads text files bundled as app assets.
    /// </summary>
    public class ResourceHelper
    {
        /// <summary>
        /// Returns the whole asset as one string, or an empty string if it cannot be opened or
        /// read; the using block closes the reader.
        /// </summary>
        public static string GetAssetText(Context context, String filename)
        {
            try
            {
                using (StreamReader sr = new StreamReader(context.Assets.Open(filename)))
                {
                    return sr.ReadToEnd();
                }
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
    }
}
