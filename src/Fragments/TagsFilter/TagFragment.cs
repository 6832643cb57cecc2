/*
 * Lists the posts that carry one tag and lets the user open them or move to another tag or type.
 * OnCreateView sets up a TypeAdapter with three callbacks: a tapped post opens a detail fragment,
 * a tapped tag pushes another TagFragment, and a tapped type sets
 * BaseActivity.Instance.SelectedMenuItem and opens a TypeFragment. getItems fetches the posts on a
 * background task and hands them to the adapter on the UI thread. Both pull-to-refresh and the
 * detail fragments' ShouldUpdateList callbacks reload the list through getItems.
 */
using Android.OS;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using AndroidX.SwipeRefreshLayout.Widget;
using Com.Lilarcor.Cheeseknife;
using RaltaBex.Droid.Adapters;
using RaltaBex.Droid.Fragments.Base;
using RaltaBex.Droid.Fragments.Prayer;
using RaltaBex.Droid.Fragments.Settings;
using RaltaBex.Droid.Fragments.Type;
using RaltaBex.Interfaces.Services;
using RaltaBex.Store.Models.Posts;
using System.Collections.Generic;

namespace RaltaBex.Droid.Fragments.TagsFilter
{
    public partial class TagFragment : BaseFragment
    {
        /// <summary>
        /// Tag whose posts are listed; the title shows it with a "#" prefix.
        /// </summary>
        string TappedTag;

        [InjectView(Resource.Id.recyclerView)]
        public RecyclerView RecyclerView;
        [InjectView(Resource.Id.swipeContainer)]
        public SwipeRefreshLayout SwipeContainer;

        TypeAdapter Adapter;
        List<Post> posts = new List<Post>();
        public TagFragment(string tappedTag)
        {
            TappedTag = tappedTag;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View v = inflater.Inflate(Resource.Layout.fragment_tag, container, false);
            Cheeseknife.Inject(this, v);
            SetTabbar(true);
            ToggleBack(true);
            SetTitle("#"+TappedTag);
            Adapter = new TypeAdapter(BaseActivity.Instance, PostSelected, tag =>
            {
                // Each tapped tag pushes a new fragment, so moving from tag to tag stacks them.
                TagFragment f = new TagFragment(tag);
                BaseActivity.Instance.ShowFragment(f);
            }, 
            type =>
            {
                BaseActivity.Instance.SelectedMenuItem = type;
                TypeFragment f = new TypeFragment();
                BaseActivity.Instance.ShowFragment(f);
            });
            RecyclerView.SetAdapter(Adapter);
            LinearLayoutManager layoutManager = new LinearLayoutManager(Activity);
            layoutManager.Orientation = LinearLayoutManager.Vertical;
            RecyclerView.SetLayoutManager(layoutManager);

            // Pull-to-refresh vibrates and reloads; the returned task is not awaited.
            SwipeContainer.Refresh += (sender, e) =>
            {
                SwipeContainer.Refreshing = true;
                Vibrate();
                getItems();
            };
            // The spinner is shown and the first load starts as soon as the view is built.
            SwipeContainer.Refreshing = true;
            getItems();
            return v;
        }

        /// <summary>
        /// Returns the task so the detail callbacks can await the reload before clearing IsLoading.
        /// </summary>
        private System.Threading.Tasks.Task getItems()
        {
            SwipeContainer.Refreshing = true;
            // The request runs on a pool thread, which is why the adapter update and the spinner
            // reset go through RunOnUiThread.
            return System.Threading.Tasks.Task.Run(async () =>
            {
                try
                {
                    var postService = DI.Container.GetInstance<IPostService>();
                    // Filters by a single tag, passed as a one-element array under the "tags" key.
                    this.posts = await postService.GetListItems(new Dictionary<string, object> { { "tags", new string[] { TappedTag } } }, true);
                    RunOnUiThread(() =>
                    {
                        Adapter.SetItems(this.posts);
                    });
                }
                catch (System.Exception ex)
                {
                    ShowErrorOfType(ex);
                }
                finally
                {
                    // Stops the spinner whether the fetch succeeded or failed.
                    RunOnUiThread(() =>
                    {
                        SwipeContainer.Refreshing = false;
                    });
                }
            });
        }

        void PostSelected(Post item)
        {
            // Proclamations and prayers both open PrayerDetailFragment with the same reload
            // callback; every other category opens TypeDetailsFragment.
            if (item.Category == "proclamation")
            {
                var fragment = new PrayerDetailFragment(item);
                // Shows the loading state while the list is fetched again after the detail screen
                // asks for an update.
                fragment.ShouldUpdateList = async post =>
                {
                    IsLoading = true;
                    await getItems();
                    IsLoading = false;
                };
                BaseActivity.Instance.ShowFragment(fragment);
            }
            else if(item.Category == "prayer")
            {
                var fragment = new PrayerDetailFragment(item);

                fragment.ShouldUpdateList  = async(post) =>
                {
                    IsLoading = true;
                    await getItems();
                    IsLoading = false;

                };
                BaseActivity.Instance.ShowFragment(fragment);
            }
            else
            {
                var fragment = new TypeDetailsFragment(item);

                fragment.ShouldUpdateList = async (post) =>
                {
                    IsLoading = true;
                    await getItems();
                    IsLoading = false;

                };
                BaseActivity.Instance.ShowFragment(fragment);
            }
        }
    }
}
