/*
 * WorkManager worker that raises a notification. It reads an id from its input data, forwards it
 * on an otherwise empty Intent to the notification service, and then reports success.
 */
using Android.Content;
using AndroidX.Work;

namespace RaltaBex.Droid.Services
{
    public class PeriodicWorker : Worker
    {
        public PeriodicWorker(System.IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public PeriodicWorker(Context context, WorkerParameters workerParams) : base(context, workerParams)
        {
        }

        public override ListenableWorker.Result DoWork()
        {
            // A missing PRAYERID entry yields -1, which is forwarded unchanged.
            int prayerId = InputData.GetInt("PRAYERID", -1);
            Intent intent = new Intent();
            intent.PutExtra(NotificationService.IntentNotificationID, prayerId);
            DI.Container.GetInstance<INotificationService>().HandleIncomingIntent(ApplicationContext, intent);

            return ListenableWorker.Result.InvokeSuccess();
        }
    }
}
