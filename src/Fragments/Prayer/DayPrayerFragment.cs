/*
 * Shows a pull-to-refresh list of day prayer posts. Posts are loaded through the post service on a
 * background task, and the result is handed to the adapter on the UI thread. OnCreateView binds
 * the views, wires the refresh gesture and adapter, then starts the first load. Tapping a day
 * opens a detail fragment whose callback clears the list and reloads it. The blessing link sets
 * the current menu type to Blessing and opens a type fragment.
 */
using System;
using System.Collections.Generic;
using AndroidX.RecyclerView.Widget;
using AndroidX.SwipeRefreshLayout.Widget;
using Android.Views;
using Android.Widget;
using Android.OS;
using AndroidX.ViewPager.Widget;
using RaltaBex.Droid.Adapters;
using RaltaBex.Droid.Fragments.Base;
using Com.Lilarcor.Cheeseknife;
using RaltaBex.Droid.Helpers;
using System.Threading.Tasks;
using RaltaBex.Store.Models.Posts;
using Android.Content;

namespace RaltaBex.Droid.Fragments.Prayer
{
	public class DayPrayerFragment : BaseFragment
	{
		/// <summary>
		/// Holds the last result of GetDayItems. It is replaced on every load and cleared before a
		/// reload requested by the detail screen.
		/// </summary>
		List<Dictionary<int, List<Post>>> posts = new List<Dictionary<int, List<Post>>>();

		[InjectView(Resource.Id.rvDayPrayer)]
		public RecyclerView RecyclerView;
		[InjectView(Resource.Id.swipeContainer)]
		public SwipeRefreshLayout SwipeContainer;
		[InjectView(Resource.Id.headerImageView)]
		public ImageView HeaderImageView;
		[InjectView(Resource.Id.goToBlessingLayout)]
		public RelativeLayout GoToBlessingLayout;
		[InjectView(Resource.Id.goToBlessingText)]
		public TextView GoToBlessingText;
		[InjectView(Resource.Id.headerTitle)]
		public TextView HeaderTitle;

		private DayPrayerAdapter Adapter;
		bool EndReached = false;
		/// <summary>
		/// Sent as the "max" parameter on every request, so each call asks for up to Int32.MaxValue
		/// items.
		/// </summary>
		int MaxItemsPerRequest = Int32.MaxValue;
		bool IsGettingMoreItems = false;
		MenuItemType DayPrayer;

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			View view = inflater.Inflate(Resource.Layout.fragment_day_prayer, container, false);
			view.Clickable = true;

			Cheeseknife.Inject(this, view);
			SetTabbar(true);

			HeaderTitle.Typeface = FontHelper.GetSFTextBold(BaseActivity.Instance);
			HeaderTitle.SetTextSize(Android.Util.ComplexUnitType.Sp, 24);

			HeaderTitle.Text = "Prayer";

			GoToBlessingText.Typeface = FontHelper.GetSFDisplayBold(BaseActivity.Instance);
			
			var LayoutManager = new LinearLayoutManager(base.Activity);
			LayoutManager.Orientation = OrientationHelper.Vertical;
			RecyclerView.SetLayoutManager(LayoutManager);

			SwipeContainer.Refresh += (sender, e) =>
			{
				SwipeContainer.Refreshing = true;
				Vibrate();
				getItems(true);
			};
			SwipeContainer.Refreshing = true;

			Adapter = new DayPrayerAdapter(BaseActivity.Instance, (day) =>
			{
				DayPrayerDetailFragment Frag = new DayPrayerDetailFragment(day);
				// The detail fragment calls this to refresh the list; the work is posted to the UI
				// thread before it touches posts and the loading state.
				Frag.ShouldUpdateList = () =>
				{
					RunOnUiThread(() =>
					{
						posts.Clear();
						IsLoading = true;
						getItems(true);
					});
				};
				ShowFragment(Frag, new List<int>());
			});
			RecyclerView.SetAdapter(Adapter);
			getItems(true);
			return view;
		}

		public override void OnActivityCreated(Bundle savedInstanceState)
		{
			base.OnActivityCreated(savedInstanceState);

			if (View == null)
				return;

			// Removing the handler before adding it keeps a single subscription if this runs again
			// for the same view.
			GoToBlessingText.Click -= GoToBlessingText_Click;
			GoToBlessingText.Click += GoToBlessingText_Click;
		}

		private void GoToBlessingText_Click(object sender, EventArgs e)
		{
			CurrentType = ConfigSettings.MenuItems.Find((m) => { return m.ItemType == MenuItemType.Blessing; });

			var type = new Type.TypeFragment();
			ShowFragment(type, new List<int>());
		}

		private void getItems(bool force = false)
		{
			SwipeContainer.Refreshing = true;
			// The service call runs on the thread pool. The finally block stops the spinner and
			// clears IsLoading on the UI thread, whether the load succeeded or threw.
			Task.Run(async () =>
			{
				try
				{
					this.posts = await DI.Container.GetInstance<RaltaBex.Interfaces.Services.IPostService>().GetDayItems(new Dictionary<string, object> {
						{ "category", "dayprayer" },
						{ "max", MaxItemsPerRequest }
					},
						force);

					RunOnUiThread(() => { Adapter.SetItems(this.posts); });
				}
				catch (Exception ex)
				{
					ShowErrorOfType(ex);
				}
				finally
				{
					RunOnUiThread(() =>
					{
						SwipeContainer.Refreshing = false;
						IsLoading = false;
					});
				}
			});
		}
	}
}
