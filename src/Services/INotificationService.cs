/*
 * Declares Android notification handling: channel creation, scheduling upcoming notifications,
 * resets, and recognising, handling or removing notifications by Intent.
 */
using System.Threading.Tasks;
using Android.Content;

namespace RaltaBex.Droid.Services
{
    public interface INotificationService
    {
        void CreateChannel(Context context);
        Task RegisterUpcomingNotifications(Context context);
        Task ResetNotifications(Context context);
        Task HandleIncomingIntent(Context context, Intent intent);
        bool IsNotificationIntent(Intent intent);
        void RemoveNotification(Context context, Intent intent);
    }
}
