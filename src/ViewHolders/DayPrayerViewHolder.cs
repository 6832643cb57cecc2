/*
 * Recycler row showing an icon, two lines of text and an optional separator. Fonts are set once
 * when the holder is built, and SetData fills every view on each bind.
 */
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using AndroidX.Core.View;
using AndroidX.RecyclerView.Widget;
using Com.Lilarcor.Cheeseknife;
using RaltaBex.Droid.Fragments.Base;
using RaltaBex.Droid.Helpers;
using RaltaBex.Droid.Views;

namespace RaltaBex.Droid.ViewHolders
{
    public class DayPrayerViewHolder : RecyclerView.ViewHolder
    {
        [Com.Lilarcor.Cheeseknife.InjectView(Resource.Id.topTv)] public TextView TopTv { get; set; }
        [Com.Lilarcor.Cheeseknife.InjectView(Resource.Id.bottomTv)] public TextView BottomTv { get; set; }
        [Com.Lilarcor.Cheeseknife.InjectView(Resource.Id.iconImage)] public ImageView IconImage { get; set; }
        [Com.Lilarcor.Cheeseknife.InjectView(Resource.Id.sep)] public View Sep { get; set; }
        [Com.Lilarcor.Cheeseknife.InjectView(Resource.Id.borderView)] public CardWithShadowView BorderView;
        /// <summary>
        /// Stores the day given to the latest SetData call; nothing in this class reads it.
        /// </summary>
        public int CurrentDay;

        public DayPrayerViewHolder(View itemView) : base(itemView)
        {
            Cheeseknife.Inject(this, itemView);

            TopTv.Typeface = FontHelper.GetSFTextBold(BaseActivity.Instance);
            BottomTv.Typeface = FontHelper.GetSFTextRegular(BaseActivity.Instance);
        }

        public void SetData(int currentDay, string iconName, string topText, string bottomText, bool showSep)
        {
            CurrentDay = currentDay;

            // The icon name is looked up as a drawable resource by name. An empty name clears the
            // image, so a recycled row does not keep its previous icon.
            if (Validator.NotEmpty(iconName))
            {
                IconImage.SetImageResource(ImageResizerHelper.GetImageResourceIdFromName(BaseActivity.Instance, iconName));
            }
            else
            {
                IconImage.SetImageDrawable(null);
            }
            
            TopTv.Text = topText;
            BottomTv.Text = bottomText;

            // Gone rather than Invisible, so a hidden separator takes up no space.
            Sep.Visibility = showSep ? ViewStates.Visible : ViewStates.Gone;
        }
    }
}
