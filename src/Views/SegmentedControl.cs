/*
 * Horizontal row of equal-width text segments, one of them highlighted as selected. Assigning
 * Items rebuilds every segment at once, so the code-only constructor should already have set the
 * callback, the starting selection and the colours. A tap stores the segment's text as the
 * selection, reports it through the callback and then recolours all children. Matching in
 * SetSelected lower-cases both sides, so a segment "Week" matches a stored "week".
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;
using RaltaBex.Droid.Fragments.Base;
using RaltaBex.Droid.Helpers;

namespace RaltaBex.Droid.Views
{
	public class SegmentedControl : LinearLayout
	{
		Android.Graphics.Color SelectedColor, SelectedTextColor;
		List<string> _Items;
		readonly Action<string> ItemTapped;

		public override Orientation Orientation { get; set; }

		public List<string> Items
		{
			get => _Items;
			set
			{
				_Items = value;
				AddItems();
			}
		}
		/// <summary>
		/// An empty string means nothing is selected yet, and AddItems then picks the first item. A
		/// null selection is tolerated by SetSelected, which then highlights no segment.
		/// </summary>
		string SelectedItem { get; set; } = "";
		Context _Context;

		protected SegmentedControl(IntPtr javaReference, global::Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}

		public SegmentedControl(Context context, Action<string> itemTapped, string selectedItem, Android.Graphics.Color? selectedColor = null, Android.Graphics.Color? selectedTextColor = null) : base(context)
		{
			_Context = context;
			ItemTapped = itemTapped;
			SelectedItem = selectedItem;

			SelectedColor = selectedColor ?? ColorHelper.GetBackgroundColor();
			SelectedTextColor = selectedTextColor ?? ColorHelper.GetLightGrayColor();
		}

		public SegmentedControl(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			_Context = context;
		}

		public SegmentedControl(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
		{
			_Context = context;
		}

		public SegmentedControl(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
		{
			_Context = context;
		}


		void AddItems()
		{
			// Layout params are reset on every Items assignment: full width, 55 dp tall with the
			// 10 dp top and bottom padding inside that height, and a weight equal to the item
			// count.
			this.LayoutParameters = new LayoutParams(ViewGroup.LayoutParams.MatchParent, AndroidHelper.pxFromDp(BaseActivity.Instance, 55), Items.Count);
			this.SetBackgroundColor(ColorHelper.GetBackgroundColor());

			int margin = AndroidHelper.pxFromDp(_Context, 10);
			this.SetPadding(0, margin, 0, margin);

			// Old segments are cleared first, so reassigning Items replaces the row instead of
			// appending to it.
			this.RemoveAllViews();

			foreach (string item in _Items)
			{
				// Only the first item can become the default here, because SelectedItem no longer
				// equals "" once set. For example, ["Day", "Week"] with "" selects "Day".
				if (SelectedItem == "")
				{
					SelectedItem = item;
				}
				this.AddView(MakeButton(item));
			}

			SetSelected();
		}

		TextView MakeButton(string item)
		{
			// Width 0 with weight 1 shares the row equally among segments. This first border uses
			// an exact match and the plain background colour, but AddItems calls SetSelected right
			// afterwards and repaints with SelectedColor and the case-insensitive match.
			TextView ItemTextView = new TextView(_Context)
			{
				Text = item,
				TextAlignment = TextAlignment.Center,
				Gravity = GravityFlags.Center,
				LayoutParameters = new LayoutParams(0, ViewGroup.LayoutParams.MatchParent, 1),
				Background = ColorHelper.GetBorder(item == SelectedItem ? ColorHelper.GetBackgroundColor() : ColorHelper.GetLightGrayColor(), AndroidHelper.pxFromDp(_Context, 2), ColorHelper.GetLightGrayColor(), 5, _Context),
			};

			ItemTextView.Click += ItemClicked;
			ItemTextView.SetTextColor(ColorHelper.GetTextColor());
			ItemTextView.Typeface = FontHelper.GetSFTextRegular(_Context);

			return ItemTextView;
		}

		private void ItemClicked(object sender, EventArgs e)
		{
			if (sender is TextView itemTextView)
			{
				// The selection is stored before the callback runs, and the highlight moves to the
				// tapped segment whatever the callback does.
				SelectedItem = itemTextView.Text;
				ItemTapped?.Invoke(itemTextView.Text);
				SetSelected();
			}
		}

		void SetSelected()
		{
			for (int i = 0; i < this.ChildCount; i++)
			{
				if (this.GetChildAt(i) is TextView itemTextView)
				{
					itemTextView.Background = ColorHelper.GetBorder(SelectedItem != null && itemTextView.Text.ToLower() == SelectedItem.ToLower() ? SelectedColor : ColorHelper.GetLightGrayColor(), AndroidHelper.pxFromDp(_Context, 2), ColorHelper.GetLightGrayColor(), 5, _Context);
					itemTextView.SetTextColor(SelectedItem != null && itemTextView.Text.ToLower() == SelectedItem.ToLower() ? SelectedTextColor : ColorHelper.GetTextColor());
				}
			}
		}
	}
}
