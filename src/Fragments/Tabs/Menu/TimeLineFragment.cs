/*
 * Shows the user's timeline. It lists posts from the start of the current month in full, followed
 * by one header and one collapsed archive entry for each remaining post summary. Tapping an
 * archive entry loads that month's posts in place of its placeholders, while tapping a real post
 * opens a detail screen whose ShouldUpdateList callback reloads the whole list. While a stored
 * preference flag is unset, a subscription screen is shown first and loading runs from its
 * callback; otherwise loading starts at once. When constructed after a login, the user is
 * refreshed first, and for server-backed users any previous store purchase is validated, before
 * posts are loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;

using AndroidX.RecyclerView.Widget;
using AndroidX.SwipeRefreshLayout.Widget;

using Com.Lilarcor.Cheeseknife;

using RaltaBex.Droid.Adapters;
using RaltaBex.Droid.Fragments.Base;
using RaltaBex.Droid.Fragments.Prayer;
using RaltaBex.Droid.Fragments.TagsFilter;
using RaltaBex.Droid.Fragments.Tabs.Menu.Settings;
using RaltaBex.Droid.Fragments.Type;
using RaltaBex.Droid.Helpers;
using RaltaBex.Interfaces.ApiEndpoints;
using RaltaBex.Interfaces.Services;
using RaltaBex.Store.Models;
using RaltaBex.Store.Models.Posts;

using Plugin.XFInAppBilling;

using Xamarin.Essentials;

using static Android.Resource;

namespace RaltaBex.Droid.Fragments.Tabs.Menu
{
    public class TimeLineFragment : BaseFragment
    {
        /// <summary>
        /// Bound by Cheeseknife.Inject; the adapter is set in OnCreateView and the layout manager
        /// in OnActivityCreated.
        /// </summary>
        [InjectView(Resource.Id.recyclerView)]
        public RecyclerView RecyclerView;

        /// <summary>
        /// Pull-to-refresh container whose spinner is turned on at each load start and off in every
        /// finally block.
        /// </summary>
        [InjectView(Resource.Id.swipe_container)]
        public SwipeRefreshLayout SwipeContainer;

        TimeLineAdapter Adapter;
        /// <summary>
        /// The full list handed to the adapter, including the synthetic header and archive entries.
        /// getItems replaces it, and getMoreItems edits and re-sorts it.
        /// </summary>
        List<Post> Posts = new List<Post>();
        /// <summary>
        /// Period summaries from IPostSummaryService; each one except the current month's becomes a
        /// header plus an archive placeholder.
        /// </summary>
        List<PostSummary> summaries = new List<PostSummary>();
        /// <summary>
        /// Retry counter shared by getItems and getMoreItems. A cancelled request is retried up to
        /// three more times, and the counter goes back to zero after a successful fetch or a final
        /// failure.
        /// </summary>
        int NumberOfTries;
        /// <summary>
        /// Set by the constructor; when true, the first load goes through GetUser to refresh the
        /// user and subscription before posts are loaded.
        /// </summary>
        bool JustLoggedIn;

        public TimeLineFragment(bool justLoggedIn = false)
        {
            JustLoggedIn = justLoggedIn;
        }

        public TimeLineFragment()
        {
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_timeline, container, false);

            Cheeseknife.Inject(this, view);

            SetTabbar(true);

            Adapter = new TimeLineAdapter(BaseActivity.Instance, PostSelected, TagSelected, TypeSelected);

            RecyclerView.SetAdapter(Adapter);

            // Pull-to-refresh vibrates and reloads with force set to true for the service calls.
            SwipeContainer.Refresh += delegate
            {
                SwipeContainer.Refreshing = true;
                Vibrate();
                getItems(true);
            };

            return view;
        }

        /// <summary>
        /// Routes a tap by the post's Category: the archive placeholder "no_cat" expands its month,
        /// "proclamation" and "prayer" open PrayerDetailFragment, and anything else opens
        /// TypeDetailsFragment. Each detail screen gets a callback that forces a full reload, which
        /// also collapses any months expanded earlier because Posts is rebuilt from scratch.
        /// </summary>
        void PostSelected(Post item)
        {
            if (item.Category == "no_cat")
            {
                // Not awaited; its result is ignored, and errors are handled inside getMoreItems.
                getMoreItems(item);
                return;
            }

            if (item.Category == "proclamation")
            {
                var fragment = new PrayerDetailFragment(item);
                fragment.ShouldUpdateList = async (Post post) =>
                {
                    IsLoading = true;
                    await getItems(true);
                    IsLoading = false;
                };
                ShowFragment(fragment, new List<int>());
            }
            else if (item.Category == "prayer")
            {
                var fragment = new PrayerDetailFragment(item);
                fragment.ShouldUpdateList = async (Post post) =>
                {
                    IsLoading = true;
                    await getItems(true);
                    IsLoading = false;
                };
                ShowFragment(fragment, new List<int>());
            }
            else
            {
                var fragment = new TypeDetailsFragment(item);
                fragment.ShouldUpdateList = async (Post post) =>
                {
                    IsLoading = true;
                    await getItems(true);
                    IsLoading = false;
                };
                ShowFragment(fragment, new List<int>());
            }
        }

        void TagSelected(string tag)
        {
            var f = new TagFragment(tag);
             BaseActivity.Instance.ShowFragment(f);
        }

        /// <summary>
        /// The chosen type is stored on the activity before TypeFragment is shown.
        /// </summary>
        void TypeSelected(MenuItemObject type)
        {
            BaseActivity.Instance.SelectedMenuItem = type;
            var f = new TypeFragment();
            BaseActivity.Instance.ShowFragment(f);
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);

            if (View == null) return;

            var layout = new LinearLayoutManager(Activity);
            layout.Orientation = LinearLayoutManager.Vertical;
            RecyclerView.SetLayoutManager(layout);
            // The flag is set before the subscription screen is shown, so later creations skip
            // straight to loading. On this path, loading waits until the subscription screen
            // invokes its callback.
            if (!DidShowIAPAfterLogin())
            {
                RunOnUiThread(() =>
                {
                    SetDidShowIAPAfterLogin();
                    SubscriptionFragment fragment = new SubscriptionFragment(true, () =>
                    {
                        if (!JustLoggedIn)
                        {
                            getItems(true);
                        }
                        else
                        {
                            GetUser();
                        }
                    });
                    BaseActivity.Instance.ShowFragment(fragment);
                });
            }
            else
            {
                SwipeContainer.Refreshing = true;
                if (!JustLoggedIn)
                {
                    getItems(true);
                }
                else
                {
                    GetUser();
                }
            }
        }

        /// <summary>
        /// Reloads the current user. For a Backend user it also fetches the user from the server
        /// and, if the billing plugin returns a previous purchase, sends its token and Sku to the
        /// profile endpoint for validation. Posts are loaded last. An exception whose message
        /// mentions "canceled" makes the method call itself again before the error is shown.
        /// </summary>
        async Task GetUser()
        {
            IsLoading = true;
            try
            {
                CurrentUser = await DI.Container.GetInstance<IUserService>().CurrentUser();
                if (CurrentUser.AppUsage == AppUsage.Backend)
                {
                    CurrentUser = await DI.Container.GetInstance<IUserService>().GetUserFromServer();

                    var purchase = await IAPManager.GetPreviousPurchases();
                    if (purchase != null)
                    {
                        await DI.Container.GetInstance<IProfileEndpoint>().ValidateSubsciption(purchase.PurchaseToken, "google", purchase.Sku);
                    }
                }
                await getItems(true);
            }
            catch (Exception ex)
            {
                if (ex.Message.ToLower().Contains("canceled"))
                {
                    await GetUser();
                }
                ShowErrorOfType(ex);
            }
            finally
            {
                // Stops the refresh spinner on the UI thread on every outcome.
                RunOnUiThread(() =>
                {
                    SwipeContainer.Refreshing = false;
                });
                IsLoading = false;
            }
        }

        /// <summary>
        /// The flag is stored as an integer: 1 means the screen was shown, and the default 0 when
        /// the key is missing means it was not.
        /// </summary>
        bool DidShowIAPAfterLogin()
        {
            return Preferences.Get("AFTERLOGINIAP", 0) == 1;
        }

        void SetDidShowIAPAfterLogin()
        {
            Preferences.Set("AFTERLOGINIAP", 1);
        }

        /// <summary>
        /// Expands one archive placeholder by fetching posts from the placeholder's CreatedAt to
        /// one month later. It then removes that month's header and archive entries, appends the
        /// posts and re-sorts the list newest first. For example, a placeholder at midnight on the
        /// first of a month requests that whole month, and its timestamp equals the computed
        /// first-of-month date, so both synthetic entries are found and removed.
        /// </summary>
        async Task<bool> getMoreItems(Post postSummary)
        {
            IsLoading = true;
            try
            {
                var service = DI.Container.GetInstance<IPostService>();
                var dict = new Dictionary<string, object>
                {
                    { "from", postSummary.CreatedAt },
                    { "to", postSummary.CreatedAt.AddMonths(1) }
                };

                var posts = await service.GetListItems(dict, true);
                NumberOfTries = 0;
                // Returning before the removals keeps the placeholder visible when the month has
                // no posts.
                if (posts.Count == 0) return true;
                var date = new DateTime(postSummary.CreatedAt.Year, postSummary.CreatedAt.Month, 1);
                Posts.Remove(Posts.Find(p => p.CreatedAt == date && p.PostType == PostType.Archive));
                Posts.Remove(Posts.Find(p => p.CreatedAt == date && p.PostType == PostType.Header));
                foreach (var item in posts)
                {
                    Posts.Add(item);
                }
                // Re-sorting by CreatedAt in descending order places the fetched posts among the
                // other entries by date, since the list was appended to unsorted.
                Posts = Posts.OrderByDescending(r => r.CreatedAt).ToList();
                RunOnUiThread(() =>
                {
                    Adapter.SetItems(Posts);
                });
                return true;
            }
            catch (TaskCanceledException ex) when (NumberOfTries < 3)
            {
                NumberOfTries++;
                return await getMoreItems(postSummary);
            }
            catch (Exception ex)
            {
                // Other exceptions whose message mentions cancellation get the same limited retry;
                // any other exception resets the counter and shows the error.
                if (ex.Message.ToLower().Contains("canceled") && NumberOfTries < 3)
                {
                    NumberOfTries++;
                    return await getMoreItems(postSummary);
                }
                NumberOfTries = 0;
                ShowErrorOfType(ex);
                return false;
            }
            finally
            {
                RunOnUiThread(() =>
                {
                    SwipeContainer.Refreshing = false;
                    IsLoading = false;
                });
            }
        }

        /// <summary>
        /// Rebuilds the whole list. It loads up to 999 posts from the first day of the current
        /// month, then adds one header and one archive entry per summary. The summary for the
        /// current month is skipped because its posts are already in the list. Errors and retries
        /// follow the same rules as getMoreItems.
        /// </summary>
        async Task<bool> getItems(bool force)
        {
            var fromDate = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
            var toDate = fromDate.AddMonths(1).AddDays(-1);
            RunOnUiThread(() =>
            {
                SwipeContainer.Refreshing = true;
            });
            try
            {
                var service = DI.Container.GetInstance<IPostService>();
                var dict = new Dictionary<string, object> { 
                    { "from", fromDate },
                    { "max", 999 }
                };

                Posts = await service.GetListItems(dict, force);

                summaries = await DI.Container.GetInstance<IPostSummaryService>().GetItems(null, force);
                NumberOfTries = 0;
                // Compares the month number only, and only the first matching summary is removed.
                var summary = summaries.Find(s => s.From.Month == DateTime.Today.Month);
                if (summary != null)
                {
                    summaries.Remove(summary);
                }

                foreach(var item in summaries)
                {
                    // Header titles: a summary starting today reads "Today", one starting on the
                    // fixed far-future date the code checks reads "Drafts", and any other shows
                    // its start in the dd-MM-yyyy pattern.
                    Posts.Add(new Post { PostType = PostType.Header, Title = item.From.Date == DateTime.Today ? "Today" : item.From.Date == new DateTime(3000, 1, 1) ? "Drafts" : item.From.ToString("dd-MM-yyyy"), CreatedAt = item.From });
                    // The placeholder takes the summary's start without a time and Category
                    // "no_cat", which PostSelected routes to getMoreItems. Content shows the
                    // count, so a Count of 12 reads "Show 12 items".
                    Posts.Add(new Post
                    {
                        PostType = PostType.Archive,
                        ArchiveCount = item.Count,
                        CreatedAt = new DateTime(item.From.Year, item.From.Month, item.From.Day),
                        Category = "no_cat",
                        Content = $"Show {item.Count} items"
                    });
                }
                // The list is not sorted here, so the synthetic entries follow the fetched posts
                // in summary order.
                RunOnUiThread(() =>
                {
                    Adapter.SetItems(Posts);
                });
                return true;
            }
            catch (TaskCanceledException ex) when (NumberOfTries < 3)
            {
                NumberOfTries++;
                return await getItems(force);
            }
            catch (Exception ex)
            {
                if (ex.Message.ToLower().Contains("canceled") && NumberOfTries < 3)
                {
                    NumberOfTries++;
                    return await getItems(force);
                }
                NumberOfTries = 0;
                ShowErrorOfType(ex);
                return false;
            }
            finally {
                // Stops the spinner and clears loading on the UI thread whether the load
                // succeeded, failed or ended in a retry.
                RunOnUiThread(() =>
                {
                    SwipeContainer.Refreshing = false;
                    IsLoading = false;
                });
            }
        }

    }
}
