/*
 * Sets up process-wide services when the Android application starts. OnCreate builds the
 * container, registers this object for activity lifecycle callbacks, starts Firebase and the
 * current-activity plugin, and creates the notification channel. It then queues Sentry setup to
 * the main thread and resets notifications. The lifecycle callbacks do nothing, and OnTerminate
 * unregisters them. SharedAndroidApplication lets other code reset notifications against a Context
 * it assigns first, and it clears that Context afterwards.
 */
using Android.App;
using System;
using Android.OS;
using Android.Runtime;
using RaltaBex.Droid.Interfaces;
using RaltaBex.Droid.Services;
using RaltaBex.Interfaces;
using Firebase;
using Xamarin.Essentials;
using Sentry;
using System.Threading.Tasks;

namespace RaltaBex.Droid
{
    [Application(Debuggable = false)]
    public class AndroidApplication : Application, Application.IActivityLifecycleCallbacks
    {
        /// <summary>
        /// The Xamarin runtime calls this constructor when it wraps an existing Java object in a
        /// managed peer.
        /// </summary>
        protected AndroidApplication(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public AndroidApplication()
        {
        }

        public override void OnCreate()
        {
            base.OnCreate();

            // The container is built before the lines below ask DI.Container for
            // INotificationService, so this call has to stay ahead of them.
            DIInjector.BuildDI();
            RegisterActivityLifecycleCallbacks(this);
            FirebaseApp.InitializeApp(this);
            Plugin.CurrentActivity.CrossCurrentActivity.Current.Init(this);
            DI.Container.GetInstance<INotificationService>().CreateChannel(this);


            // The Sentry setup runs later on the main thread, not inline in OnCreate. The device
            // and build details are set as extras on the Sentry scope.
            MainThread.BeginInvokeOnMainThread(() =>
             {
                 SentrySdk.Init(string.Empty); // no Sentry project: an empty DSN keeps the SDK off

                 SentrySdk.ConfigureScope(scope =>
                 {
                     scope.SetExtra("Platform", DeviceInfo.Platform);
                     scope.SetExtra("nDevice Model", DeviceInfo.Model);
                     scope.SetExtra("nManufacturer", DeviceInfo.Manufacturer);
                     scope.SetExtra("nOperating System Version Number", DeviceInfo.VersionString);
                     scope.SetExtra("nDevice Type", DeviceInfo.DeviceType);
                     scope.SetExtra("nBuild", VersionTracking.CurrentBuild);
                     scope.SetExtra("App version",VersionTracking.CurrentVersion);
                 });
             });

            RegisterNotifications();

            // Unhandled exceptions raised through the Android runtime are passed to Sentry.
            Android.Runtime.AndroidEnvironment.UnhandledExceptionRaiser += (s, e) =>
            {
                SentrySdk.CaptureException(e.Exception);
            };
        }

        public async Task RegisterNotifications()
        {
            await DI.Container.GetInstance<INotificationService>().ResetNotifications(this);
        }     
        
        #region LifeCycle

        public void OnActivityCreated(Activity activity, Bundle savedInstanceState)
        {
            
        }

        public void OnActivityDestroyed(Activity activity)
        {
            
        }

        public void OnActivityPaused(Activity activity)
        {
        }

        public void OnActivityResumed(Activity activity)
        {
            
        }

        public void OnActivitySaveInstanceState(Activity activity, Bundle outState)
        {
            
        }

        public void OnActivityStarted(Activity activity)
        {
            
        }

        public void OnActivityStopped(Activity activity)
        {
            
        }

        /// <summary>
        /// Detaches the lifecycle callbacks that OnCreate registered.
        /// </summary>
        public override void OnTerminate()
        {
            base.OnTerminate();

            UnregisterActivityLifecycleCallbacks(this);
        }
        #endregion LifeCycle

    }

    /// <summary>
    /// Callers must assign Context before they call RegisterNotifications. The reset uses it and
    /// then sets it to null, so each call needs a fresh assignment.
    /// </summary>
    public class SharedAndroidApplication : ISharedAndroidApplication
    {
        public Android.Content.Context Context { get; set; }

        public async Task RegisterNotifications()
        {
            await DI.Container.GetInstance<INotificationService>().ResetNotifications(Context);
            Context = null;
        }
    }
}
