/*
 * Lists Bible books and lets a segmented control switch between the OT, DC and NT sets. Tapping a
 * book opens ChaptersFragment. Choosing a chapter reports it through the callback given to the
 * constructor and closes this fragment.
 */
using Android.OS;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Android.Views;
using Com.Lilarcor.Cheeseknife;
using RaltaBex.Droid.Adapters;
using RaltaBex.Droid.Fragments.Base;
using RaltaBex.Droid.Helpers;
using RaltaBex.Droid.Views;
using System.Collections.Generic;
using System;

namespace RaltaBex.Droid.Fragments.Bible
{
    public class BibleFragment : BaseFragment
    {
        [InjectView(Resource.Id.recyclerView)] public RecyclerView RecyclerView;
        [InjectView(Resource.Id.books_type_layout)] public LinearLayout BooksTypeLayout;
        [InjectView(Resource.Id.title_tv)] public TextView TitleTextView;

        private BibleAdapter Adapter;
        private Action<string> ChapterSelected;
        private string SelectedType;
        /// <summary>
        /// Leaves ChapterSelected null, so choosing a chapter then only closes the fragment.
        /// </summary>
        public BibleFragment() { }
        public BibleFragment(Action<string> chapterSelected)
        {
            this.ChapterSelected = chapterSelected;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.BibleBooks, container, false);
            view.Clickable = true;
            Cheeseknife.Inject(this, view);

            // The adapter hands over the tapped book's chapters. The chapter callback forwards the
            // choice and then hides this fragment, not the chapters fragment.
            Adapter = new BibleAdapter(BaseActivity.Instance, (args) =>
             {
                 var fragment = new ChaptersFragment(bibleChapters: args, chapterSelected: (s) =>
                 {
                     ChapterSelected?.Invoke(s);
                     HideFragment(this, true);
                 });
                 ShowFragment(fragment, new List<int> { });
             });

            RecyclerView.SetAdapter(Adapter);

            TitleTextView.Text = "Select book";
            TitleTextView.SetTextColor(ColorHelper.GetPurpleColor());
            TitleTextView.Typeface = FontHelper.GetPoppinsSemiBold(BaseActivity.Instance);

            // The initial selection falls back to "OT" when SelectedType is null, matching the Old
            // Testament list loaded below.
            var segmentedControl = new SegmentedControl(BaseActivity.Instance, (s) =>
            {
                // Only the three keys below change the list; any other value is ignored.
                switch (s)
                {
                    case "OT":
                        Adapter.SetItems(ConfigSettings.OldTestament);
                        break;
                    case "DC":
                        Adapter.SetItems(ConfigSettings.DC);
                        break;
                    case "NT":
                        Adapter.SetItems(ConfigSettings.NewTestament);
                        break;
                }
            }, SelectedType ?? "OT", ColorHelper.GetMainColor(), ColorHelper.GetBackgroundColor())
            {
                Items = new List<string> { "OT", "DC", "NT" }
            };

            BooksTypeLayout.AddView(segmentedControl);

            Adapter.SetItems(ConfigSettings.OldTestament);

            return view;
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);

            // Returns early when no view was created, since the injected views would then be
            // missing.
            if (View == null)
            {
                return;
            }

            SetTitle("Bible");
            ToggleBack(true);
            // The vertical layout manager is attached here, once the view and its recycler view
            // exist.
            var manager = new LinearLayoutManager(Activity);
            manager.Orientation = LinearLayoutManager.Vertical;
            RecyclerView.SetLayoutManager(manager);
        }
    }
}
