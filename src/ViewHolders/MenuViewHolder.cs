/*
 * Renders one side-menu entry as a rounded, outlined pill with a title and a badge. The
 * constructor gives the row its unselected look. SetData must run after Item is assigned. It
 * compares Item's type with the activity-wide SelectedMenuItem and switches between two looks: a
 * filled pill with main-colour text, or a transparent pill with background-colour text.
 */
using System;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Com.Lilarcor.Cheeseknife;
using RaltaBex.Droid.Fragments.Base;
using RaltaBex.Droid.Helpers;

namespace RaltaBex.Droid.ViewHolders
{
	public class MenuViewHolder : RecyclerView.ViewHolder
	{
		public MenuItemObject Item;

		[InjectView(2131231112)]
		public TextView TitleTextView;

		[InjectView(2131231061)]
		public TextView BadgeTextView;

		[InjectView(2131230983)]
		public RelativeLayout BorderLayout;

		public MenuViewHolder(View itemView) : base(itemView)
		{
			Cheeseknife.Inject(this, itemView);

			BorderLayout.Background = ColorHelper.GetBorder(Android.Graphics.Color.Transparent, 2, ColorHelper.GetBackgroundColor(), 30, BaseActivity.Instance);

			TitleTextView.SetTextColor(ColorHelper.GetBackgroundColor());
			TitleTextView.Typeface = FontHelper.GetSFTextBold(BaseActivity.Instance);

			BadgeTextView.SetTextColor(ColorHelper.GetMainColor());
			BadgeTextView.Background = ColorHelper.GetBorder(ColorHelper.GetBackgroundColor(), 2, ColorHelper.GetBackgroundColor(), 13, BaseActivity.Instance);
			BadgeTextView.Typeface = FontHelper.GetSFTextRegular(BaseActivity.Instance);
		}

		public void SetData()
		{
			// Dreams entries show a fixed upper-case label instead of Item.Name. Every other type
			// shows its name unchanged.
			TitleTextView.Text = Item.ItemType == MenuItemType.Dreams ? "Dreams/Visions".ToUpper() : Item.Name;

			// Both branches set both the border and the text colour, so a recycled holder never
			// keeps the previous row's highlight.
			if (BaseActivity.Instance.SelectedMenuItem.ItemType == Item.ItemType)
			{
				BorderLayout.Background = ColorHelper.GetBorder(ColorHelper.GetBackgroundColor(), 2, ColorHelper.GetBackgroundColor(), 30, BaseActivity.Instance);
				TitleTextView.SetTextColor(ColorHelper.GetMainColor());
			}
			else
			{
				BorderLayout.Background = ColorHelper.GetBorder(Android.Graphics.Color.Transparent, 2, ColorHelper.GetBackgroundColor(), 30, BaseActivity.Instance);
				TitleTextView.SetTextColor(ColorHelper.GetBackgroundColor());
			}
		}
	}
}
