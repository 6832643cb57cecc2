/*
 * ViewPager whose swipe paging can be switched off. Paging starts enabled. While it is disabled,
 * both touch overrides return false without calling the base ViewPager, so the pager neither pages
 * nor intercepts swipes from its children.
 */
using Android.Content;
using Android.Util;
using Android.Views;
using AndroidX.ViewPager.Widget;

namespace RaltaBex.Droid.Views
{
	public class CustomViewPager : ViewPager
	{
		private bool isPagingEnabled = true;

		public CustomViewPager(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		protected CustomViewPager(System.IntPtr javaReference, global::Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}

		public override bool OnTouchEvent(MotionEvent e)
		{
			return this.isPagingEnabled && base.OnTouchEvent(e);
		}

		public override bool OnInterceptTouchEvent(MotionEvent ev)
		{
			return this.isPagingEnabled && base.OnInterceptTouchEvent(ev);
		}

		public void SetPagingEnabled(bool b)
		{
			this.isPagingEnabled = b;
		}
	}
}
