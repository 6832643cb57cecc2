/*
 * Thumbnail tile with a small corner button, built in code. It is created either from a local
 * bitmap with a delete callback, or from a URL and item ID with an open callback. SetView must
 * then be called to size the tile and add its image and button. The button deletes the tile when a
 * delete callback exists and otherwise reports a request to open the image. GetBitmapStream
 * converts the local bitmap through the resizer helper.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;
using RaltaBex.Droid.Fragments.Base;
using RaltaBex.Droid.Helpers;

namespace RaltaBex.Droid.Views
{
	public class DeletableImageView : RelativeLayout
	{
		Context _Context;
		Bitmap Image;
		/// <summary>
		/// Tile size in dp, converted to pixels with AndroidHelper.pxFromDp in SetView.
		/// </summary>
		int WidthDP = 100, HeightDP = 75;

		public int ItemID { get; set; }
		string ImageURL;

		ImageView ImageView;
		int DeleteBtnWidthDP = 20, DeleteBtnHeightDP = 20;
		ImageButton DeleteBtn;
		Action<DeletableImageView> Delete;
		Action<DeletableImageView> OpenLarge;

		protected DeletableImageView(IntPtr javaReference, global::Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}

		public DeletableImageView(Context context, Bitmap bitmap, Action<DeletableImageView> delete) : base(context)
		{
			_Context = context;
			Image = bitmap;
			Delete = delete;
		}

		public DeletableImageView(Context context, string bitmapURL, int itemId, Action<DeletableImageView> openLarge) : base(context)
		{
			_Context = context;
			ImageURL = bitmapURL;
			OpenLarge = openLarge;
			ItemID = itemId;
		}

		public DeletableImageView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			_Context = context;
		}

		public DeletableImageView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
		{
			_Context = context;
		}
		public DeletableImageView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
		{
			_Context = context;
		}


		/// <summary>
		/// Only tiles built with a bitmap have Image set; URL-based tiles leave it null.
		/// </summary>
		public async Task<MemoryStream> GetBitmapStream()
		{
			return await ImageResizerHelper.ToStream(Image);
		}

		public void SetView(int deleteImageResourceId = Resource.Drawable.ic_close_white_8dp)
		{
			int margin = AndroidHelper.pxFromDp(_Context, 10);

			// These are LinearLayout params, so the tile is laid out by a LinearLayout parent.
			// SetMargins takes left, top, right, bottom, so each tile gets 10 dp above and 10 dp
			// to its right.
			LinearLayout.LayoutParams containerParams = new LinearLayout.LayoutParams(AndroidHelper.pxFromDp(_Context, WidthDP), AndroidHelper.pxFromDp(_Context, HeightDP));
			containerParams.SetMargins(0, margin, margin, 0);

			this.LayoutParameters = containerParams;

			ImageView = new ImageView(_Context);
			ImageView.LayoutParameters = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);

			// A local bitmap takes priority. Otherwise the URL is loaded only when a non-zero item
			// ID and a URL are both set. With neither, the tile shows just its background colour.
			if (Image != null)
				ImageView.SetImageBitmap(Image);
			else if (ItemID != 0 && ImageURL != null)
			{
				ImageResizerHelper.SetImage(BaseActivity.Instance, ItemID, ImageURL, ImageView, false);
			}

			ImageView.SetScaleType(ImageView.ScaleType.CenterCrop);
			ImageView.SetBackgroundColor(ColorHelper.GetBackgroundColor());

			this.AddView(ImageView);

			DeleteBtn = new ImageButton(_Context);
			RelativeLayout.LayoutParams btnParams = new RelativeLayout.LayoutParams(AndroidHelper.pxFromDp(_Context, DeleteBtnWidthDP), AndroidHelper.pxFromDp(_Context, DeleteBtnHeightDP));

			btnParams.AddRule(LayoutRules.AlignParentEnd);
			btnParams.AddRule(LayoutRules.AlignParentTop);
			DeleteBtn.LayoutParameters = btnParams;
			// Passing 0 leaves the button without an icon, but it still responds to clicks.
			if (deleteImageResourceId != 0)
				DeleteBtn.SetImageResource(deleteImageResourceId);

			DeleteBtn.SetBackgroundColor(Color.Transparent);

			DeleteBtn.SetScaleType(ImageView.ScaleType.CenterInside);

			int iconPadding = AndroidHelper.pxFromDp(_Context, 3);
			DeleteBtn.SetPadding(iconPadding, iconPadding, iconPadding, iconPadding);

			DeleteBtn.Click += (sender, e) =>
			{
				// Only the bitmap constructor sets Delete. Those tiles remove their own child
				// views and then pass themselves to the callback. URL tiles keep their views and
				// only report the tap through OpenLarge.
				if (Delete != null)
				{
					this.RemoveAllViews();
					Delete?.Invoke(this);
				}
				else
				{
					OpenLarge?.Invoke(this);
				}
			};

			this.AddView(DeleteBtn);
		}
	}
}
