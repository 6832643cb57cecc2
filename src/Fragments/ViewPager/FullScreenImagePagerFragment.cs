/*
 * Pages through a list of images full screen and shows a row of dot indicators. Create splits the
 * (id, url) pairs into parallel int and string arrays, because a Bundle cannot hold a tuple list,
 * and OnCreate zips them back by index. OnViewCreated builds one FullScreenImageFragment and one
 * dot for each non-empty url and hands the fragments to ImagePagerAdapter with
 * ChildFragmentManager. A PageSelected handler keeps the filled dot in step with the visible page.
 */
using System.Collections.Generic;
using System.Linq;
using Android.OS;
using Android.Views;
using Android.Widget;
using RaltaBex.Droid.Adapters;
using AndroidX.ViewPager.Widget;
using RaltaBex.Droid.Fragments.Base;
using RaltaBex.Droid.Helpers;
using RaltaBex.Droid.Views;

namespace RaltaBex.Droid.Fragments.ViewPager {
    public class FullScreenImagePagerFragment : BaseFragment {

        CustomViewPager viewPager;

        private List<(int id, string url)> imageUrls;
        
        private LinearLayout indicator_container;

        List<BaseFragment> fragments = new List<BaseFragment>();
        
        int currentPage;

        public static FullScreenImagePagerFragment Create(List<(int id, string url)> imageUrls, int currentPage = 0) {
            var pager = new FullScreenImagePagerFragment();
            pager.Arguments = new Bundle();
            pager.Arguments.PutIntArray("ids", imageUrls.Select(image => image.id).ToArray());
            pager.Arguments.PutStringArray("urls", imageUrls.Select(image => image.url).ToArray());
            pager.Arguments.PutInt("currentPage", currentPage);
            return pager;
        }

        public override void OnCreate(Bundle savedInstanceState) {
            base.OnCreate(savedInstanceState);
            var ids = Arguments.GetIntArray("ids");
            // Pairs url i with ids[i], which relies on both arrays having the same length, as
            // Create writes them.
            imageUrls = Arguments.GetStringArray("urls").Select((url, i) => (ids[i], url)).ToList();
            currentPage = Arguments.GetInt("currentPage");
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) {
            View view = inflater.Inflate(Resource.Layout.fragment_fullscreen_image_pager, container, false);
            viewPager = view.FindViewById<CustomViewPager>(Resource.Id.viewPager);
            indicator_container = view.FindViewById<LinearLayout>(Resource.Id.indicator_container);
            return view;
        }

        /// <summary>
        /// Builds a 10dp circle with 5dp side margins. Only the first dot built after the flag is
        /// reset starts filled.
        /// </summary>
        private ImageView createIndicator() {
            var indicator = new ImageView(BaseActivity.Instance);
            var size = AndroidHelper.pxFromDp(BaseActivity.Instance, 10);
            var layoutParams = new LinearLayout.LayoutParams(size, size);
            layoutParams.SetMargins(size/2, 0, size/2, 0);
            indicator.LayoutParameters = layoutParams;

            if (isFirstIndicator) {
                indicator.SetBackgroundResource(Resource.Drawable.circle_filled);
                isFirstIndicator = false;
            } else {
                indicator.SetBackgroundResource(Resource.Drawable.circle_empty);
            }
            
            return indicator;
        }
        
        /// <summary>
        /// Reset in OnViewCreated, so the first dot of each build is filled again.
        /// </summary>
        bool isFirstIndicator = true;

        public override void OnViewCreated(View view, Bundle savedInstanceState) {
            base.OnViewCreated(view, savedInstanceState);
            // The fragment list is a field that outlives the view, so it is emptied before the
            // view is rebuilt to avoid duplicate pages.
            fragments.Clear();
            isFirstIndicator = true;

            foreach (var imageWrapper in imageUrls) {
                // An empty url gets neither a page nor a dot, which keeps each dot's index equal
                // to its page's index.
                if (!string.IsNullOrEmpty(imageWrapper.url)) {
                    fragments.Add(FullScreenImageFragment.Create(imageWrapper.url, imageWrapper.id, viewPager));
                    
                    //Indicators
                    var indicator = createIndicator();
                    indicator_container.AddView(indicator);
                }
            }

            viewPager.Adapter = new ImagePagerAdapter(ChildFragmentManager, fragments);
            viewPager.PageSelected += (sender, e) => {
                
                // Clears every dot, then fills only the dot at the selected position, so exactly
                // one dot shows as current.
                for (int i = 0; i < indicator_container.ChildCount; i++) {
                    indicator_container.GetChildAt(i).SetBackgroundResource(Resource.Drawable.circle_empty);
                }
                
                var selectedIndicator = indicator_container.GetChildAt(e.Position);
                selectedIndicator.SetBackgroundResource(Resource.Drawable.circle_filled);
            };

            viewPager.Adapter.NotifyDataSetChanged();
            // Jumps straight to the requested page without a scroll animation.
            viewPager.SetCurrentItem(currentPage, false);
        }
        
    }
}
