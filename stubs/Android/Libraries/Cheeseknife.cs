// Stand-in for Cheeseknife (Com.Lilarcor.Cheeseknife): sets [InjectView(id)] fields and properties to the view with that id (null when absent).
using System;
using System.Reflection;
using Android.App;
using Android.Standin;
using Android.Views;

namespace Com.Lilarcor.Cheeseknife
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public abstract class BaseInjectionAttribute : Attribute
    {
        protected BaseInjectionAttribute(int value) { Value = value; }
        public int Value { get; }
    }

    public class InjectView : BaseInjectionAttribute
    {
        public InjectView(int value) : base(value) { }
    }

    public static class Cheeseknife
    {
        const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        public static void Inject(Activity parent) => Inject(parent, parent.Window.DecorView);

        public static void Inject(object parent, View view)
        {
            Each(parent, (member, type, id) =>
            {
                var found = view?.FindViewById(id);
                if (found != null && !type.IsInstanceOfType(found))
                {
                    found = null;
                }
                return found;
            });
        }

        public static void Reset(object parent) => Each(parent, (member, type, id) => null);

        static void Each(object parent, Func<MemberInfo, Type, int, View> value)
        {
            for (var t = parent.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (var f in t.GetFields(Members | BindingFlags.DeclaredOnly))
                {
                    if (f.GetCustomAttribute<BaseInjectionAttribute>() is BaseInjectionAttribute a)
                    {
                        f.SetValue(parent, value(f, f.FieldType, a.Value));
                    }
                }
                foreach (var p in t.GetProperties(Members | BindingFlags.DeclaredOnly))
                {
                    if (p.CanWrite && p.GetCustomAttribute<BaseInjectionAttribute>() is BaseInjectionAttribute a)
                    {
                        p.SetValue(parent, value(p, p.PropertyType, a.Value));
                    }
                }
            }
        }
    }
}
