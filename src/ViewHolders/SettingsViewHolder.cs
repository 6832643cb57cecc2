/*
 * Displays one settings row made of an icon and left and right labels. The constructor injects the
 * views and fixes their fonts. SetData takes all content as arguments rather than reading a model
 * field, so the adapter supplies the values on every bind.
 */
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Com.Lilarcor.Cheeseknife;
using RaltaBex.Droid.Fragments.Base;
using RaltaBex.Droid.Helpers;
using RaltaBex.Droid.Views;
using RaltaBex.Store.Models.Posts;

namespace RaltaBex.Droid.ViewHolders
{
    public class SettingsViewHolder : RecyclerView.ViewHolder
    {
        [InjectView(Resource.Id.BorderView)] public CardWithShadowView BorderView;
        [InjectView(Resource.Id.LeftText)] public TextView LeftText { get; set; }
        [InjectView(Resource.Id.RightText)] public TextView RightText { get; set; }
        [InjectView(2131230913)] public ImageView IconImage { get; set; }

        public SettingsViewHolder(View itemView) : base(itemView)
        {
            Cheeseknife.Inject(this, itemView);

            LeftText.Typeface = FontHelper.GetSFTextBold(BaseActivity.Instance);
            RightText.Typeface = FontHelper.GetSFTextRegular(BaseActivity.Instance);
        }

        public void SetData(string iconName, string leftText, string rightText)
        {
            // The icon arrives as a drawable name and is turned into a resource id through
            // ImageResizerHelper at bind time. The resulting id is then set on the image.
            IconImage.SetImageResource(ImageResizerHelper.GetImageResourceIdFromName(BaseActivity.Instance, iconName));
            LeftText.Text = leftText;
            RightText.Text = rightText;
        }

    }
}
