/*
 * Background service that hands incoming Intents to the registered notification service, passing
 * the application context rather than the service itself. Bound clients receive a binder that
 * exposes this service instance.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;

namespace RaltaBex.Droid.Services
{
    [Service(Label = "NotificationIntentService", Enabled = true, Exported = false, Name = "nl.lorsaro.raltabex.NotificationIntentService")]
    public class NotificationIntentService : IntentService
    {
        public static readonly string BroadcastFilter = "nl.lorsaro.raltabex.intent.action.Notification";
        IBinder binder;

        protected override async void OnHandleIntent(Intent intent)
        {
            await DI.Container.GetInstance<INotificationService>().HandleIncomingIntent(Application.Context, intent);
        }

        [return: GeneratedEnum]
        public override StartCommandResult OnStartCommand(Intent intent, [GeneratedEnum] StartCommandFlags flags, int startId)
        {
            // The handler runs as a thread-pool task, so OnStartCommand returns at once without
            // blocking the main thread.
            System.Threading.Tasks.Task.Run(async () =>
            {
                await DI.Container.GetInstance<INotificationService>().HandleIncomingIntent(Application.Context, intent);
            });

            // NotSticky means the system will not recreate the service after killing it unless new
            // intents are pending.
            return StartCommandResult.NotSticky;
        }

        public override IBinder OnBind(Intent intent)
        {
            return new NotificationIntentServiceBinder(this);
        }  
    }

    public class NotificationIntentServiceBinder : Binder
    {
        private readonly NotificationIntentService service;
        public NotificationIntentServiceBinder(NotificationIntentService service)
        {
            this.service = service;
        }

        public NotificationIntentService GetNotificationIntentService() { return service; }

    }

}
