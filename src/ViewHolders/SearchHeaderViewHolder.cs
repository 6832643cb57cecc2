/*
 * Search header row with no per-bind data. The constructor injects the logo view, which is bound
 * by a raw numeric id, and sets the white cross icon once.
 */
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Com.Lilarcor.Cheeseknife;
using RaltaBex.Droid.Fragments.Base;
using RaltaBex.Droid.Helpers;
using Xamarin.Essentials;

namespace RaltaBex.Droid.ViewHolders
{
    public class SearchHeaderViewHolder : RecyclerView.ViewHolder
    {
        [InjectView(2131230914)] public ImageView LogoImage;

        public SearchHeaderViewHolder(View itemView) : base(itemView)
        {
            Cheeseknife.Inject(this, itemView);

            LogoImage.SetImageResource(Resource.Drawable.WhiteCrossIcon);
        }
    }
}
