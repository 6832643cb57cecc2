/*
 * Holds a subscription row. The constructor injects the border, the title text, the details text
 * and an icon bound by a raw numeric id. It gives the title a bold font and the details a regular
 * font.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Com.Lilarcor.Cheeseknife;
using RaltaBex.Droid.Fragments.Base;
using RaltaBex.Droid.Helpers;
using RaltaBex.Droid.Views;

namespace RaltaBex.Droid.ViewHolders
{
    public class SubscriptionViewHolder : RecyclerView.ViewHolder
    {
        [InjectView(Resource.Id.BorderView)] public RelativeLayout BorderView;
        [InjectView(Resource.Id.Text)] public TextView Text { get; set; }
        [InjectView(Resource.Id.DetailsText)] public TextView DetailsText { get; set; }
        [InjectView(2131230886)] public ImageView IconImage { get; set; }

        public SubscriptionViewHolder(View itemView) : base(itemView)
        {
            Cheeseknife.Inject(this, itemView);

            Text.Typeface = FontHelper.GetSFTextBold(BaseActivity.Instance);
            DetailsText.Typeface = FontHelper.GetSFTextRegular(BaseActivity.Instance);
        }

        public void SetData(string iconName, string leftText, string rightText)
        {
        }

    }
}
