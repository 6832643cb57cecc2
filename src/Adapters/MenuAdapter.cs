/*
 * Lists the entries of ConfigSettings.MenuItems as menu rows and passes the tapped entry to the
 * callback given at construction. The adapter keeps no list of its own: ItemCount and
 * OnBindViewHolder both read ConfigSettings.MenuItems directly. Changes to that collection
 * therefore show only after the adapter is notified.
 */
using System;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.App;
using Android.Media;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using RaltaBex.Droid.ViewHolders;
using RaltaBex.Store.Models.Posts;
using RecyclerView = AndroidX.RecyclerView.Widget.RecyclerView;

namespace RaltaBex.Droid.Adapters
{
    public class MenuAdapter : RecyclerView.Adapter
    {
        Context Context;
        readonly LayoutInflater LayoutInflater;

        Action<MenuItemObject> MenuItemTapped;

        public MenuAdapter(Context context, Action<MenuItemObject> menuItemTapped)
        {
            Context = context;
            LayoutInflater = context.GetSystemService(Context.LayoutInflaterService) as LayoutInflater;
            MenuItemTapped = menuItemTapped;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var item = holder as MenuViewHolder;
            // ElementAt takes the entry at this position in the collection's enumeration order.
            item.Item = ConfigSettings.MenuItems.ElementAt(position);
            item.SetData();
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var itemView = LayoutInflater.Inflate(Resource.Layout.menu_item, parent, false);
            var holderContent = new MenuViewHolder(itemView);

            holderContent.ItemView.Click += (a, b) =>
            {
                if (holderContent.ItemView == null) return;
                // Item is read at tap time, so the callback gets the entry the holder was last
                // bound to.
                MenuItemTapped?.Invoke(holderContent.Item);
            };
            return holderContent;
        }

        public override int ItemCount
        {
            get
            {
                return ConfigSettings.MenuItems.Count;
            }
        }
    }

}
