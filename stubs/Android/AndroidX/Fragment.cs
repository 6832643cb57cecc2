// Stand-in for AndroidX.Fragment (Xamarin.AndroidX.Fragment): fragments, the fragment manager with transactions and back stack, running the fragment lifecycle on the UI thread.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Standin;
using Android.Views;
using AndroidX.ViewPager.Widget;

namespace AndroidX.Fragment.App
{
    public class Fragment : Java.Lang.Object
    {
        FragmentManager childManager;

        public Fragment() { }
        protected Fragment(IntPtr javaReference, JniHandleOwnership transfer) { }

        internal FragmentManager Manager;
        // 0 = none, 1 = created, 2 = view and activity created, 3 = started, 4 = resumed.
        internal int State;
        internal int ContainerId;
        internal ViewGroup ContainerView;

        public FragmentActivity Activity => Manager?.HostActivity;
        public Context Context => Activity;
        public View View { get; private set; }
        public string Tag { get; internal set; }
        public Bundle Arguments { get; set; }
        public int Id => ContainerId;
        public bool IsAdded => Manager != null;
        public bool IsHidden { get; internal set; }
        public bool IsVisible => IsAdded && !IsHidden && View != null && View.Visibility == ViewStates.Visible;
        public bool IsRemoving { get; internal set; }
        public FragmentManager FragmentManager => Manager;
        public FragmentManager ChildFragmentManager => childManager ??= new FragmentManager(null, this);
        public LayoutInflater LayoutInflater => LayoutInflater.From(Activity);
        public Android.Content.Res.Resources Resources => Android.Content.Res.Resources.System;

        public virtual void OnAttach(Context context) { }
        public virtual void OnCreate(Bundle savedInstanceState) { }
        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
        public virtual void OnViewCreated(View view, Bundle savedInstanceState) { }
        public virtual void OnActivityCreated(Bundle savedInstanceState) { }
        public virtual void OnStart() { }
        public virtual void OnResume() { }
        public virtual void OnPause() { }
        public virtual void OnStop() { }
        public virtual void OnDestroyView() { }
        public virtual void OnDestroy() { }
        public virtual void OnDetach() { }
        public virtual void OnHiddenChanged(bool hidden) { }
        public virtual void OnSaveInstanceState(Bundle outState) { }

        public virtual void OnActivityResult(int requestCode, int resultCode, Intent data) => OnActivityResult(requestCode, (Result)resultCode, data);
        public virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults) { }

        public void StartActivity(Intent intent) => Host.Start(intent, Activity, this, -1, false);
        public void StartActivityForResult(Intent intent, int requestCode) => Host.Start(intent, Activity, this, requestCode, true);
        public void RequestPermissions(string[] permissions, int requestCode) => Host.RequestPermissions(Activity, this, permissions, requestCode);
        internal void MoveToState(int target)
        {
            while (State < target)
            {
                switch (State)
                {
                    case 0:
                        OnAttach(Activity);
                        OnCreate(null);
                        State = 1;
                        break;
                    case 1:
                        ContainerView ??= ContainerId == 0 ? null : Manager.FindContainer(ContainerId);
                        View = OnCreateView(LayoutInflater.From(Activity), ContainerView, null);
                        if (View != null)
                        {
                            if (View.Parent == null)
                            {
                                ContainerView?.AddView(View);
                            }
                            if (IsHidden)
                            {
                                View.Visibility = ViewStates.Gone;
                            }
                            OnViewCreated(View, null);
                        }
                        OnActivityCreated(null);
                        State = 2;
                        break;
                    case 2:
                        OnStart();
                        State = 3;
                        break;
                    default:
                        OnResume();
                        State = 4;
                        break;
                }
                childManager?.DispatchState(State);
            }
            while (State > target)
            {
                childManager?.DispatchState(State - 1);
                switch (State)
                {
                    case 4:
                        OnPause();
                        State = 3;
                        break;
                    case 3:
                        OnStop();
                        State = 2;
                        break;
                    case 2:
                        OnDestroyView();
                        (View?.Parent as ViewGroup)?.RemoveView(View);
                        View = null;
                        State = 1;
                        break;
                    default:
                        OnDestroy();
                        OnDetach();
                        State = 0;
                        break;
                }
            }
        }
    }

    public class ListFragment : Fragment { }

    public class FragmentActivity : AndroidX.Activity.ComponentActivity
    {
        FragmentManager manager;

        public FragmentActivity() { }
        protected FragmentActivity(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public FragmentManager SupportFragmentManager => manager ??= new FragmentManager(this, null);

        public override void OnBackPressed()
        {
            if (SupportFragmentManager.BackStackEntryCount > 0)
            {
                SupportFragmentManager.PopBackStackImmediate();
            }
            else
            {
                base.OnBackPressed();
            }
        }

        internal override void DispatchFragmentState(int state) => SupportFragmentManager.DispatchState(state switch { 1 => 2, 2 => 3, 3 => 4, _ => 0 });
    }

    public class FragmentManager : Java.Lang.Object
    {
        readonly FragmentActivity activity;
        readonly List<Fragment> added = new List<Fragment>();
        readonly List<FragmentTransaction> backStack = new List<FragmentTransaction>();
        readonly List<FragmentTransaction> pending = new List<FragmentTransaction>();
        int maxState;
        int nextId;

        internal FragmentManager(FragmentActivity activity, Fragment parent)
        {
            this.activity = activity;
            Parent = parent;
        }

        internal Fragment Parent { get; }
        internal FragmentActivity HostActivity => activity ?? Parent?.Activity;

        public IList<Fragment> Fragments => added.ToList();
        public int BackStackEntryCount => backStack.Count;
        public event EventHandler BackStackChanged;

        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);
        public Fragment FindFragmentByTag(string tag) => added.LastOrDefault(f => f.Tag == tag);
        public IBackStackEntry GetBackStackEntryAt(int index) => backStack[index];

        public bool ExecutePendingTransactions()
        {
            var any = false;
            while (pending.Count > 0)
            {
                var t = pending[0];
                pending.RemoveAt(0);
                Run(t);
                any = true;
            }
            return any;
        }

        public void PopBackStack() => Host.Post(() => PopBackStackImmediate());
        public void PopBackStack(string name, int flags) => Host.Post(() => PopBackStackImmediate(name, flags));

        public bool PopBackStackImmediate()
        {
            ExecutePendingTransactions();
            if (backStack.Count == 0)
            {
                return false;
            }
            Pop();
            return true;
        }

        // Pops down to the entry with that name (and it too with flags & 1 = POP_BACK_STACK_INCLUSIVE).
        public bool PopBackStackImmediate(string name, int flags)
        {
            ExecutePendingTransactions();
            var i = name == null ? backStack.Count - 1 : backStack.FindLastIndex(t => t.Name == name);
            if (i < 0)
            {
                return false;
            }
            var keep = (flags & 1) != 0 ? i : i + 1;
            while (backStack.Count > keep)
            {
                Pop();
            }
            return true;
        }

        void Pop()
        {
            var t = backStack[backStack.Count - 1];
            backStack.RemoveAt(backStack.Count - 1);
            t.Revert();
            BackStackChanged?.Invoke(this, EventArgs.Empty);
        }

        internal int Enqueue(FragmentTransaction t)
        {
            pending.Add(t);
            Host.Post(() => ExecutePendingTransactions());
            return t.ToBackStack ? nextId++ : -1;
        }

        void Run(FragmentTransaction t)
        {
            t.Execute();
            if (t.ToBackStack)
            {
                backStack.Add(t);
                BackStackChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        internal void AddFragment(Fragment f, int containerId, ViewGroup container, string tag)
        {
            if (added.Contains(f))
            {
                return;
            }
            f.Manager = this;
            f.ContainerId = containerId;
            f.ContainerView = container;
            f.Tag = tag ?? f.Tag;
            f.IsRemoving = false;
            added.Add(f);
            f.MoveToState(maxState);
        }

        internal void RemoveFragment(Fragment f)
        {
            if (!added.Remove(f))
            {
                return;
            }
            f.IsRemoving = true;
            f.MoveToState(0);
            f.Manager = null;
            f.ContainerView = null;
        }

        internal void SetHidden(Fragment f, bool hidden)
        {
            if (f.IsHidden == hidden)
            {
                return;
            }
            f.IsHidden = hidden;
            if (f.View != null)
            {
                f.View.Visibility = hidden ? ViewStates.Gone : ViewStates.Visible;
            }
            f.OnHiddenChanged(hidden);
        }

        internal IEnumerable<Fragment> InContainer(int containerId) => added.Where(f => f.ContainerId == containerId).ToList();

        internal ViewGroup FindContainer(int id)
        {
            var root = activity != null ? activity.Window.DecorView : Parent?.View;
            return root?.FindViewById(id) as ViewGroup
                ?? throw new Java.Lang.IllegalStateException("No view found for id 0x" + id.ToString("x") + " (" + Host.IdName(id) + ") for fragment");
        }

        internal void DispatchState(int state)
        {
            maxState = state;
            foreach (var f in added.ToArray())
            {
                f.MoveToState(state);
            }
        }

        public interface IBackStackEntry : IJavaObject
        {
            string Name { get; }
            int Id { get; }
        }
    }

    public class FragmentTransaction : Java.Lang.Object, FragmentManager.IBackStackEntry
    {
        enum Cmd { Add, Remove, Replace, Show, Hide }

        sealed class Op
        {
            public Cmd Cmd;
            public Fragment Fragment;
            public int ContainerId;
            public string Tag;
            public List<Fragment> Replaced = new List<Fragment>();
        }

        readonly FragmentManager manager;
        readonly List<Op> ops = new List<Op>();

        internal FragmentTransaction(FragmentManager manager) { this.manager = manager; }

        internal bool ToBackStack;
        public string Name { get; private set; }
        public int Id { get; private set; } = -1;

        FragmentTransaction Do(Cmd cmd, Fragment f, int containerId = 0, string tag = null)
        {
            ops.Add(new Op { Cmd = cmd, Fragment = f, ContainerId = containerId, Tag = tag });
            return this;
        }

        public FragmentTransaction Add(int containerViewId, Fragment fragment) => Do(Cmd.Add, fragment, containerViewId);
        public FragmentTransaction Add(int containerViewId, Fragment fragment, string tag) => Do(Cmd.Add, fragment, containerViewId, tag);
        public FragmentTransaction Add(Fragment fragment, string tag) => Do(Cmd.Add, fragment, 0, tag);
        public FragmentTransaction Replace(int containerViewId, Fragment fragment) => Do(Cmd.Replace, fragment, containerViewId);
        public FragmentTransaction Replace(int containerViewId, Fragment fragment, string tag) => Do(Cmd.Replace, fragment, containerViewId, tag);
        public FragmentTransaction Remove(Fragment fragment) => Do(Cmd.Remove, fragment);
        public FragmentTransaction Show(Fragment fragment) => Do(Cmd.Show, fragment);
        public FragmentTransaction Hide(Fragment fragment) => Do(Cmd.Hide, fragment);
        public FragmentTransaction SetCustomAnimations(int enter, int exit) => this;
        public FragmentTransaction SetCustomAnimations(int enter, int exit, int popEnter, int popExit) => this;

        public FragmentTransaction AddToBackStack(string name)
        {
            ToBackStack = true;
            Name = name;
            return this;
        }

        public int Commit() => Id = manager.Enqueue(this);
        public int CommitAllowingStateLoss() => Commit();

        internal void Execute()
        {
            foreach (var op in ops)
            {
                switch (op.Cmd)
                {
                    case Cmd.Add:
                        manager.AddFragment(op.Fragment, op.ContainerId, null, op.Tag);
                        break;
                    case Cmd.Replace:
                        op.Replaced.Clear();
                        foreach (var old in manager.InContainer(op.ContainerId))
                        {
                            op.Replaced.Add(old);
                            manager.RemoveFragment(old);
                        }
                        manager.AddFragment(op.Fragment, op.ContainerId, null, op.Tag);
                        break;
                    case Cmd.Remove:
                        manager.RemoveFragment(op.Fragment);
                        break;
                    case Cmd.Show:
                        manager.SetHidden(op.Fragment, false);
                        break;
                    case Cmd.Hide:
                        manager.SetHidden(op.Fragment, true);
                        break;
                }
            }
        }

        internal void Revert()
        {
            for (var i = ops.Count - 1; i >= 0; i--)
            {
                var op = ops[i];
                switch (op.Cmd)
                {
                    case Cmd.Add:
                        manager.RemoveFragment(op.Fragment);
                        break;
                    case Cmd.Replace:
                        manager.RemoveFragment(op.Fragment);
                        foreach (var old in op.Replaced)
                        {
                            manager.AddFragment(old, op.ContainerId, null, old.Tag);
                        }
                        break;
                    case Cmd.Remove:
                        manager.AddFragment(op.Fragment, op.Fragment.ContainerId, null, op.Fragment.Tag);
                        break;
                    case Cmd.Show:
                        manager.SetHidden(op.Fragment, true);
                        break;
                    case Cmd.Hide:
                        manager.SetHidden(op.Fragment, false);
                        break;
                }
            }
        }
    }

    public abstract class FragmentStatePagerAdapter : PagerAdapter
    {
        readonly FragmentManager manager;

        protected FragmentStatePagerAdapter(FragmentManager fm) { manager = fm; }
        protected FragmentStatePagerAdapter(FragmentManager fm, int behavior) { manager = fm; }

        public abstract Fragment GetItem(int position);

        public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
        {
            var f = GetItem(position);
            manager.AddFragment(f, container.Id, container, null);
            return f;
        }

        public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object) => manager.RemoveFragment((Fragment)@object);

        public override bool IsViewFromObject(View view, Java.Lang.Object @object) => ((Fragment)@object).View == view;
    }

}

namespace AndroidX.Core.App
{
    public class ComponentActivity : Android.App.Activity
    {
        public ComponentActivity() { }
        protected ComponentActivity(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }
}

namespace AndroidX.Activity
{
    public class ComponentActivity : AndroidX.Core.App.ComponentActivity
    {
        public ComponentActivity() { }
        protected ComponentActivity(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }
}
