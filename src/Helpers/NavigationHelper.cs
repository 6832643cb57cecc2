/*
 * Finds the fragment currently on top in a framework FragmentManager.
 */
using Android.App;

namespace RaltaBex.Droid.Helpers
{
    public class NavigationHelper
    {
        /// <summary>
        /// With a non-empty back stack, it looks up the fragment tagged with the top entry's name,
        /// so this works only when entries were named with their fragment's tag. If no fragment has
        /// that tag, it returns null with no fallback. With an empty back stack, it returns the
        /// first non-hidden fragment in the manager's list, or null.
        /// </summary>
        public static Fragment getCurrentTopFragment(FragmentManager fm)
        {

            int stackHeight = fm.BackStackEntryCount;
            if (stackHeight > 0)
            {
                FragmentManager.IBackStackEntry lastEntry = fm.GetBackStackEntryAt(stackHeight - 1);
                return fm.FindFragmentByTag(lastEntry.Name);

            }

            System.Collections.Generic.IList<Fragment> allFragments = fm.Fragments;
            if (allFragments != null && allFragments.Count > 0)
            {
                foreach (Fragment fragment in allFragments)
                {
                    if (fragment != null && !fragment.IsHidden)
                    {
                        return fragment;
                    }
                }
            }

            return null;
        }
    }
}
