/*
 * Checks by reflection that each layout matches the view bindings of the class that uses it. For
 * every pair in Bindings it loads the class from the app assembly, looks up the layout's resource
 * id and inflates it on the UI thread. It then takes each field or property declared on that class
 * with InjectView, and checks that a view with that id exists and is an instance of the member's
 * type. Mismatches are collected rather than asserted one by one, so a single run reports all of
 * them.
 */
using System.Reflection;
using Android.Standin;
using Android.Views;
using Com.Lilarcor.Cheeseknife;
using RaltaBex.Droid;

namespace RaltaBex.Tests;

// Each layout holds every view that the class inflating or binding it injects, with the type its member declares.
public class LayoutTests
{
    /// <summary>
    /// Type names are relative to the RaltaBex.Droid namespace and layout names are field names of
    /// Resource.Layout; a class may appear twice when it binds more than one layout, as
    /// TimeLineViewHolder does, and a layout such as new_timeline_item may serve two classes.
    /// </summary>
    static readonly (string type, string layout)[] Bindings =
    {
        ("Fragments.Tabs.Menu.Settings.AccountFragment", "fragment_account"), ("Dialogs.ActionSheetDialog", "action_sheet_dialog"),
        ("Fragments.Type.AddTypeFragment", "type_add"), ("ViewHolders.ArchiveViewHolder", "archive_timeline_cell"),
        ("Fragments.AudioRecordFragment", "AudioRecord"), ("Fragments.Base.BaseActivity", "activity_main"),
        ("Fragments.Bible.BibleFragment", "BibleBooks"), ("ViewHolders.BibleViewHolder", "bible_cell"),
        ("Fragments.Categories.CategoryFragment", "fragment_category"), ("ViewHolders.CategoryViewHolder", "category_cell"),
        ("Fragments.Bible.ChaptersFragment", "fragment_chapters"), ("Dialogs.CustomAlertView", "alert_view"),
        ("Dialogs.CustomDeleteView", "custom_delete"), ("Fragments.Prayer.DayPrayerDetailFragment", "view_category_detail"),
        ("ViewHolders.DayPrayerDetailViewHolder", "prayer_day_detail_cell"), ("Fragments.Prayer.DayPrayerFragment", "fragment_day_prayer"),
        ("Fragments.Prayer.DayPrayerItemDetailsFragment", "view_daily_prayer_details"), ("ViewHolders.DayPrayerViewHolder", "new_timeline_item"),
        ("Fragments.Prayer.DayReminders.DayReminderFragment", "fragment_day_reminders"), ("Fragments.Tabs.Menu.Profile.EditProfileFragment", "edit_profile_layout"),
        ("Fragments.Tabs.Menu.Profile.Vision.EditVisionFragment", "vision_edit_fragment"), ("Fragments.Tabs.Menu.Settings.FeedbackFragment", "fragment_send_feedback"),
        ("Fragments.Tabs.Menu.Profile.Goals.GoalsFragment", "fragment_entry_details"), ("Fragments.Categories.LabelCategoryFragment", "fragment_category_label"),
        ("ViewHolders.LabelCategoryViewHolder", "login_category"), ("Fragments.Auth.LoginFragment", "LoginFragment"),
        ("ViewHolders.MenuViewHolder", "menu_item"), ("Fragments.Prayer.MutateDayPrayerFragment", "show_new_gratitude_layout"),
        ("Fragments.Auth.PasswordResetFragment", "PasswordResetFragment"), ("Fragments.Prayer.PrayerDetailFragment", "fragment_prayer_detail"),
        ("ViewHolders.PrayerItemViewHolder", "prayer_item"), ("ViewHolders.PrayerTimeLineViewHolder", "prayer_timeline_cell"),
        ("Fragments.Settings.PrivacyFragment", "fragment_privacy"), ("Fragments.Tabs.Menu.Profile.ProfileFragment", "Profile"),
        ("Fragments.Auth.RegisterFragment", "RegisterFragment"), ("Fragments.Tabs.Search.SearchFragment", "fragment_search"),
        ("ViewHolders.SearchHeaderViewHolder", "search_timeline_header_layout"), ("Fragments.Tabs.Menu.Settings.SettingsFragment", "fragment_settings"),
        ("ViewHolders.SettingsViewHolder", "settings_fragment_cell"), ("Fragments.Auth.StartUpFragment", "fragment_startup"),
        ("Fragments.Tabs.Menu.Settings.StorageFragment", "fragment_storage"), ("Fragments.Tabs.Menu.Settings.SubscriptionFragment", "fragment_subscription"),
        ("ViewHolders.SubscriptionViewHolder", "partial_radiobutton_iap_item"), ("Fragments.TagsFilter.TagFragment", "fragment_tag"),
        ("Fragments.Tabs.Menu.TimeLineFragment", "fragment_timeline"), ("ViewHolders.TimeLineHeaderViewHolder", "timeline_header_layout"),
        ("ViewHolders.TimeLineNoItemsViewHolder", "no_items"), ("ViewHolders.TimeLineNoItemsViewHolder", "timeline_noitems"),
        ("ViewHolders.TimeLineSectionViewHolder", "timeline_section_item"), ("ViewHolders.TimeLineSectionViewHolder", "timeline_section_layout"),
        ("ViewHolders.TimeLineViewHolder", "default_timeline_cell"), ("ViewHolders.TimeLineViewHolder", "new_timeline_item"),
        ("Fragments.Type.TypeDetailsFragment", "fragment_type_details"), ("Fragments.Type.TypeFragment", "fragment_type"),
        ("Fragments.Tabs.Menu.Profile.Vision.VisionFragment", "VisionFragment"),
    };

    [Fact]
    public void Every_injected_view_is_in_the_layout_of_its_class()
    {
        var app = typeof(Resource).Assembly;
        // The host is pointed at the app assembly before any layout is inflated below.
        Host.AppAssembly = app;
        var missing = new List<string>();
        foreach (var (typeName, layoutName) in Bindings)
        {
            // Passing true throws for a name that does not resolve, so a misspelt entry fails the
            // test instead of being skipped.
            var type = app.GetType("RaltaBex.Droid." + typeName, true);
            // The resource id is read from the static int field named after the layout.
            var layout = (int)typeof(Resource.Layout).GetField(layoutName).GetValue(null);
            // Inflated without a parent and not attached, on the UI thread through the host.
            var root = Host.RunOnUi(() => LayoutInflater.From(Host.Application).Inflate(layout, null, false));
            // DeclaredOnly leaves out inherited members, so bindings in a base class are checked
            // only through that class's own entry, as BaseActivity has.
            var members = type.GetMembers(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                .Where(m => m.GetCustomAttribute<InjectView>() != null);
            foreach (var member in members)
            {
                var id = member.GetCustomAttribute<InjectView>().Value;
                // Any member that is not a field is taken as a property.
                var memberType = member is FieldInfo f ? f.FieldType : ((PropertyInfo)member).PropertyType;
                var view = root.FindViewById(id);
                // A view of the wrong type counts the same as a missing one.
                if (view == null || !memberType.IsInstanceOfType(view))
                {
                    // Each line names the layout, the class and member, the declared type, and
                    // what was found there, or "nothing".
                    missing.Add($"{layoutName}: {type.Name}.{member.Name} ({memberType.Name}) found {view?.GetType().Name ?? "nothing"}");
                }
            }
        }
        Assert.Empty(missing);
    }
}
