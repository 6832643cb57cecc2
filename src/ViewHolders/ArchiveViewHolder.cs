/*
 * Binds one archive row in a RecyclerView. The constructor injects the views and styles them once.
 * SetData runs after the caller assigns PostItem and writes the post's month and content into the
 * row. A tap on the show-items button is forwarded to the row's own click handler, so the adapter
 * only needs to listen on ItemView.
 */
using Android.Content;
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
    public class ArchiveViewHolder : RecyclerView.ViewHolder
    {

        [InjectView(Resource.Id.BorderView)] public CardWithShadowView BorderView;
        [InjectView(Resource.Id.DateTextView)] public TextView DateTextView { get; set; }
        [InjectView(Resource.Id.ShowItemsBtn)] public TextView ShowItemsBtn { get; set; }

        public Post PostItem;


        public ArchiveViewHolder(View itemView) : base(itemView)
        {
            // Inject must run before anything else here, because every styling call below
            // dereferences the fields it fills in.
            Cheeseknife.Inject(this, itemView);

            DateTextView.Typeface = FontHelper.GetPoppinsSemiBold(BaseActivity.Instance);
            ShowItemsBtn.SetTextColor(ColorHelper.GetMainColor());
            ShowItemsBtn.SetBackgroundColor(ColorHelper.GetLightGrayColor());
            ShowItemsBtn.Typeface = FontHelper.GetPoppinsSemiBold(BaseActivity.Instance);

            ShowItemsBtn.Click += (a, b) =>
            {
                ItemView.CallOnClick();
            };
        }
        public void SetData()
        {
            if (PostItem == null)
                return;

            // With the current culture, the format shows the full month name followed by the
            // four-digit year, so the day is dropped.
            DateTextView.Text = PostItem.CreatedAt.ToString("MMMMM yyyy");
            ShowItemsBtn.Text = PostItem.Content;
        }
    }
}
