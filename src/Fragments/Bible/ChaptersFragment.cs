/*
 * Shows one book's chapters as a grid of numbered buttons, lets the user highlight one, and on the
 * header's SAVE action passes "book - number" to a callback and hides itself. The constructor
 * copies the book and chapter count into Arguments and OnCreate reads them back, so the tuple is
 * restored even when the fragment is rebuilt through the empty constructor. The callback is not in
 * the Bundle, so a rebuilt fragment has none, and the ?.Invoke then does nothing. OnCreateView
 * must inject the views before AddChaptersView fills ChaptersLayout. SelectChapterTapped keeps the
 * single highlighted button in CurrentSelectedChapter, which ClickAction reads.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using RaltaBex.Droid.Fragments.Base;
using RaltaBex.Droid.Helpers;
using Com.Lilarcor.Cheeseknife;

namespace RaltaBex.Droid.Fragments.Bible {
    public class ChaptersFragment : BaseFragment {
        
        [InjectView(Resource.Id.scrollView)]
        public ScrollView ScrollView;
        
        [InjectView(Resource.Id.chaptersLayout)]
        public LinearLayout ChaptersLayout;

        [InjectView(Resource.Id.titleTextView)]
        public TextView TitleTextView;

        (string book, int count) BibleChapters;
        Action<string> ChapterSelected;

        /// <summary>
        /// Android recreates fragments through a public parameterless constructor, which is why the
        /// state also lives in Arguments.
        /// </summary>
        public ChaptersFragment() { }

        public ChaptersFragment((string book, int count) bibleChapters, Action<string> chapterSelected) {
            this.BibleChapters = bibleChapters;
            this.ChapterSelected = chapterSelected;
            Arguments = new Bundle();
            Arguments.PutString("book", bibleChapters.book);
            Arguments.PutInt("count", bibleChapters.count);
        }

        public override void OnCreate(Bundle savedInstanceState) {
            base.OnCreate(savedInstanceState);
            // A missing "count" key reads as 0, which makes AddChaptersView add no rows.
            BibleChapters = (Arguments.GetString("book"), Arguments.GetInt("count"));
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) {
            var view = inflater.Inflate(Resource.Layout.fragment_chapters, container, false);
            view.Clickable = true;
            // Binds the InjectView fields, which must happen before TitleTextView and
            // ChaptersLayout are used below.
            Cheeseknife.Inject(this, view);
            
            SetTitle(BibleChapters.book, null);
            ToggleBack(true, null);
            ShowRightBtn("SAVE", ClickAction, ColorHelper.GetLightGrayColor(), false);
            TitleTextView.Text = "Select chapter";
            TitleTextView.Typeface = FontHelper.GetPoppinsSemiBold(BaseActivity.Instance);
            AddChaptersView();
            
            return view;
        }

        void ClickAction(object sender, EventArgs e) {
            // Without a highlighted chapter, an alert is shown and nothing is reported or hidden.
            if (CurrentSelectedChapter == null) {
                AlertHelperClass.ShowCustomView("oeps", "select_chapter", "Ok", null, null, null, null);
                return;
            }
            // For book "Ruth" with button 3 highlighted, the callback receives "Ruth - 3".
            ChapterSelected?.Invoke($"{BibleChapters.book} - {CurrentSelectedChapter?.Text}");
            HideFragment(this, true);
        }
        
        void AddChaptersView() {
            var displayMetrics = BaseActivity.Instance.Resources.DisplayMetrics;
            var margin = AndroidHelper.pxFromDp(BaseActivity.Instance, 64);
            // Each row is as tall as one fifth of the screen width minus 64dp. For example, a
            // 1080px width with a 192px margin gives rows of about 177px.
            var height = (displayMetrics.WidthPixels - margin) / 5;
            var spacing = AndroidHelper.pxFromDp(BaseActivity.Instance, 3);
            
            LinearLayout layout = null;
            for (var i = 0; i < BibleChapters.count; i++) {
                // A new row starts every five chapters, so 12 chapters give rows of 5, 5 and 2
                // buttons.
                if (i % 5 == 0 || layout == null) {
                    layout = new LinearLayout(BaseActivity.Instance) { Orientation = Android.Widget.Orientation.Horizontal };
                    var p = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, height, 1) { Weight = 5 };
                    p.SetMargins(0, 0, 0, spacing);
                    layout.LayoutParameters = p;
                    ChaptersLayout.AddView(layout);
                }

                var chapterButton = new Button(BaseActivity.Instance);
                // Zero width with weight 1 splits a row evenly among its buttons, so the buttons
                // in a short last row come out wider.
                var p1 = new LinearLayout.LayoutParams(0, ViewGroup.LayoutParams.MatchParent, 1);
                p1.SetMargins(spacing, 0, 0, 0);
                chapterButton.LayoutParameters = p1;
                chapterButton.SetTextColor(ColorHelper.GetTextColor());
                chapterButton.Typeface = FontHelper.GetSFTextRegular(BaseActivity.Instance);
                chapterButton.SetTextSize(ComplexUnitType.Dip, 16);
                chapterButton.SetBackgroundColor(ColorHelper.GetLightGrayColor());
                chapterButton.Gravity = GravityFlags.Center;
                // Labels are 1-based, and ClickAction uses this text as the chapter number.
                chapterButton.Text = $"{i + 1}";
                chapterButton.Click += SelectChapterTapped;
                layout.AddView(chapterButton);
            }
        }

        /// <summary>
        /// The one highlighted button, null until the first tap.
        /// </summary>
        private Button CurrentSelectedChapter;
        
        void SelectChapterTapped(object sender, EventArgs e) {
            var button = sender as Button;
            if (button == null) {return;}

            // Resetting the previous button first keeps only one button highlighted. Tapping the
            // same button again leaves it selected.
            if (CurrentSelectedChapter != null) {
                CurrentSelectedChapter.SetTextColor(ColorHelper.GetTextColor());
                CurrentSelectedChapter.SetBackgroundColor(ColorHelper.GetLightGrayColor());
            }
            
            CurrentSelectedChapter = button;
            CurrentSelectedChapter.SetTextColor(ColorHelper.GetBackgroundColor());
            CurrentSelectedChapter.SetBackgroundColor(ColorHelper.GetMainColor());
        }
    }
}
