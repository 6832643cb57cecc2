/*
 * Renders a menu category chip. The constructor gives the border a transparent fill and sets a
 * bold title font. SetData, which needs Item set first, replaces that border with a light-pink one
 * and writes the title.
 */
using Android.Graphics;
using Android.Opengl;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Com.Lilarcor.Cheeseknife;
using RaltaBex.Droid.Fragments.Base;
using RaltaBex.Droid.Helpers;

namespace RaltaBex.Droid.ViewHolders
{
    public class CategoryViewHolder : RecyclerView.ViewHolder
    {
        public MenuItemObject Item;
        public CategoryViewHolder(View itemView) : base(itemView)
        {
            Cheeseknife.Inject(this, itemView);

            BorderLayout.Background = ColorHelper.GetBorder(Color.Transparent, 2, ColorHelper.GetBackgroundColor(), 30, BaseActivity.Instance);
            TitleTextView.Typeface = FontHelper.GetSFTextBold(BaseActivity.Instance);
        }

        [InjectView(Resource.Id.TitleTextView)]
        public TextView TitleTextView;

        [InjectView(Resource.Id.BorderView)]
        public RelativeLayout BorderLayout;
        
        public void SetData()
        {
            // Item must be non-null, since there is no guard. The Dreams type always shows the
            // fixed label "DREAMS/VISIONS", and every other item shows its Name.
            TitleTextView.Text = Item.ItemType == MenuItemType.Dreams ? "DREAMS/VISIONS" : Item.Name;

            BorderLayout.Background = ColorHelper.GetBorder(ColorHelper.GetLightPinkColor(), 2, ColorHelper.GetLightPinkColor(), 30, BaseActivity.Instance);
            TitleTextView.SetTextColor(ColorHelper.GetMainColor());
        }

    }
}
