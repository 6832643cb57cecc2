/*
 * Runs scheduled notification jobs. When the job scheduler starts a job, its id is put in the
 * notification id extra of an empty Intent, that Intent is handed to the registered notification
 * service, and the job is then reported finished.
 */
using Android.App;
using Android.App.Job;
using Android.Content;
using Android.Runtime;

namespace RaltaBex.Droid.Services
{
    [Service(Name = "nl.lorsaro.zenlano.Droid.Services.AlarmJobService",
          Permission = "android.permission.BIND_JOB_SERVICE")]
    public class AlarmJobService : JobService
    {
        public AlarmJobService()
        {
        }

        public AlarmJobService(System.IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public override bool OnStartJob(JobParameters @params)
        {
            Intent intent = new Intent();
            // The job id doubles as the notification id, so a job raises the notification whose id
            // it was scheduled with.
            intent.PutExtra(Services.NotificationService.IntentNotificationID, @params.JobId);
            DI.Container.GetInstance<INotificationService>().HandleIncomingIntent(this, intent);

            // Passing false tells the scheduler not to reschedule this job.
            JobFinished(@params, false);
            return true;
        }

        public override bool OnStopJob(JobParameters @params)
        {
            return true;
        }
    }
}
