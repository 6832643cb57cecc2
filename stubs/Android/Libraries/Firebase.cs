// Stand-in for Firebase (Xamarin.Firebase.Common/Iid/Messaging) and Google Play Services tasks (Android.Gms.Tasks/Extensions): an instance id token stable for this device.
using System;
using System.IO;
using System.Threading.Tasks;
using Android.Content;
using Android.Runtime;
using Android.Standin;

namespace Android.Gms.Tasks
{
    public abstract class Task : Java.Lang.Object
    {
        public abstract bool IsComplete { get; }
        public abstract bool IsSuccessful { get; }
        public abstract Java.Lang.Object Result { get; }
    }

    internal sealed class CompletedTask : Task
    {
        readonly Java.Lang.Object result;
        internal CompletedTask(Java.Lang.Object result) { this.result = result; }
        public override bool IsComplete => true;
        public override bool IsSuccessful => true;
        public override Java.Lang.Object Result => result;
    }
}

namespace Android.Gms.Extensions
{
    public static class TasksExtensions
    {
        public static Task<TResult> AsAsync<TResult>(this Android.Gms.Tasks.Task task) where TResult : class, IJavaObject =>
            System.Threading.Tasks.Task.FromResult(task.Result as TResult);
    }
}

namespace Firebase
{
    public sealed class FirebaseApp : Java.Lang.Object
    {
        FirebaseApp() { }
        public static FirebaseApp Instance { get; private set; }
        public static FirebaseApp InitializeApp(Context context) => Instance ??= new FirebaseApp();
    }
}

namespace Firebase.Iid
{
    public interface IInstanceIdResult : IJavaObject
    {
        string Id { get; }
        string Token { get; }
    }

    public class FirebaseInstanceId : Java.Lang.Object
    {
        sealed class Result : Java.Lang.Object, IInstanceIdResult
        {
            public string Id { get; set; }
            public string Token { get; set; }
        }

        public static FirebaseInstanceId Instance { get; } = new FirebaseInstanceId();

        // The token: a GUID kept in a file of the data directory, so it is stable for this device.
        public string Token
        {
            get
            {
                var path = Path.Combine(Host.DataDirectory, "firebase-token.txt");
                if (!File.Exists(path))
                {
                    Directory.CreateDirectory(Host.DataDirectory);
                    File.WriteAllText(path, "standin-" + Guid.NewGuid().ToString("N"));
                }
                return File.ReadAllText(path).Trim();
            }
        }

        public Android.Gms.Tasks.Task GetInstanceId() => new Android.Gms.Tasks.CompletedTask(new Result { Id = Token.Substring(8, 11), Token = Token });
    }
}

namespace Firebase.Messaging
{
    // No member of it is used: it keeps the namespace that MainActivity's using directive names.
    public class FirebaseMessaging : Java.Lang.Object
    {
    }
}
