// Stand-in for Glide (Com.Bumptech.Glide): Load(...).Into(imageView) sets the image view's source at once, decoding local files.
using System;
using System.IO;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Widget;
using Com.Bumptech.Glide.Load;
using Com.Bumptech.Glide.Request;

namespace Com.Bumptech.Glide
{
    public class Glide : Java.Lang.Object
    {
        public static RequestManager With(Context context) => new RequestManager();
        public static RequestManager With(Activity activity) => new RequestManager();
        public static RequestManager With(Android.Views.View view) => new RequestManager();
    }

    public class RequestManager : Java.Lang.Object
    {
        public RequestManager ApplyDefaultRequestOptions(RequestOptions options) => this;
        public RequestBuilder Load(string model) => new RequestBuilder(model);
        public RequestBuilder Load(Android.Net.Uri model) => new RequestBuilder(model?.ToString());
        public RequestBuilder Load(Java.IO.File model) => new RequestBuilder(model?.AbsolutePath);
        public RequestBuilder Load(int resourceId) => new RequestBuilder(resourceId);
        public RequestBuilder Load(Bitmap bitmap) => new RequestBuilder(bitmap);
    }

    public class RequestBuilder : Java.Lang.Object
    {
        readonly object model;
        internal RequestBuilder(object model) { this.model = model; }
        /// <summary>
        /// The options and crop calls hand back the builder unchanged, so no transformation is
        /// applied, unlike Glide, which crops the loaded image.
        /// </summary>
        public RequestBuilder Apply(RequestOptions options) => this;
        public RequestBuilder CenterCrop() => this;
        public RequestBuilder CircleCrop() => this;

        public Java.Lang.Object Into(ImageView view)
        {
            switch (model)
            {
                case int id:
                    view.SetImageResource(id);
                    break;
                case Bitmap b:
                    view.SetImageBitmap(b);
                    break;
                case string s:
                    var path = s.StartsWith("file://") ? Android.Net.Uri.Parse(s).Path : s;
                    view.SetImageBitmap(File.Exists(path) ? BitmapFactory.DecodeFile(path) ?? BitmapFactory.DecodeResource(null, 0) : BitmapFactory.DecodeResource(null, 0));
                    view.Source = s;
                    break;
                default:
                    view.SetImageDrawable(null);
                    break;
            }
            // Returns null, where Glide's Into returns the target that it loads into.
            return null;
        }
    }
}

namespace Com.Bumptech.Glide.Load
{
    public interface ITransformation : Android.Runtime.IJavaObject { }
}

namespace Com.Bumptech.Glide.Load.Resource.Bitmap
{
    public class CircleCrop : Java.Lang.Object, ITransformation { }
}

namespace Com.Bumptech.Glide.Request
{
    public class RequestOptions : Java.Lang.Object
    {
        public RequestOptions Transform(ITransformation transformation) => this;
        public RequestOptions DontTransform() => this;
    }
}
