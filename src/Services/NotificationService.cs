/*
 * Schedules and shows local reminders for prayer and proclamation posts.
 * RegisterUpcomingNotifications loads matching top-level posts for a signed-in user.
 * RegisterNotification then queues one-time WorkManager requests for PeriodicWorker, carrying the
 * post id and spread over about a month. HandleIncomingIntent reads a post id from an intent,
 * reloads the post and passes it to DisplayNotification. That method posts the reminder on the
 * channel from CreateChannel, with a tap intent back into MainActivity carrying the same id.
 * ResetNotifications cancels all queued work and registers again. Progress is reported to Sentry
 * as info messages.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Android.App;
using Android.App.Job;
using Android.Content;
using Android.Graphics;
using Android.OS;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using AndroidX.Work;
using RaltaBex.Interfaces;
using RaltaBex.Interfaces.Services;
using RaltaBex.Store.Models.Posts;
using RaltaBex.Interfaces.Repositories;
using Java.Util.Concurrent;
using Sentry;
using RaltaBex.Droid.Helpers;

namespace RaltaBex.Droid.Services
{
    public class NotificationService : INotificationService
    {
        /// <summary>
        /// Both services are resolved from the DI container when the instance is constructed.
        /// </summary>
        IUserService UserService = DI.Container.GetInstance<IUserService>();
        IPostService PostService = DI.Container.GetInstance<IPostService>();

        /// <summary>
        /// DisplayNotification posts on this id, so it must match the channel that CreateChannel
        /// registers on API 26 and later.
        /// </summary>
        public static readonly string ChannelID = "raltaBexLocalNotifications";
        public static readonly string IntentNotificationID = "id";

        NotificationManager GetManager(Context context)
        {
            return context.GetSystemService(Context.NotificationService) as NotificationManager;
        }

        AlarmManager GetAlarm(Context context)
        {
            return context.GetSystemService(Context.AlarmService) as AlarmManager;
        }

        JobScheduler GetJobScheduler(Context context)
        {
            return context.GetSystemService(Context.JobSchedulerService) as JobScheduler;
        }

        WorkManager WorkManager => WorkManager.GetInstance(Application.Context);

        public async Task HandleIncomingIntent(Context context, Intent intent)
        {
            await SentryNotification("HandleIncomingIntent");

            // -1 is the fallback when the extra is missing, so an intent with no id stops here.
            int id = intent.GetIntExtra(IntentNotificationID, -1);
            if (id == -1)
            {
                return;
            }

            // With no signed-in user, all queued reminders are cancelled instead of being shown.
            var currentUser = await UserService.CurrentUser();
            if (currentUser == null)
            {
                RemoveAllNotifications(context);
                return;
            }

            var item = await PostService.GetItem(id, false);
            if (item == null)
            {
                return;
            }

            await DisplayNotification(context, item);
        }

        public async Task DisplayNotification(Context context, Post prayer)
        {
            string text = prayer.Title + "\n" + prayer.Content;
            var largeContentNotif = new NotificationCompat.BigTextStyle().SetBigContentTitle(prayer.Title);

            var builder = new NotificationCompat.Builder(context, ChannelID)
                .SetStyle(largeContentNotif)
                .SetPriority(NotificationCompat.PriorityDefault)
                .SetLargeIcon(BitmapFactory.DecodeResource(context.Resources, Droid.Resource.Drawable.app_icon))
                .SetContentTitle("Devoted")
                .SetContentText(text);

            // Both branches set the same small icon; only Lollipop and later also get the accent
            // colour.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
            {
                builder.SetColor(ContextCompat.GetColor(context, Resource.Color.colorPrimary));
                builder.SetSmallIcon(Droid.Resource.Drawable.app_icon);
            }
            else
            {
                builder.SetSmallIcon(Droid.Resource.Drawable.app_icon);
            }

            var intent = new Intent(context, typeof(MainActivity));
            intent.SetFlags(ActivityFlags.SingleTop);

            //For knowing which notification the user pressed
            intent.PutExtra(IntentNotificationID, prayer.Id.Value);

            // The post id is the request code, so each post gets its own PendingIntent.
            // UpdateCurrent refreshes the extras of an existing PendingIntent for the same post.
            var pendingIntent = PendingIntent.GetActivity(context, prayer.Id.Value, intent, PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);
            builder.SetContentIntent(pendingIntent);

            // The post id is also the notification id, so showing the same post again replaces its
            // earlier notification.
            GetManager(context).Notify(prayer.Id.Value, builder.Build());
            await SentryNotification("DisplayNotification " + text);
        }

        public async Task ResetNotifications(Context context)
        {
            RemoveAllNotifications(context);
            await RegisterUpcomingNotifications(context).ConfigureAwait(true);
        }

        public void CreateChannel(Context context)
        {
            // Notification channels exist only from API 26, so earlier versions return without
            // creating one.
            if (Build.VERSION.SdkInt < BuildVersionCodes.O)
            {
                return;
            }

            var channel = new NotificationChannel(
                ChannelID,
                "RaltaBex Notificaties",
                NotificationImportance.Default);

            GetManager(context).CreateNotificationChannel(channel);
        }

        public bool IsNotificationIntent(Intent intent)
        {
            return intent != null && intent.HasExtra(IntentNotificationID);
        }

        public void RemoveNotification(Context context, Intent intent)
        {
            if (IsNotificationIntent(intent))
            {
                // Any intent carrying the id extra clears every notification of the app, not only
                // the one that was tapped.
                GetManager(context).CancelAll();
            }
        }

        async Task SentryNotification(string msg)
        {
            SentrySdk.CaptureMessage("Android: " + msg, SentryLevel.Info);
        }

        public async Task RegisterUpcomingNotifications(Context context)
        {
            var currentUser = await UserService.CurrentUser().ConfigureAwait(true);
            // Users with AppUsage of zero get no reminders scheduled.
            if (currentUser == null || currentUser.AppUsage == 0)
            {
                return;
            }

            // The category match ignores case through ToLower. A RemindEvery of -2 marks reminders
            // as off, the same value that RegisterNotification rejects.
            var notifications = await DI.Container.GetInstance<IPostRepository>().GetAllFiltered(p => (p.Category.ToLower() == "prayer" || p.Category.ToLower() == "proclamation") && p.RemindEvery != -2).ConfigureAwait(true);
            if (notifications.Count == 0)
            {
                await SentryNotification("Nothing to register: There are no prayer to plan");
                return;
            }

            await SentryNotification("RegisterUpcomingTrainingNotifications will register prayers notifications::: " + notifications.Count);

            foreach (var prayer in notifications)
            {
                // Only posts with ParentId zero are scheduled.
                if(prayer.ParentId == 0)
                {
                    RegisterNotification(context, prayer);
                }
            }
        }

        public void RegisterNotification(Context context, Post prayer)
        {
            if (!prayer.NextReminder.HasValue || prayer.RemindEvery == -2)
                return;

            var id = prayer.Id.Value;

            var notificationRepository = DI.Container.GetInstance<INotificationRepository>();

            var dayInterval = prayer.RemindEvery;
            // DayOfWeek runs from Sunday as 0 to Saturday as 6, and RemindEvery is read on the
            // same scale.
            var today = (int)DateTime.Today.DayOfWeek;

            int daysUntilnextReminder = 1;
            int daysBetweenReminders = 1;
            if (dayInterval == -1)
            {
                daysUntilnextReminder = daysBetweenReminders = 1; // 1 day
            }
            else
            {
                // The result is always 1 to 7 days ahead. For example, with today Wednesday (3)
                // and interval 5: (6-3+5)%7+1 = 2, which is Friday. If the interval equals today,
                // the result is 7, so the first reminder falls next week rather than today.
                daysUntilnextReminder = (6 - today + dayInterval) % 7 + 1; // day interval
                daysBetweenReminders = 7; //weekly
            }
            // Integer division gives 31 daily slots or 4 weekly slots.
            var numberOfDaysToSchedule = 31 / daysBetweenReminders;

            for (int i = 1; i <= numberOfDaysToSchedule; i++)
            {
                var day = DateTime.Today.AddDays(daysUntilnextReminder + (i - 1) * daysBetweenReminders);
                // Each slot keeps only the hour and minute of NextReminder, with seconds set to
                // zero.
                var scheduled = new DateTime(day.Year, day.Month, day.Day, prayer.NextReminder.Value.Hour, prayer.NextReminder.Value.Minute, 0);

                // The cast truncates the minutes, so 90.7 minutes becomes a 90-minute delay.
                var minutesTilChange = (int)(scheduled - DateTime.Now).TotalMinutes;

                if (scheduled < DateTime.Now)
                {
                    continue;
                }

                var builder = new Data.Builder();
                // The worker's input data carries the post id under this key.
                builder.PutInt("PRAYERID", prayer.Id.Value);

                var myWork = new OneTimeWorkRequest.Builder(typeof(PeriodicWorker))
                        .SetInitialDelay(minutesTilChange, TimeUnit.Minutes)
                        .SetInputData(builder.Build())
                        .Build();

                // Each slot is a separate request. ResetNotifications removes them through
                // CancelAllWork before registering again.
                WorkManager.Enqueue(myWork);
                SentryNotification("RegisterNotificationJob for " + scheduled.ToString("f"));
            }
        }

        public void RemoveAllNotifications(Context context)
        {
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                GetJobScheduler(context).CancelAll();
            }

            // CancelAllWork cancels every WorkManager request of the app, not only the reminders
            // queued here.
            WorkManager.CancelAllWork();
        }
    }
}
