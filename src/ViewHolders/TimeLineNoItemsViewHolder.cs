/*
 * Placeholder row for a timeline list with no entries. The constructor applies the theme colours
 * and font, and SetData fills in a fixed English message.
 */
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Com.Lilarcor.Cheeseknife;
using RaltaBex.Droid.Fragments.Base;
using RaltaBex.Droid.Helpers;

namespace RaltaBex.Droid.ViewHolders
{
	public class TimeLineNoItemsViewHolder : RecyclerView.ViewHolder
	{
		[InjectView(2131231094)]
		public TextView NoItemsTextView;

		public TimeLineNoItemsViewHolder(View itemView) : base(itemView)
		{
			Cheeseknife.Inject(this, itemView);

			itemView.SetBackgroundColor(ColorHelper.GetBackgroundColor());
			NoItemsTextView.SetTextColor(ColorHelper.GetTextColor());
			NoItemsTextView.Typeface = FontHelper.GetSFTextRegular(BaseActivity.Instance);
		}

		public void SetData()
		{
			NoItemsTextView.Text = "There are no items...";
		}
	}
}
