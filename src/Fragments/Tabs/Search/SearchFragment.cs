/*
 * Runs a title search over posts when the user submits a query, and lists the results.
 * OnCreateView inflates the layout, styles the search box and builds the adapter with three tap
 * callbacks. Those callbacks open a post, a tag or a type listing. OnActivityCreated attaches a
 * vertical layout manager and registers this fragment as the query listener. A non-empty submitted
 * query calls getItems, which fetches matching posts from the post service and retries when the
 * request is cancelled. It then binds the results and shows or hides the no-results text on the UI
 * thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using AndroidX.RecyclerView.Widget.Helper;
using Com.Lilarcor.Cheeseknife;
using RaltaBex.Droid.Adapters;
using RaltaBex.Droid.Fragments.Base;
using RaltaBex.Droid.Fragments.TagsFilter;
using RaltaBex.Droid.Fragments.Type;
using RaltaBex.Droid.Helpers;
using RaltaBex.Interfaces.Services;
using RaltaBex.Store.Models.Posts;
using Plugin.CurrentActivity;
using static AndroidX.RecyclerView.Widget.RecyclerView;
using static RaltaBex.Droid.Fragments.Base.BaseActivity;
using Fragment = AndroidX.Fragment.App.Fragment;

namespace RaltaBex.Droid.Fragments.Tabs.Search
{
	public class SearchFragment : BaseFragment, AndroidX.AppCompat.Widget.SearchView.IOnQueryTextListener
	{
		[InjectView(Resource.Id.fragment_search_recycler_view)]
		public RecyclerView RecyclerView;

		[InjectView(Resource.Id.fragment_search_Query)]
		public AndroidX.AppCompat.Widget.SearchView searchView;

		[InjectView(Resource.Id.fragment_search_no_results_string)]
		public TextView NoResultText;

		/// <summary>
		/// Built in OnCreateView but only attached to the RecyclerView after a fetch succeeds.
		/// </summary>
		private SearchAdapter Adapter;
		private List<Post> posts = new List<Post>();
		/// <summary>
		/// Counts cancellation retries for the current search; reset to 0 on success or when a
		/// non-retryable error is shown.
		/// </summary>
		private int NumberOfTries;

		public SearchFragment()
		{
		}


		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
		}

		public override View OnCreateView(LayoutInflater inflater,
			ViewGroup container, Bundle savedInstanceState)
		{
			var view = inflater.Inflate(Resource.Layout.fragment_search, container, false);
			Cheeseknife.Inject(this, view);
			ToggleBack(true);
			SetTitle("Search");

			// SET STYLE
			searchView.Background =
				ColorHelper.GetBorder(ColorHelper.GetLightGrayColor(), 1, ColorHelper.GetLightGrayColor(), 12,
					Instance);

			searchView.QueryHint = RaltaBex.Helpers.LanguageHelper.GetLocalized("search_placeholder");
			searchView.SetIconifiedByDefault(false);
			// Turning off both iconified-by-default and the current iconified state keeps the
			// query field expanded instead of collapsing it to an icon.
			searchView.Iconified = false;
			
			NoResultText.Visibility = ViewStates.Gone;

			// Create a new instance of the SearchAdapter, which will handle the display and interaction of the items in the list.
			Adapter = new SearchAdapter(Instance, (args) =>
			{
				// Posts in the "prayer" category open nothing when tapped.
				if (args.Category != "prayer")
				{
					var detailsFragment = new TypeDetailsFragment(args);
					Instance.ShowFragment(detailsFragment);
				}
			}, (tag) =>
			{
				var frag = new TagFragment(tag);
				Instance.ShowFragment(frag);
			}, (type) =>
			{
				// The chosen type goes to the activity's SelectedMenuItem, not to the TypeFragment
				// constructor.
				Instance.SelectedMenuItem = type;
				var typesFragment = new TypeFragment();
				Instance.ShowFragment(typesFragment);
			});
			return view;
		}

		public override void OnActivityCreated(Bundle savedInstanceState)
		{
			base.OnActivityCreated(savedInstanceState);

			if (View == null)
			{
				return;
			}
			LinearLayoutManager layoutManager = new LinearLayoutManager(Activity);
			layoutManager.Orientation = RecyclerView.Vertical;
			RecyclerView.SetLayoutManager(layoutManager);

			searchView.SetOnQueryTextListener(this);
		}
		
		private async Task getItems()
		{
			IsLoading = true;

			try
			{
				// The current query text is sent as the title filter, with up to 999 results.
				posts = await DI.Container.GetInstance<IPostService>().GetListItems(new Dictionary<string, object>
				{
					{"title", searchView.Query},
					{"max", 999},
					{"searching", 1}
				}, true);
				NumberOfTries = 0;

				RunOnUiThread(() =>
				{
					RecyclerView.SetAdapter(Adapter);
					Adapter.SetItems(posts);
				});
			}
			catch (Exception ex) when (ex is System.Threading.Tasks.TaskCanceledException && NumberOfTries < 3)
			{
				// A cancelled request retries recursively while NumberOfTries is below 3, so one
				// search makes at most four attempts. The counter goes 0→1→2→3, and after that the
				// filter fails.
				NumberOfTries++;
				await getItems();
			}
			catch (Exception ex)
			{
				// Other errors whose message mentions "canceled" share the same retry budget. Once
				// the counter reaches 3, the error is shown instead.
				if (ex.Message.ToLower().Contains("canceled") && NumberOfTries < 3)
				{
					NumberOfTries++;
					await getItems();
					return;
				}

				NumberOfTries = 0;
				ShowErrorOfType(ex);
			}
			finally
			{
				// Runs after every attempt, including each nested retry. If the first search
				// fails, posts is still the empty initial list, so the no-results text appears.
				RunOnUiThread(() =>
				{
					NoResultText.Visibility = posts.Count == 0 ? ViewStates.Visible : ViewStates.Gone;

					IsLoading = false;
				});
			}
		}

		public bool OnQueryTextChange(string newText)
		{
			// Typing alone never triggers a search; returning false leaves the default SearchView
			// handling in place.
			return false;
		}

		public bool OnQueryTextSubmit(string query)
		{
			// Make sure query is not empty.
			if (!string.IsNullOrEmpty(query))
			{
				getItems();
			}
			// Returning false also leaves the default SearchView handling in place for the submit.
			return false;
		}
	}
}
