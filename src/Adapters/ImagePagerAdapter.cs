/*
 * Feeds a FragmentStatePagerAdapter from a fixed list of prebuilt fragments, so the page count and
 * the fragment at each position come straight from that list.
 */
using System.Collections.Generic;
using AndroidX.Fragment.App;
using RaltaBex.Droid.Fragments.Base;

namespace RaltaBex.Droid.Adapters {
    public class ImagePagerAdapter : FragmentStatePagerAdapter {
        private List<BaseFragment> screens;

        public ImagePagerAdapter (FragmentManager fm, List<BaseFragment> screens) : base (fm) {
            this.screens = screens;
        }

        public override int Count {
            get {
                return screens.Count;
            }
        }

        public override Fragment GetItem (int position) {
            return screens[position];
        }
    }
}
