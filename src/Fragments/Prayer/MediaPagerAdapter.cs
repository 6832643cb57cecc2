/*
 * Pages a fixed, prebuilt list of views in a ViewPager. Each page's key object is the view itself,
 * so IsViewFromObject is a reference comparison. InstantiateItem attaches the view at that
 * position to the container and returns it. DestroyItem detaches that view again without disposing
 * it, so the same views can be reattached when the user swipes back.
 */
using Android.Content;
using AndroidX.ViewPager.Widget;
using Android.Views;
using Java.Lang;
using System;
using System.Collections.Generic;
using static Android.Views.ViewGroup;
using System.Linq;
using RaltaBex.Interfaces.ApiEndpoints;
using Android.Widget;
using Android.OS;
using AndroidX.RecyclerView.Widget;
using Android.Runtime;
using static Android.Views.ViewGroup.LayoutParams;
using RaltaBex.Droid.Helpers;
using Android.Graphics;
using RaltaBex.Droid.Views;
using RaltaBex.Store.Models.Posts;
using RaltaBex.Droid.Fragments.ViewPager;
using RaltaBex.Droid.Fragments.Base;

namespace RaltaBex.Droid.Fragments.Prayer
{
    public class MediaPagerAdapter : PagerAdapter
    {
        List<View> screens;

        public MediaPagerAdapter(List<View> screens)
        {
            this.screens = screens;
        }

        public override bool IsViewFromObject(View view, Java.Lang.Object @object)
        {
            return view == @object;
        }

        public override int Count => screens.Count;

        public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
        {
            container.AddView(screens.ElementAt(position));

            return screens.ElementAt(position);
        }

        public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object)
        {
            container.RemoveView(screens.ElementAt(position));
        }
    }
}
