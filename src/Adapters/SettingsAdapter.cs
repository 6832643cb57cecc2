/*
 * Renders the entries of ConfigSettings.SettingsItems as settings_fragment_cell rows. Each row
 * shows the entry's icon and title plus a side label chosen from the entry's Key and the User
 * given at construction. A tap reports the row's adapter position, not its Key, so the callback
 * receives a position.
 */
using System;
using System.Linq;
using Android.Content;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using RaltaBex.Droid.ViewHolders;
using RaltaBex.Store.Models;

namespace RaltaBex.Droid.Adapters
{
    public class SettingsAdapter : RecyclerView.Adapter 
    {
        /// <summary>
        /// Keys recognised when choosing a label; the login and logout keys, and any other key,
        /// leave the label empty.
        /// </summary>
        private const int NameKey = 2;
        private const int EmailKey = 4;
        private const int ShareKey = 5;
        private const int HelpKey = 6;
        private const int LoginKey = 7;
        private const int LogoutKey = 8;
        private const int ReminderKey = 10;

         Context Context;
        readonly LayoutInflater LayoutInflater;
        Action<int> ItemSelected;
        /// <summary>
        /// Read on every bind, so it must not be null when a name, email or reminder row is bound.
        /// </summary>
        User CurrentUser;
        public SettingsAdapter( Context context, Action<int> action, User user)
        {
            this.Context = context;
            this.LayoutInflater = context.GetSystemService(Context.LayoutInflaterService) as LayoutInflater;
            ItemSelected = action;
            CurrentUser = user;
        }
        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var holderContent = holder as SettingsViewHolder;
            var  item = ConfigSettings.SettingsItems.ElementAt(position);
            var label = "";
            switch (item.Key)
            {
                case NameKey:
                    label = CurrentUser.Name;
                    break;
                case EmailKey:
                    label = CurrentUser.Email;
                    break;
                case ShareKey:
                    label = "Share";
                    break;
                case HelpKey:
                    label = "Helping";
                    break;
                case LoginKey:
                    label = "";
                    break;
                case LogoutKey:
                    label = "";
                    break;
                // Backend usage shows "Remote"; any other AppUsage value shows "Local".
                case ReminderKey:
                    label = CurrentUser.AppUsage == AppUsage.Backend
                        ? "Remote"
                        : "Local";
                    break;
            }
            holderContent.SetData(item.icon, item.title, label);
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var itemView = LayoutInflater.Inflate(Resource.Layout.settings_fragment_cell, parent, false);
            var holderContent = new SettingsViewHolder(itemView);
            holderContent.ItemView.Click += (object sender, System.EventArgs e) =>
            {
                if (holderContent.ItemView == null) { return; }
                // AdapterPosition is the holder's current position, which can be -1
                // (RecyclerView.NoPosition) while the adapter is mid-update.
                ItemSelected?.Invoke(holderContent.AdapterPosition);
            };
            return holderContent;
        }

        public override int ItemCount => ConfigSettings.SettingsItems.Count;
    }
}
