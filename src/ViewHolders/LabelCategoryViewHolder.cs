/*
 * Holds one row of a label-category list. It shows a read-only title and an editable title field,
 * both with the shared font and background colour, and the field gets a localized hint. Whatever
 * is typed is copied into Item, and the keyboard action key is routed to the row's own click.
 */
using Android.Text;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Com.Lilarcor.Cheeseknife;
using RaltaBex.Droid.Fragments.Base;
using RaltaBex.Droid.Helpers;
using RaltaBex.Helpers;

namespace RaltaBex.Droid.ViewHolders
{
	public class LabelCategoryViewHolder : RecyclerView.ViewHolder
	{
		public string Item;

		[InjectView(2131231087)]
		public TextView TitleTextView;

		[InjectView(2131231088)]
		public EditText EditTitleTextView;

		public LabelCategoryViewHolder(View itemView) : base(itemView)
		{
			Cheeseknife.Inject(this, itemView);
			TitleTextView.Typeface = FontHelper.GetPoppinsRegular(BaseActivity.Instance);
			EditTitleTextView.Typeface = FontHelper.GetPoppinsRegular(BaseActivity.Instance);
			EditTitleTextView.Hint = LanguageHelper.GetLocalized("customLabel");

			TitleTextView.SetBackgroundColor(ColorHelper.GetBackgroundColor());
			EditTitleTextView.SetBackgroundColor(ColorHelper.GetBackgroundColor());

			TitleTextView.TextAlignment = TextAlignment.ViewStart;

			EditTitleTextView.EditorAction += TitleTextViewOnEditorAction;
			// Item is overwritten on every keystroke, so the adapter can read the typed text
			// without waiting for the action key.
			EditTitleTextView.TextChanged += (sender, e) => { Item = EditTitleTextView.Text; };
		}

		/// <summary>
		/// Forwards the keyboard action to the row's click listener, so confirming typed text
		/// behaves like tapping the row.
		/// </summary>
		void TitleTextViewOnEditorAction(object sender, TextView.EditorActionEventArgs e)
		{
			ItemView.CallOnClick();
		}
	}
}
