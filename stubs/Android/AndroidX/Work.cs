// Stand-in for AndroidX.Work (Xamarin.AndroidX.Work.Runtime): enqueued work is kept in the Host, which runs it on request.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Runtime;
using Android.Standin;
using Java.Util.Concurrent;

namespace AndroidX.Work
{
    public interface IOperation : IJavaObject { }

    internal sealed class Operation : Java.Lang.Object, IOperation
    {
        internal static readonly Operation Success = new Operation();
    }

    public class Data : Java.Lang.Object
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();
        public static Data Empty { get; } = new Data();
        public int GetInt(string key, int defaultValue) => Values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public string GetString(string key) => Values.TryGetValue(key, out var v) ? v as string : null;
        public override string ToString() => "Data {" + string.Join(", ", Values) + "}";

        public class Builder : Java.Lang.Object
        {
            readonly Data data = new Data();
            public Builder PutInt(string key, int value) { data.Values[key] = value; return this; }
            public Builder PutString(string key, string value) { data.Values[key] = value; return this; }
            /// <summary>
            /// This gives back the builder's own instance, so later puts on the builder change Data
            /// already built; in AndroidX, Build copies the values.
            /// </summary>
            public Data Build() => data;
        }
    }

    public sealed class WorkerParameters : Java.Lang.Object
    {
        internal WorkerParameters(Data inputData, IReadOnlyCollection<string> tags)
        {
            InputData = inputData ?? Data.Empty;
            Tags = tags ?? Array.Empty<string>();
            Id = Guid.NewGuid();
        }
        public Data InputData { get; }
        public IReadOnlyCollection<string> Tags { get; }
        public Guid Id { get; }
    }

    public abstract class ListenableWorker : Java.Lang.Object
    {
        protected ListenableWorker(Context context, WorkerParameters workerParams)
        {
            ApplicationContext = context;
            Parameters = workerParams;
        }
        protected ListenableWorker(IntPtr javaReference, JniHandleOwnership transfer) { }

        internal WorkerParameters Parameters;
        public Context ApplicationContext { get; }
        public Data InputData => Parameters?.InputData ?? Data.Empty;
        public ICollection<string> Tags => new List<string>(Parameters?.Tags ?? Array.Empty<string>());

        public class Result : Java.Lang.Object
        {
            readonly string kind;
            Result(string kind) { this.kind = kind; }
            public static Result InvokeSuccess() => new Result("success");
            public override string ToString() => kind;
        }
    }

    public abstract class Worker : ListenableWorker
    {
        protected Worker(Context context, WorkerParameters workerParams) : base(context, workerParams) { }
        protected Worker(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public abstract Result DoWork();
    }

    public abstract class WorkRequest : Java.Lang.Object
    {
        internal Type WorkerType;
        internal Data Input;
        internal TimeSpan Delay;
        internal readonly List<string> Tags = new List<string>();
        public Guid Id { get; } = Guid.NewGuid();
    }

    public class OneTimeWorkRequest : WorkRequest
    {
        public static OneTimeWorkRequest From(Type workerClass) => new Builder(workerClass).Build();

        public class Builder : Java.Lang.Object
        {
            readonly OneTimeWorkRequest request = new OneTimeWorkRequest();
            public Builder(Type workerClass) { request.WorkerType = workerClass; }
            public static Builder From<T>() where T : ListenableWorker => new Builder(typeof(T));
            public Builder SetInitialDelay(long duration, TimeUnit timeUnit)
            {
                // Units not listed, such as microseconds or nanoseconds, are read as days here;
                // WorkManager converts each TimeUnit exactly.
                request.Delay = timeUnit switch
                {
                    TimeUnit.Milliseconds => TimeSpan.FromMilliseconds(duration),
                    TimeUnit.Seconds => TimeSpan.FromSeconds(duration),
                    TimeUnit.Minutes => TimeSpan.FromMinutes(duration),
                    TimeUnit.Hours => TimeSpan.FromHours(duration),
                    _ => TimeSpan.FromDays(duration)
                };
                return this;
            }
            public Builder SetInputData(Data inputData) { request.Input = inputData; return this; }
            public Builder AddTag(string tag) { request.Tags.Add(tag); return this; }
            public OneTimeWorkRequest Build() => request;
        }
    }

    public abstract class WorkManager : Java.Lang.Object
    {
        sealed class Impl : WorkManager { }
        static readonly WorkManager instance = new Impl();

        public static WorkManager GetInstance(Context context) => instance;
        public static WorkManager Instance => instance;

        public IOperation Enqueue(WorkRequest request)
        {
            // Nothing runs here until the Host runs the queue; WorkManager runs the work by itself
            // once the delay has passed.
            Host.Enqueue(new QueuedWork
            {
                WorkerType = request.WorkerType,
                InputData = request.Input,
                Tags = request.Tags.ToArray(),
                InitialDelay = request.Delay,
                EnqueuedAt = DateTime.Now
            });
            return Operation.Success;
        }

        public IOperation CancelAllWork()
        {
            // This only empties the queue; in AndroidX it also stops work that is already running.
            lock (Host.QueuedWork)
            {
                Host.QueuedWork.Clear();
            }
            return Operation.Success;
        }

    }
}
