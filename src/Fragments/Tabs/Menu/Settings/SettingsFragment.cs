/*
 * Builds the settings menu screen. When the view is created it binds the list, shows the back
 * control and title, and starts a background load of the current user; the adapter is created on
 * the UI thread only after that load. The adapter reports the tapped row index, and a switch maps
 * each index to an action: another screen, the system app details page, a web page, a text viewer
 * fed from an asset, or a logout confirmation. The layout manager is attached separately in
 * OnActivityCreated, and the list needs both it and the adapter before rows appear.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Android.Content;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using AndroidX.RecyclerView.Widget;

using Com.Lilarcor.Cheeseknife;

using RaltaBex.Droid.Adapters;
using RaltaBex.Droid.Fragments.Base;
using RaltaBex.Droid.Fragments.Settings;
using RaltaBex.Droid.Fragments.Tabs.Menu.Profile;
using RaltaBex.Droid.Helpers;
using RaltaBex.Helpers;
using RaltaBex.Interfaces.Services;
using RaltaBex.Store.Enums;
using RaltaBex.Store.Models;

using Xamarin.Essentials;

namespace RaltaBex.Droid.Fragments.Tabs.Menu.Settings
{
    public class SettingsFragment : BaseFragment
    {
        /// <summary>
        /// Bound by Cheeseknife.Inject in OnCreateView and null until then, so OnActivityCreated
        /// and the adapter setup depend on that call having run.
        /// </summary>
        [InjectView(Resource.Id.recyclerView)]
        public RecyclerView RecyclerView;

        /// <summary>
        /// Created inside getData once the user is known, because the adapter takes the user as a
        /// constructor argument.
        /// </summary>
        SettingsAdapter Adapter;

        public SettingsFragment()
        {
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.fragment_settings, container, false);

            Cheeseknife.Inject(this, view);

            // Uses BaseFragment helpers to set up the header before the data load starts.
            ToggleBack(true);
            SetTitle("Settings");

            // Not awaited: the view is returned at once and the list fills in later from the UI
            // thread.
            getData();
            return view;
        }

        /// <summary>
        /// Reuses BaseActivity.Instance.CurrentUser when it is already set and otherwise fetches it
        /// from IUserService, then builds the adapter with the row click handler. The work runs on
        /// a thread-pool task so the fetch does not block the UI thread, and view work is sent back
        /// through RunOnUiThread. If the fetch throws, ShowErrorOfType reports it and no adapter is
        /// set.
        /// </summary>
        void getData()
        {
            IsLoading = true;
            Task.Run(async () =>
            {
                try
                {
                    if (BaseActivity.Instance.CurrentUser == null)
                    {
                        BaseActivity.Instance.CurrentUser = await DI.Container.GetInstance<IUserService>().CurrentUser();
                    }

                    // Creating and attaching the adapter must happen on the UI thread because
                    // Android views may only be touched there.
                    RunOnUiThread(() =>
                    {
                        Adapter = new SettingsAdapter(BaseActivity.Instance, (index) =>
                        {
                            // Each index is a row position reported by SettingsAdapter; an index
                            // outside 0 to 8 falls to default and does nothing.
                            switch (index)
                            {
                                default:
                                    break;
                                case 0:
                                    var fragment = new ProfileFragment();
                                    BaseActivity.Instance.ShowFragment(fragment);
                                    break;


                                case 1:
                                    // Opens the platform's application details settings page for
                                    // the package named in the URI.
                                    var intent = new Intent(Android.Provider.Settings.ActionApplicationDetailsSettings,
                                                  Android.Net.Uri.Parse("package:nl.lorsaro.raltabex"));
                                    BaseActivity.Instance.StartActivity(intent);
                                    break;

                                case 2:
                                    // The subscription counts as active only when it exists, is
                                    // not Free, and its ValidUntil is today or later. So a
                                    // ValidUntil equal to today still opens AccountFragment, while
                                    // any earlier day sends the user to SubscriptionFragment.
                                    if (BaseActivity.Instance.CurrentUser.Subscription != null && BaseActivity.Instance.CurrentUser.Subscription.SubscriptionType != SubscriptionType.Free && BaseActivity.Instance.CurrentUser.Subscription.ValidUntil >= DateTime.Today)
                                    {
                                        AccountFragment fragment2 = new AccountFragment();
                                        ShowFragment(fragment2, new List<int>());
                                        break;
                                    }
                                    else
                                    {
                                        SubscriptionFragment fragment2 = new SubscriptionFragment();
                                        ShowFragment(fragment2, new List<int>());
                                        break;
                                    }
                                case 3:
                                    FeedbackFragment feedbackFragment = new FeedbackFragment();
                                    ShowFragment(feedbackFragment, new List<int>());
                                    break;
                                case 4:
                                    // The browser call is not awaited, so IsLoading is cleared
                                    // straight after the launch starts.
                                    OpenBrowser(new Uri("https://www.app-home.example"));
                                    IsLoading = false;
                                    break; 
                                case 5:
                                    // The privacy and terms rows both use PrivacyFragment; only
                                    // the asset name and the title passed in differ.
                                    string privacyTXT = ResourceHelper.GetAssetText(BaseActivity.Instance, "privacy.txt");
                                    var privacyFragment = new PrivacyFragment(privacyTXT, "Privacy");
                                    ShowFragment(privacyFragment, new List<int>());

                                    break;
                                case 6:
                                    string termsTXT = ResourceHelper.GetAssetText(BaseActivity.Instance, "term.txt");
                                    var termsFragment = new PrivacyFragment(termsTXT, "Terms");
                                    ShowFragment(termsFragment, new List<int>());
                                    break; 
                                case 7:
                                    var storageFragment = new StorageFragment();
                                    ShowFragment(storageFragment, new List<int>());
                                    break;
                                case 8:
                                    // Logout happens only after the user confirms in the dialog.
                                    PromptLogout();
                                    break;

                            }
                        }, BaseActivity.Instance.CurrentUser);
                        RecyclerView.SetAdapter(Adapter);
                    });
                }
                catch (Exception ex)
                {
                    ShowErrorOfType(ex);
                }
                finally
                {
                    // Clears the loading state whether the fetch succeeded or failed.
                    IsLoading = false;
                }
            });
        }

        /// <summary>
        /// Shows a confirmation dialog with localized button text. The confirm callback calls
        /// BaseActivity.Instance.Logout; the cancel button is given no callback.
        /// </summary>
        void PromptLogout()
        {
            AlertHelperClass.ShowCustomView("logout", "logoutMsg", LanguageHelper.GetLocalized("logout"),
            (o, s) =>
            {
                BaseActivity.Instance.Logout();
            }, LanguageHelper.GetLocalized("cancel"));
        }

        /// <summary>
        /// Attaches a vertical LinearLayoutManager. This is skipped when no view exists, because
        /// RecyclerView would then be unbound.
        /// </summary>
        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);

            if (View == null) return;

            var layout = new LinearLayoutManager(Activity);
            layout.Orientation = LinearLayoutManager.Vertical;
            RecyclerView.SetLayoutManager(layout);
        }

        /// <summary>
        /// Opens the URI in the system-preferred browser mode through Xamarin.Essentials. Any
        /// exception from the launch is swallowed, so the settings screen stays usable.
        /// </summary>
        async Task OpenBrowser(Uri uri)
        {
            try
            {
                await Browser.OpenAsync(uri, BrowserLaunchMode.SystemPreferred);
            }
            catch (Exception)
            { }
        }
    }
}
