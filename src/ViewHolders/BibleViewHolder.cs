/*
 * Recycler row that shows one text entry. Fonts are bound once at construction, and SetData copies
 * the first tuple element of Item into the text view.
 */
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using RaltaBex.Droid.Fragments.Base;
using RaltaBex.Droid.Helpers;
using RaltaBex.Store.Models.Posts;

namespace RaltaBex.Droid.ViewHolders
{
    public class BibleViewHolder : RecyclerView.ViewHolder
    {
        [Com.Lilarcor.Cheeseknife.InjectView(Resource.Id.textTextView)] public TextView TextTextView;

        public (string, int) Item;

        public BibleViewHolder(View itemView) : base(itemView)
        {
            // Injection must run first: TextTextView is assigned only here, so setting its
            // typeface before this line would throw.
            Com.Lilarcor.Cheeseknife.Cheeseknife.Inject(this, itemView);

            TextTextView.Typeface = FontHelper.GetSFTextRegular(BaseActivity.Instance);
        }

        public void SetData()
        {
            TextTextView.Text = Item.Item1;
        }
    }
}
