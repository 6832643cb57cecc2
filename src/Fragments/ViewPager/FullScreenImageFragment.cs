/*
 * Shows one image in a zoomable PhotoView under a half-transparent header with a close button, and
 * tapping the image fades the header in or out. Create stores the url and itemId in Arguments,
 * which OnCreate reads back. The viewPager reference is kept only in a field. OnCreateView looks
 * up the views, and OnActivityCreated, which depends on them, wires the handlers and asks
 * ImageResizerHelper to load the image.
 */
using System;
using System.Threading.Tasks;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Provider;
using Android.Views;
using Android.Widget;
using RaltaBex.Droid.Fragments.Base;
using RaltaBex.Droid.Helpers;
using RaltaBex.Droid.Views;
using Xamarin.Essentials;
using ImageViews.Photo;

namespace RaltaBex.Droid.Fragments.ViewPager {
    public class FullScreenImageFragment : BaseFragment {

        private int itemId;
        private string urlString;
        private PhotoView photoView;
        private ImageButton closeButton;
        private RelativeLayout headerView;

        CustomViewPager viewPager;

        public static FullScreenImageFragment Create(string url, int itemId, CustomViewPager viewPager = null) {
            var fragment = new FullScreenImageFragment();
            fragment.Arguments = new Bundle();
            fragment.Arguments.PutString("url", url);
            fragment.viewPager = viewPager;
            fragment.Arguments.PutInt("itemId", itemId);
            return fragment;
        }

        public override void OnCreate(Bundle savedInstanceState) {
            base.OnCreate(savedInstanceState);
            urlString = Arguments.GetString("url");
            itemId = Arguments.GetInt("itemId");
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) {
            View view = inflater.Inflate(Resource.Layout.fragment_fullscreen_image, container, false);
            photoView = (PhotoView)view.FindViewById(Resource.Id.image_touch);
            headerView = view.FindViewById<RelativeLayout>(Resource.Id.header_layout);
            closeButton = view.FindViewById<ImageButton>(Resource.Id.closeButton);
            return view;
        }

        public override void OnActivityCreated(Bundle savedInstanceState) {
            base.OnActivityCreated(savedInstanceState);
            // Without an inflated view there are no header or image views to wire.
            if (View == null) { return; }
            
            var color = Android.Graphics.Color.Black;
            // An alpha of 127 out of 255 makes the header black at about half opacity.
            color.A = 127;
            headerView.SetBackgroundColor(color);

            closeButton.Click += (sender, e) => {
                BaseActivity.Instance.OnBackPressed();
            };
            photoView.LongClickable = true;
            photoView.Click += (sender, e) => {
                // By default a tap hides the header. If its alpha is exactly 0, the tap shows it
                // instead, and the header is made visible before fading so the fade-in can be
                // seen.
                float alpha = 0;
                var state = ViewStates.Gone;
                if (headerView.Alpha == 0) {
                    alpha = 1;
                    state = ViewStates.Visible;
                    headerView.Visibility = state;
                }
                headerView.Animate().Alpha(alpha).SetDuration(500).Start();
                
                // After 500 ms, the length of the fade, the final visibility is applied. When
                // hiding, this sets Gone only once the fade has ended. View changes have to go
                // back to the UI thread, hence RunOnUiThread.
                Task.Run(async () => {
                    await Task.Delay(500);
                    BaseActivity.Instance.RunOnUiThread(() => {
                        headerView.Visibility = state;
                    });
                });
            };
            
            ImageResizerHelper.SetImage(BaseActivity.Instance, itemId, urlString, photoView, false);
        }

        void storeImage() {
            // The cast throws if the image drawable is not a BitmapDrawable. The image is inserted
            // into the gallery with the current time as its title.
            var bit = ((BitmapDrawable)photoView.Drawable).Bitmap;
            MediaStore.Images.Media.InsertImage(BaseActivity.Instance.ContentResolver, bit, DateTime.Now.ToString("dd-MMMM-yyyy hh:mm:ss"), "");
            Toast.MakeText(BaseActivity.Instance, "Afbeelding opgeslagen", ToastLength.Short).Show();
        }
    }
}
