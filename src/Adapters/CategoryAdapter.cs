/*
 * Shows the entries of ConfigSettings.Categories as category_cell rows and passes the tapped row's
 * MenuItemObject to a callback. It keeps no list of its own: ItemCount and binding both read the
 * shared ConfigSettings collection on every call, so that collection's order and count decide the
 * rows.
 */
using System;
using System.Linq;
using Android.Content;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using RaltaBex.Droid.ViewHolders;
using RaltaBex.Helpers;
namespace RaltaBex.Droid.Adapters
{
    public class CategoryAdapter : RecyclerView.Adapter
    {
         Context Context;
        readonly LayoutInflater LayoutInflater;
        Action<MenuItemObject> CategoryItemTapped;

        public CategoryAdapter(Context context, Action<MenuItemObject> categoryItemTapped)
        {
            this.Context = context;
            this.LayoutInflater = context.GetSystemService(Context.LayoutInflaterService) as LayoutInflater;
            CategoryItemTapped = categoryItemTapped;
        }
        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var holderContent = holder as CategoryViewHolder;
            holderContent.Item = ConfigSettings.Categories.ElementAt(position);
            holderContent.SetData();
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var itemView = LayoutInflater.Inflate(Resource.Layout.category_cell, parent, false);
            var holderContent = new CategoryViewHolder(itemView);
            // Hooked once for each created holder, and it reads Item at tap time, so a recycled
            // holder reports the category it was last bound to.
            holderContent.ItemView.Click += (object sender, System.EventArgs e) =>
            {
                if (holderContent.ItemView == null) { return; }
                CategoryItemTapped?.Invoke(holderContent.Item);
            };
            return holderContent;
        }

        public override int ItemCount => ConfigSettings.Categories.Count;
    }
}
