/*
 * Shows a list of categories and opens an editor for the chosen one, carrying along an optional
 * audio file path given at construction. Day-prayer categories open the day-prayer editor. Every
 * other category opens the type editor for that category.
 */
using System.Collections.Generic;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Com.Lilarcor.Cheeseknife;
using RaltaBex.Droid.Adapters;
using RaltaBex.Droid.Fragments.Base;
using RaltaBex.Droid.Fragments.Type;
using RaltaBex.Interfaces.Services;
using RaltaBex.Store.Models;
using RaltaBex.Store.Models.Posts;
using RaltaBex.Droid.Fragments.Prayer;
using Android.Content;

namespace RaltaBex.Droid.Fragments.Categories
{
    public class CategoryFragment : BaseFragment
    {
        [InjectView(Resource.Id.recycler)]
        public RecyclerView RecyclerView;
        [InjectView(Resource.Id.btnBack)]
        public ImageButton BackBtn;
        [InjectView(Resource.Id.title)]
        public TextView Title;
        CategoryAdapter Adapter;
        Button SelectedCategoryItem;
        string AudioFilePath;
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public CategoryFragment(string audioFilePath = null)
        {
            // Null when no recording is attached. It is forwarded unchanged to whichever editor
            // opens.
            AudioFilePath = audioFilePath;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_category, container, false);
            // Injection fills the InjectView fields from this view, so it must run before
            // RecyclerView is used below.
            Cheeseknife.Inject(this, view);

            Adapter = new CategoryAdapter(BaseActivity.Instance, categoryItemTapped);
            RecyclerView.SetAdapter(Adapter);

            return view;
        }

        private void categoryItemTapped(MenuItemObject category)
        {
            if (category.ItemType == MenuItemType.DayPrayer)
            {
                var fragment = new MutateDayPrayerFragment(null, audioPath: AudioFilePath);
                ShowFragment(fragment, new List<int>());
                return;
            }
            var newFragment = new AddTypeFragment(category, null, AudioFilePath, null);
            ShowFragment(newFragment, new List<int>());
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);
            // Without a view there is no injected RecyclerView to configure, so setup stops after
            // the base call.
            if (View == null) return;
            SetTitle("Category");
            ToggleBack(true);
            // A RecyclerView lays out no rows until it has a layout manager, so the list appears
            // only after this is set.
            var layoutManager = new LinearLayoutManager(Activity);
            layoutManager.Orientation = LinearLayoutManager.Vertical;
            RecyclerView.SetLayoutManager(layoutManager);
        }
    }
}
