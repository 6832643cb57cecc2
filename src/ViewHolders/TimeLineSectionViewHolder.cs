/*
 * Section divider row whose text is the Title of an assigned Post. The constructor applies the
 * normal sub-text color and regular font. SetToBoldFontAndColor switches the row to purple, bold
 * and 17sp for an emphasized section.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Com.Lilarcor.Cheeseknife;
using RaltaBex.Droid.Fragments.Base;
using RaltaBex.Droid.Helpers;
using RaltaBex.Store.Models.Posts;

namespace RaltaBex.Droid.ViewHolders
{
    public class TimeLineSectionViewHolder : RecyclerView.ViewHolder
    {
        public Post PostItem;

        [InjectView(Resource.Id.SectionTextView)] public TextView SectionTextView;


        public TimeLineSectionViewHolder(View itemView) : base(itemView)
        {
            Cheeseknife.Inject(this, itemView);

            SectionTextView.SetTextColor(ColorHelper.GetSubTextColor());
            SectionTextView.Typeface = FontHelper.GetSFTextRegular(BaseActivity.Instance);
        }

        public void SetData()
        {
            // PostItem must be set beforehand, since this method has no null check.
            SectionTextView.Text = PostItem.Title;
        }

        /// <summary>
        /// SetData sets only the text, so the color, typeface and 17sp size applied here stay on
        /// this holder for every later bind.
        /// </summary>
        public void SetToBoldFontAndColor()
        {
            SectionTextView.SetTextColor(ColorHelper.GetPurpleColor());
            SectionTextView.Typeface = FontHelper.GetSFTextBold(BaseActivity.Instance);
            SectionTextView.SetTextSize(Android.Util.ComplexUnitType.Sp, 17);
        }
    }
}
