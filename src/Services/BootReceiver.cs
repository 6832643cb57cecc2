/*
 * Asks the registered notification service to reset notifications each time the device reports
 * that booting has completed.
 */
using Android.App;
using Android.Content;

namespace RaltaBex.Droid.Services
{
    [BroadcastReceiver]
    [IntentFilter(new string[] { Intent.ActionBootCompleted })]
    public class BootReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            DI.Container.GetInstance<INotificationService>().ResetNotifications(context);
        }
    }
}
