/*
 * Static header shown at the top of the timeline. Everything is set once in the constructor: the
 * white cross logo, a fixed three-line verse split by explicit \n breaks, and its sub-text color
 * and regular font. The holder therefore has no SetData and shows the same content wherever it is
 * bound.
 */
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Com.Lilarcor.Cheeseknife;
using RaltaBex.Droid.Fragments.Base;
using RaltaBex.Droid.Helpers;
using Xamarin.Essentials;

namespace RaltaBex.Droid.ViewHolders
{
    public class TimeLineHeaderViewHolder : RecyclerView.ViewHolder
    {
        [InjectView(Resource.Id.TitleHeaderTextView)] public TextView TitleHeaderTextView;
        [InjectView(2131230894)] public ImageView LogoImage;

        public TimeLineHeaderViewHolder(View itemView) : base(itemView)
        {
            Cheeseknife.Inject(this, itemView);

            LogoImage.SetImageResource(Resource.Drawable.WhiteCrossIcon);
            TitleHeaderTextView.Text = "I will remember the works of\nthe LORD: surely I will remember\nthy wonders of old.";
            TitleHeaderTextView.SetTextColor(ColorHelper.GetSubTextColor());
            TitleHeaderTextView.Typeface = FontHelper.GetPoppinsRegular(BaseActivity.Instance);
        }
    }
}
