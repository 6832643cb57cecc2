/*
 * Shows a pageable, pull-to-refresh list of posts for the menu item held in
 * BaseActivity.Instance.SelectedMenuItem, and styles the screen by that item's type. OnCreateView
 * injects the views, adds a dismissible overlay for Prayer and book filter buttons for Books,
 * wires TypeAdapter and starts a forced first load. getItems asks IPostService on a background
 * task for one page, using the category name, page size, selected book and a skip count, and
 * appends the result to Posts. It re-arms the adapter's MoreItems callback until a short page
 * marks the end. Posts, EndReached and IsGettingMoreItems are shared between the UI thread and
 * that task, and a book tap or a detail screen's update callback forces a reload from the first
 * page.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;

using Android.App;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Graphics.Drawables;

using Com.Lilarcor.Cheeseknife;
using SimpleInjector;

using RaltaBex.Store.Models;
using RaltaBex.Store.Models.Posts;
using RaltaBex.Interfaces.Services;
using RaltaBex.Droid.Helpers;
using RaltaBex.Droid.Adapters;

using AndroidX.RecyclerView.Widget;
using SwipeRefreshLayout = AndroidX.SwipeRefreshLayout.Widget.SwipeRefreshLayout;
using RaltaBex.Droid.Fragments.Base;
using RaltaBex.Droid.Fragments.Prayer;
using RaltaBex.Droid.Fragments.TagsFilter;

namespace RaltaBex.Droid.Fragments.Type
{
    public class TypeFragment : BaseFragment
    {
        /// <summary>
        /// These view fields are filled by Cheeseknife.Inject in OnCreateView and stay null until
        /// that call.
        /// </summary>
        [InjectView(Resource.Id.cont)]
        public RelativeLayout Cont;
        [InjectView(Resource.Id.recyclerView)]
        public RecyclerView RecyclerView;
        [InjectView(Resource.Id.swipeContainer)]
        public SwipeRefreshLayout SwipeContainer;
        [InjectView(Resource.Id.headerImageView)]
        public ImageView HeaderImageView;
        [InjectView(Resource.Id.booksContainer)]
        public LinearLayout BooksContainer;
        [InjectView(Resource.Id.booksTitle)]
        public TextView BooksTitle;
        [InjectView(Resource.Id.headerTitle)]
        public TextView HeaderTitle;
        [InjectView(Resource.Id.goToBlessingText)]
        public TextView GoToBlessingText;
        [InjectView(Resource.Id.goToBlessingLayout)]
        public RelativeLayout GoToBlessingLayout;

        /// <summary>
        /// Created in OnCreateView; getItems dereferences it, so no load may start before the
        /// adapter exists.
        /// </summary>
        private TypeAdapter Adapter;
        /// <summary>
        /// Set when a page comes back shorter than MaxItemsPerRequest; only a forced load clears it
        /// again.
        /// </summary>
        private bool EndReached = false;
        /// <summary>
        /// Page size sent as "max", and also the threshold for the last page: with 20, a reply of
        /// 13 posts marks the end.
        /// </summary>
        private int MaxItemsPerRequest = 20;
        /// <summary>
        /// Replaced by a new list, not cleared, on a forced load, so an in-flight request can tell
        /// by reference that its result is stale.
        /// </summary>
        private List<Post> Posts = new List<Post>();
        /// <summary>
        /// Keeps the MoreItems callback from starting a second page load while one is running.
        /// </summary>
        bool IsGettingMoreItems = false;

        /// <summary>
        /// Book filter sent as "selected_book"; null means no filter.
        /// </summary>
        private string SelectedBook;
        /// <summary>
        /// Button currently drawn as selected, remembered so its colours can be reset when another
        /// book is tapped.
        /// </summary>
        private Button CurrentSelectedBtnBook;

        public TypeFragment() { }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_type, container, false);
            // A clickable root consumes touches on its empty areas, so they are not handled by
            // views underneath.
            view.Clickable = true;
            Cheeseknife.Inject(this, view);
            // The argument is false only when the selected item is Prayer.
            SetTabbar(BaseActivity.Instance.SelectedMenuItem.ItemType != MenuItemType.Prayer);
            HeaderTitle.Typeface = FontHelper.GetSFTextBold(BaseActivity.Instance);
            HeaderTitle.SetTextSize(ComplexUnitType.Sp, 24);
            // Dreams gets a fixed title; every other type shows its menu item name.
            HeaderTitle.Text = BaseActivity.Instance.SelectedMenuItem.ItemType == MenuItemType.Dreams ? "Dreams/Visions" : BaseActivity.Instance.SelectedMenuItem.Name;
            GoToBlessingText.Typeface = FontHelper.GetSFDisplayBold(BaseActivity.Instance);
            if (BaseActivity.Instance.SelectedMenuItem.ItemType == MenuItemType.Proclamation || BaseActivity.Instance.SelectedMenuItem.ItemType == MenuItemType.Prayer)
            {
                HeaderImageView.SetImageResource(Resource.Drawable.newlogo_nobg);
            }
            // For Prayer, covers the screen with a half-transparent black layer (alpha 125 of 255)
            // that stops 80dp above the bottom, centred end text and a round close button 40dp
            // square, 30dp from the top-left.
            if (BaseActivity.Instance.SelectedMenuItem.ItemType == MenuItemType.Prayer)
            {
                var overlay = new RelativeLayout(BaseActivity.Instance);
                overlay.SetBackgroundColor(Color.Argb(125, 0, 0, 0));
                var overlayLayoutParams = new StaggeredGridLayoutManager.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
                overlayLayoutParams.SetMargins(0, 0, 0, AndroidHelper.pxFromDp(BaseActivity.Instance, 80));
                overlay.LayoutParameters = overlayLayoutParams;
                Cont.AddView(overlay);

                var tv = new TextView(BaseActivity.Instance);
                tv.LayoutParameters = new StaggeredGridLayoutManager.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
                int padding = AndroidHelper.pxFromDp(BaseActivity.Instance, 20);
                tv.SetPadding(padding, padding, padding, padding);
                tv.Gravity = GravityFlags.Center;
                tv.Text = ConfigSettings.PrayerEndText;
                tv.SetTextColor(ColorHelper.GetBackgroundColor());
                Cont.AddView(tv);

                var close = new ImageButton(BaseActivity.Instance);
                int btnWidthHeight = AndroidHelper.pxFromDp(BaseActivity.Instance, 40);
                var layoutParams = new RelativeLayout.LayoutParams(btnWidthHeight, btnWidthHeight);
                int margin = AndroidHelper.pxFromDp(BaseActivity.Instance, 30);
                layoutParams.SetMargins(margin, margin, 0, 0);
                close.LayoutParameters = layoutParams;
                close.SetImageResource(Resource.Drawable.close);
                close.SetColorFilter(Color.Gray, PorterDuff.Mode.SrcAtop);
                close.Background = ColorHelper.GetBorder(new int[] { ColorHelper.GetBackgroundColor(), ColorHelper.GetBackgroundColor() },
                                                          AndroidHelper.pxFromDp(BaseActivity.Instance, 20),
                                                          BaseActivity.Instance);
                close.SetScaleType(ImageView.ScaleType.CenterInside);
                Cont.AddView(close);
                // Removing the three views is the only way the overlay goes away; the handler
                // captures the local views, which it clears afterwards.
                close.Click += (a, b) =>
                {
                    Cont.RemoveView(tv);
                    Cont.RemoveView(overlay);
                    Cont.RemoveView(close);
                    tv = null;
                    overlay = null;
                    close = null;
                };
            }
            // Reads CurrentType rather than SelectedMenuItem; the link to the day prayer screen
            // shows only for Blessing.
            GoToBlessingLayout.Visibility = CurrentType.ItemType == MenuItemType.Blessing ? ViewStates.Visible : ViewStates.Gone;
            AddBooksView();
            var layoutManager = new LinearLayoutManager(Activity) { Orientation = LinearLayoutManager.Vertical };
            RecyclerView.SetLayoutManager(layoutManager);
            // Pulling down restarts from the first page.
            SwipeContainer.Refresh += (sender, e) =>
            {
                SwipeContainer.Refreshing = true;
                Vibrate();
                getItems(true);
            };
            // The spinner shows at once because the first load below is forced and runs in the
            // background.
            SwipeContainer.Refreshing = true;
            Adapter = new TypeAdapter(BaseActivity.Instance,
                                      PostSelected,
                                      TagSelected,
                                      TypeTapped,
                                      AddToBlessingsTapped);
            RecyclerView.SetAdapter(Adapter);
            getItems(true);

            return view;
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);
            if (View == null)
            {
                return;
            }
            // Removing before adding keeps the handler attached once even if this method runs more
            // than once for the same view.
            GoToBlessingText.Click -= GoToBlessingText_Click;
            GoToBlessingText.Click += GoToBlessingText_Click;
        }

        void GoToBlessingText_Click(object sender, EventArgs e)
        {
            // CurrentType is switched to the DayPrayer menu item before the day prayer fragment is
            // shown; Find gives null if no such item exists.
            CurrentType = ConfigSettings.MenuItems.Find(mi => mi.ItemType == MenuItemType.DayPrayer);
            var dayPrayerFrag = new DayPrayerFragment();
            ShowFragment(dayPrayerFrag, new List<int>());
        }

        /// <summary>
        /// Declared async void, so callers continue before the user lookup finishes. RemoveAllViews
        /// makes repeated calls rebuild the buttons instead of adding duplicates. A button whose
        /// text equals SelectedBook is drawn selected and becomes CurrentSelectedBtnBook, so the
        /// choice survives each rebuild.
        /// </summary>
        async void AddBooksView()
        {
            BooksContainer.Visibility = BooksTitle.Visibility = BaseActivity.Instance.SelectedMenuItem.ItemType == MenuItemType.Books ? ViewStates.Visible : ViewStates.Gone;
            if (BaseActivity.Instance.SelectedMenuItem.ItemType != MenuItemType.Books)
            {
                return;
            }
            // For any type other than Books the method has already returned, so only the Books
            // screen asks for the current user.
            var service = DI.Container.GetInstance<IUserService>();
            var currentUser = await service.CurrentUser();
            // With no signed-in user the container keeps whatever it showed before.
            if (currentUser == null)
            {
                return;
            }
            List<string> books = currentUser.Books;
            BooksTitle.Text = "BOOKS";
            BooksTitle.SetTextColor(ColorHelper.GetSubTextColor());
            BooksTitle.Typeface = FontHelper.GetSFTextRegular(BaseActivity.Instance);
            BooksTitle.SetTextSize(ComplexUnitType.Sp, 9);
            BooksContainer.RemoveAllViews();
            // Every book button is 80dp by 60dp with a 10dp margin on each side.
            int width = AndroidHelper.pxFromDp(BaseActivity.Instance, 80);
            int height = AndroidHelper.pxFromDp(BaseActivity.Instance, 60);
            int margin = AndroidHelper.pxFromDp(BaseActivity.Instance, 10);
            foreach (var book in books)
            {
                Button btn = new Button(BaseActivity.Instance);
                var layoutParams = new LinearLayout.LayoutParams(width, height);
                layoutParams.SetMargins(margin, margin, margin, margin);
                btn.LayoutParameters = layoutParams;
                btn.SetBackgroundColor(SelectedBook == book ? ColorHelper.GetMainColor() : ColorHelper.GetLightPinkColor());
                btn.SetTextColor(SelectedBook == book ? ColorHelper.GetBackgroundColor() : ColorHelper.GetMainColor());
                if (SelectedBook == book)
                {
                    CurrentSelectedBtnBook = btn;
                }
                btn.Typeface = FontHelper.GetPoppinsSemiBold(BaseActivity.Instance);
                btn.SetTextSize(ComplexUnitType.Sp, 12);
                btn.SetAllCaps(false);
                btn.Text = book;
                btn.SetMaxLines(2);
                btn.Gravity = GravityFlags.Center;
                BooksContainer.AddView(btn);
                btn.Click += Btn_TouchUpInside;
            }
        }

        /// <summary>
        /// Tapping the selected book clears the filter; tapping another selects it. For example,
        /// with "A" selected, tapping "A" sets SelectedBook to null, while tapping "B" sets it to
        /// "B". Either way the list reloads from the first page.
        /// </summary>
        void Btn_TouchUpInside (object sender, EventArgs e)
        {
            var Btn = sender as Button;
            if (Btn == null)
            {
                return;
            }

            if (CurrentSelectedBtnBook != null)
            {
                CurrentSelectedBtnBook.SetBackgroundColor(ColorHelper.GetLightPinkColor());
                CurrentSelectedBtnBook.SetTextColor(ColorHelper.GetMainColor());
            }

            // Buttons are matched by text, not by reference, because each rebuild creates new
            // button objects.
            if (CurrentSelectedBtnBook != null && CurrentSelectedBtnBook.Text == Btn.Text)
            {
                CurrentSelectedBtnBook = null;
                SelectedBook = null;
            }
            else
            {
                CurrentSelectedBtnBook = Btn;
                CurrentSelectedBtnBook.SetBackgroundColor(ColorHelper.GetMainColor());
                CurrentSelectedBtnBook.SetTextColor(ColorHelper.GetBackgroundColor());
                SelectedBook = Btn.Text;
            }
            getItems(true);
        }

        /// <summary>
        /// force true starts over: EndReached is cleared and Posts gets a new empty list, so "skip"
        /// is 0. Otherwise "skip" is the number of posts already loaded. For example, with 20
        /// loaded, the request skips 20; a reply of 7 leaves 27 posts and ends paging.
        /// </summary>
        private void getItems(bool force)
        {
            if (force)
            {
                EndReached = false;
                Posts = new List<Post>();
            }
            // Cleared first so the adapter cannot ask for another page until this one finishes and
            // sets the callback again.
            Adapter.MoreItems = null;
            IsGettingMoreItems = true;
            if (EndReached)
            {
                IsGettingMoreItems = false;
                SwipeContainer.Refreshing = false;
                return;
            }
            SwipeContainer.Refreshing = true;
            // Captures the list this request belongs to; the reference is compared after the
            // await.
            var requestedPosts = Posts;
            Task.Run(async () => {
                try
                {
                    IPostService service = DI.Container.GetInstance<IPostService>();
                    Dictionary<string,object> body = new Dictionary<string, object>();
                    body.Add("category", BaseActivity.Instance.SelectedMenuItem.Name.ToLower());
                    body.Add("max", MaxItemsPerRequest);
                    body.Add("selected_book", SelectedBook);
                    body.Add("skip", requestedPosts.Count);
                    // force is passed on to the service as well.
                    List<Post> posts = await service.GetListItems(body, force);
                    // A forced load started meanwhile has replaced Posts, so this older result is
                    // dropped instead of being mixed into the new list.
                    if (requestedPosts != Posts)
                    {
                        return;
                    }
                    if (posts.Count < MaxItemsPerRequest || posts.Count == 0)
                    {
                        EndReached = true;
                    }
                    requestedPosts.AddRange(posts);
                    // The task runs off the UI thread, so the adapter is updated through
                    // RunOnUiThread.
                    RunOnUiThread(() => {
                        Adapter.SetItems(Posts);
                    });
                    if (!EndReached)
                    {
                        // Set again after each page that is not the last, so the adapter can ask
                        // for the next page; the flag check stops overlapping loads.
                        Adapter.MoreItems = () =>
                        {
                            if (IsGettingMoreItems)
                            {
                                return;
                            }
                            getItems(false);
                        };
                    }
                }
                catch (Exception ex)
                {
                    // Errors go to the base class helper; the finally block still resets the
                    // spinner and flags.
                    ShowErrorOfType(ex);
                }
                finally
                {
                    // Also runs when a stale result returned early. It stops the spinner, clears
                    // both loading flags and rebuilds the book buttons after every load.
                    RunOnUiThread(() => {
                        SwipeContainer.Refreshing = false;
                        IsGettingMoreItems = false;
                        IsLoading = false;
                        AddBooksView();
                    });
                }
            });
        }

        /// <summary>
        /// Rebuilds the book buttons when the fragment shows again, but only on the Books screen,
        /// where the container is visible.
        /// </summary>
        public override void FragmentAppeared ()
        {
            base.FragmentAppeared ();
            if (BooksContainer.Visibility == ViewStates.Visible)
            {
                AddBooksView();
            }
        }

        /// <summary>
        /// Posts in category "proclamation" or "prayer" open PrayerDetailFragment; any other
        /// category opens TypeDetailsFragment. Each detail screen gets a ShouldUpdateList callback
        /// that forces a reload. IsLoading goes back to false at once, because getItems returns as
        /// soon as its task is started.
        /// </summary>
        private void PostSelected(Post item)
        {
            if (item.Category == "proclamation")
            {
                var proclDetailsFragment = new PrayerDetailFragment(item);
                proclDetailsFragment.ShouldUpdateList = async (post) => {
                    IsLoading = true;
                    getItems(true);
                    IsLoading = false;
                };
                BaseActivity.Instance.ShowFragment(proclDetailsFragment);
            }
            else if (item.Category == "prayer")
            {
                var prayDetailsFragment = new PrayerDetailFragment(item);
                prayDetailsFragment.ShouldUpdateList = async (post) => {
                    IsLoading = true;
                    getItems(true);
                    IsLoading = false;
                };
                BaseActivity.Instance.ShowFragment(prayDetailsFragment);
            }
            else
            {
                var fragment = new TypeDetailsFragment(item);
                fragment.ShouldUpdateList = async (post) => {
                    IsLoading = true;
                    getItems(true);
                    IsLoading = false;
                };
                BaseActivity.Instance.ShowFragment(fragment);
            }
        }

        private void TagSelected(string tag)
        {
            // Opens a list for the tapped tag.
            var tagFrag = new TagFragment(tag);
            BaseActivity.Instance.ShowFragment(tagFrag);
        }

        private void TypeTapped(MenuItemObject type)
        {
            // The new selection must be stored before the fragment is created, because its
            // OnCreateView reads SelectedMenuItem.
            BaseActivity.Instance.SelectedMenuItem = type;
            var frag = new TypeFragment();
            BaseActivity.Instance.ShowFragment(frag);
        }

        private void AddToBlessingsTapped(Post item)
        {
            
        }
    }
}
