/*
 * Launcher activity that chooses between the login flow and the timeline at startup. OnCreate
 * inflates the layout, then loads the current user on a background task and refreshes it from the
 * server when its AppUsage is Backend. Back on the UI thread it shows the home screen and menu, or
 * the login screen when there is no user. A notification intent opens the prayer whose id it
 * carries, whether it arrives at launch or later through OnNewIntent. OnResume and OnStop use the
 * InvokedForBack flag to decide whether a stop is reported through BackTappedActionInvoke.
 */
using System;

using Android.App;
using Android.OS;
using AndroidX.AppCompat.Widget;

using RaltaBex.Droid.Fragments.Base;
using RaltaBex.Droid.Fragments.Tabs.Menu;
using RaltaBex.Droid.Helpers;
using RaltaBex.Droid.Services;
using RaltaBex.Droid.Fragments.Auth;
using Firebase.Iid;
using Firebase.Messaging;
using System.Threading.Tasks;
using RaltaBex.Interfaces.Services;
using Android.Content;
using Sentry;
using RaltaBex.Interfaces;
using RaltaBex.Store.Models;
using Xamarin.Essentials;
using System.Collections.Generic;
using Sentry.Protocol;
using static Xamarin.Essentials.Permissions;

namespace RaltaBex.Droid
{
    [Activity(Theme = "@style/MyTheme.Launcher", MainLauncher = true)]
    public class MainActivity : BaseActivity
    {
        /// <summary>
        /// Resolved from the container on each access; the service is not cached.
        /// </summary>
        INotificationService OwnNotificationService => DI.Container.GetInstance<INotificationService>();
      
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            
            // Publishes this activity as the shared instance. Views such as AudioPlayerView use it
            // to reach the UI thread, and Dispose clears it again.
            Instance = this;
            
            SetContentView(Resource.Layout.activity_main);
         
            Com.Lilarcor.Cheeseknife.Cheeseknife.Inject(this);
       

            SetSupportActionBar(null);

            // The user lookup awaits service calls, so it runs off the UI thread. Every view
            // change inside this task goes back through RunOnUiThread.
            Task.Run(async () =>
            {
                try
                {
                    CurrentUser = await DI.Container.GetInstance<IUserService>().CurrentUser();

                    // For a Backend user, the server copy replaces the stored one. If the server
                    // returns null, the else branch below shows the login screen.
                    if (CurrentUser != null && CurrentUser.AppUsage == AppUsage.Backend)
                    {
                        CurrentUser = await DI.Container.GetInstance<IUserService>().GetUserFromServer();
                    }

                    this.RunOnUiThread(() =>
                    {
                        if (CurrentUser != null)
                        {
                            if (CurrentUser.AppUsage == AppUsage.Backend)
                            {
                                HandleFireBaseInitialisation();
                            }

                            if (OwnNotificationService.IsNotificationIntent(this.Intent))
                            {
                                // -1 is the fallback when the intent carries no notification id.
                                this.GetPrayer(this.Intent.GetIntExtra(Services.NotificationService.IntentNotificationID, -1));
                            }

                            ShowHome();
                            SetupMenu();                            
                        }
                        else
                        {                            

                            ShowLogin();                           
                        }
                    });
                }
                catch (Exception e)
                {
                    // Any failure while loading the user shows the error and then the login
                    // screen. ShowLogin posts its own work to the UI thread, so it can be called
                    // from this background task.
                    ShowErrorOfType(e);
                    ShowLogin();

                }
                finally
                {
                    // Runs on every path, including the login and error paths. After a successful
                    // load the menu has already been set up once inside the UI callback above.
                    this.RunOnUiThread(SetupMenu);
                }
            });
        }

        public void ShowLogin()
        {
            RunOnUiThread(() =>
            {
                Window.SetStatusBarColor(ColorHelper.GetMainColor());

                var fragment = new StartUpFragment();

                ShowFragment(fragment, new List<int>());
            });
        }

        public void ShowHome()
        {
            Window.SetStatusBarColor(ColorHelper.GetBackgroundColor());

            var fragment = new TimeLineFragment();

            ShowFragment(fragment);
        }

        protected override void OnResume()
        {
            base.OnResume();

            // Cleared on each resume. OnStop then reports the stop through BackTappedActionInvoke
            // with false, unless something sets the flag again in between.
            InvokedForBack = false;
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);

            if (OwnNotificationService.IsNotificationIntent(intent))
            {
                this.GetPrayer(intent.GetIntExtra(Services.NotificationService.IntentNotificationID, -1));
            }
        }


        protected override void OnPause()
        {
            base.OnPause();
        }

        protected override void OnStop()
        {
            base.OnStop();

            // Only a stop not flagged as a back action invokes the registered back handler, and it
            // passes false.
            if (!InvokedForBack)
            {
                BackTappedActionInvoke?.Invoke(false);
            }
        }


        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            BaseActivity.Instance = null;
        }

    }
}
