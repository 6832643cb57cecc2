/*
 * Shows the list of prayers for one day and keeps the day's alarm button styled to match the
 * user's reminders. The constructor fixes the day number. OnCreateView builds the list and the
 * refresh gesture, then calls getItems. getItems fetches the current user and the day's posts on a
 * background task and hands the result to the adapter on the UI thread. Tapping an item opens
 * either a creation screen or a detail screen. The detail screen calls back into getItems, so the
 * list reloads after changes made there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using RaltaBex.Droid.Adapters;
using RaltaBex.Droid.Fragments.Base;
using RaltaBex.Droid.Fragments.Prayer.DayReminders;
using RaltaBex.Interfaces.Services;
using Com.Lilarcor.Cheeseknife;
using RaltaBex.Store.Models.Posts;
using RaltaBex.Interfaces.ApiEndpoints;
using RaltaBex.Store.Models;
using Android.Graphics.Drawables;
using RaltaBex.Droid.Helpers;
using Android.Graphics;

namespace RaltaBex.Droid.Fragments.Prayer
{
    public class DayPrayerDetailFragment : BaseFragment
    {
        /// <summary>
        /// Last list fetched by getItems, replaced on each load; it is only assigned there, so it
        /// holds nothing until the first fetch completes.
        /// </summary>
        List<Store.Models.Posts.Post> Prayers;
        bool isChecked = false;
        IPostService Service;
        int CurrentDay;

        /// <summary>
        /// Optional callback that DeletePosts invokes after a successful bulk delete so the owning
        /// screen can reload.
        /// </summary>
        public System.Action ShouldUpdateList;

        [InjectView(Resource.Id.swipeContainer)]
        public AndroidX.SwipeRefreshLayout.Widget.SwipeRefreshLayout SwipeContainer;

        [InjectView(Resource.Id.rv_posts)]
        public RecyclerView RecyclerView;

        [InjectView(Resource.Id.back_btn)]
        public ImageButton BackBtn;

        [InjectView(Resource.Id.nav_title)]
        public TextView Title;

        private DayPrayerDetailAdapter Adapter;

        /// <summary>
        /// CurrentDay is the key looked up in ConfigSettings.Days for the title and sent as the
        /// "day" filter when fetching.
        /// </summary>
        public DayPrayerDetailFragment(int currentDay) : base()
        {
            Service = DI.Container.GetInstance<IPostService>();
            CurrentDay = currentDay;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {

            base.OnCreate(savedInstanceState);

        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View root = inflater.Inflate(Resource.Layout.view_category_detail, container, false);
            Cheeseknife.Inject(this, root);

            ToggleBack(true);
            // First throws if ConfigSettings.Days has no entry whose key equals CurrentDay, so the
            // day number must be one of its keys.
            SetTitle(ConfigSettings.Days.First(d => d.Key == CurrentDay).Value);
            // The alarm button opens the day's reminder screen; its look is set later, in
            // getItems' finally block, once the user's reminders are known.
            ShowRightBtn("alarm", RightBtnTapped, null, true);

            var _layoutManager = new LinearLayoutManager(Activity);
            _layoutManager.Orientation = AndroidX.RecyclerView.Widget.LinearLayoutManager.Vertical;
            RecyclerView.SetLayoutManager(_layoutManager);

            SwipeContainer.Refresh += (sender, e) =>
            {
                SwipeContainer.Refreshing = true;
                Vibrate();
                getItems(true);
            };

            SwipeContainer.Refreshing = true;

            // The adapter is created before any data arrives and receives the current Prayers
            // value; the fetched list reaches it later through SetItems.
            Adapter = new DayPrayerDetailAdapter(BaseActivity.Instance, Prayers, PrayerItemTapped);
            RecyclerView.SetAdapter(Adapter);
            getItems(true);

            return root;
        }

        private void RightBtnTapped(object sender, EventArgs e)
        {
            // The callback reloads the list and the current user when the reminder screen reports
            // back, which also recolours the alarm button.
            DayReminderFragment reminderFragment = new DayReminderFragment(CurrentDay, () =>
            {
                getItems(true);
            });
            ShowFragment(reminderFragment);
        }

        /// <summary>
        /// Deletes every post currently in Prayers with one DeleteItems call. A false result is
        /// turned into an exception so that it reaches the same error display as a thrown failure.
        /// On success the parent is notified and this screen is closed. The finally block clears
        /// the loading state on every path.
        /// </summary>
        private async Task<bool> DeletePosts()
        {
            RunOnUiThread(() =>
            {
                IsLoading = true;
            });

            try
            {
                List<int> ids = Prayers.Select(v => (int)v.Id).ToList();
                var isSuccess = await DI.Container.GetInstance<IPostService>().DeleteItems(ids);
                if (!isSuccess)
                    throw new Exception("API_error");

                ShouldUpdateList?.Invoke();
                RunOnUiThread(() =>
                {
                    BaseActivity.Instance.HideFragment(this, true);
                });

                return isSuccess;
            }
            catch (Exception ex)
            {
                ShowErrorOfType(ex);
                return false;
            }
            finally
            {
                RunOnUiThread(() =>
                {
                    IsLoading = false;
                });
            }
        }

        private void PrayerItemTapped(Store.Models.Posts.Post prayer)
        {
            // A post with no Id has not been stored yet, so tapping it opens the creation screen
            // prefilled with this day and the post's label instead of the detail view.
            if (prayer.Id == null)
            {
                MutateDayPrayerFragment p = new MutateDayPrayerFragment(CurrentDay, prayer.Label);
                ShowFragment(p);
                return;
            }

            DayPrayerItemDetailsFragment fragment = new DayPrayerItemDetailsFragment(prayer);
            // The details screen invokes this after a delete or save; the reload is posted to the
            // UI thread because getItems touches views.
            fragment.ShouldUpdateList = () =>
            {
                RunOnUiThread(() =>
                {
                    IsLoading = true;
                    getItems(true);
                });
            };

            ShowFragment(fragment);
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);
            if (View == null)
            {
                return;
            }

            // Repeats the vertical layout setup from OnCreateView whenever the activity is created
            // while this fragment has a view.
            var _layoutManager = new LinearLayoutManager(Activity);
            _layoutManager.Orientation = AndroidX.RecyclerView.Widget.LinearLayoutManager.Vertical;
            RecyclerView.SetLayoutManager(_layoutManager);
        }

        private void getItems(bool force = false)
        {
            SwipeContainer.Refreshing = true;

            // Network calls run on a thread-pool task so the UI thread is not blocked; every view
            // change inside is marshalled back with RunOnUiThread.
            Task.Run(async () =>
            {
                try
                {
                    // When force is set, the user is re-fetched so the reminder check in the
                    // finally block sees the current reminders; every call in this class passes
                    // true.
                    if (force == true)
                    {
                        CurrentUser = await DI.Container.GetInstance<IUserService>().CurrentUser();
                    }

                    var Service = DI.Container.GetInstance<IPostService>();
                    var query = new Dictionary<string, object>
                    {
                        { "category", "dayprayer" },
                        { "day", CurrentDay }
                    };

                    Prayers = await Service.GetDayItemsPerCategoryAsList(query);
                    RunOnUiThread(() =>
                    {
                        Adapter.SetItems(Prayers, CurrentDay);
                    });
                }
                catch (Exception ex)
                {
                    ShowErrorOfType(ex);
                }
                finally
                {
                    // This runs after success or failure, so the spinner and loading overlay are
                    // always cleared.
                    RunOnUiThread(() =>
                    {
                        SwipeContainer.Refreshing = false;
                        IsLoading = false;
                        if (RightBtnImage != null)
                        {
                            // A pink border with the main-colour icon means the user has at least
                            // one reminder whose Day equals CurrentDay; otherwise the button is
                            // gray. The 25 dp corner radius is converted to pixels first.
                            if (CurrentUser.DayReminders.Count(dr => dr.Day == CurrentDay) > 0)
                            {
                                RightBtnImage.Background = ColorHelper.GetBorder(ColorHelper.GetLightPinkColor(), 1, ColorHelper.GetLightPinkColor(),
                                AndroidHelper.pxFromDp(BaseActivity.Instance, 25), BaseActivity.Instance);
                                RightBtnImage.SetColorFilter(ColorHelper.GetMainColor());
                            } else
                            {
                                RightBtnImage.Background = ColorHelper.GetBorder(ColorHelper.GetLightGrayColor(), 1, ColorHelper.GetLightGrayColor(),
                                AndroidHelper.pxFromDp(BaseActivity.Instance, 25), BaseActivity.Instance);
                                RightBtnImage.SetColorFilter(ColorHelper.GetDarkGrayColor());
                            }
                        }
                    });
                }
            });
        }
    }
}
