// Stand-in for Android's layout inflater engine: builds view trees from the app's layout XML (embedded as Resources/layout/<Name>.xml), ids from the app's generated Resource class.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Android.Standin
{
    // The attributes of one layout element, handed to a view's (Context, IAttributeSet) constructor.
    internal sealed class XmlAttributeSet : Java.Lang.Object, IAttributeSet
    {
        readonly List<XAttribute> attributes;
        internal XmlAttributeSet(XElement element) { attributes = element.Attributes().Where(a => !a.IsNamespaceDeclaration).ToList(); }
        public int AttributeCount => attributes.Count;
        public string GetAttributeName(int index) => attributes[index].Name.LocalName;
        public string GetAttributeValue(int index) => attributes[index].Value;
        public string GetAttributeValue(string namespaceUri, string name) =>
            attributes.FirstOrDefault(a => a.Name.LocalName == name && (namespaceUri == null || a.Name.NamespaceName == namespaceUri))?.Value;
    }

    internal static class LayoutBuilder
    {
        const string AndroidNs = "http://schemas.android.com/apk/res/android";
        static readonly ConcurrentDictionary<string, Type> types = new ConcurrentDictionary<string, Type>(StringComparer.OrdinalIgnoreCase);

        internal static View Inflate(Context context, int layoutId, ViewGroup root, bool attach)
        {
            var name = Host.LayoutName(layoutId) ?? throw new InflateException("Resource ID #0x" + layoutId.ToString("x") + " is not a layout", null);
            var xml = Host.OpenAppResource("Resources/layout/" + name + ".xml")
                ?? throw new InflateException("No layout XML for Resource.Layout." + name + " (embedded resource Resources/layout/" + name + ".xml)", null);
            XElement top;
            using (xml)
            {
                top = XDocument.Load(xml).Root;
            }
            if (top.Name.LocalName == "merge")
            {
                if (root == null || !attach)
                {
                    throw new InflateException("<merge /> can be used only with a valid ViewGroup root and attachToRoot=true", null);
                }
                AddChildren(context, top, root, name);
                return root;
            }
            var view = Create(context, top, name);
            if (root != null)
            {
                var lp = root.GenerateLayoutParams(Dimension(top, "layout_width"), Dimension(top, "layout_height"));
                if (attach)
                {
                    root.AddView(view, lp);
                    return root;
                }
                view.LayoutParameters = lp;
            }
            return view;
        }

        static void AddChildren(Context context, XElement element, ViewGroup parent, string layout)
        {
            foreach (var child in element.Elements())
            {
                if (child.Name.LocalName == "include")
                {
                    var included = Attr(child, "layout");
                    var id = Host.ResourceId("layout", included?.Substring(included.IndexOf('/') + 1));
                    var v = Inflate(context, id, parent, false);
                    var own = Attr(child, "id");
                    if (own != null)
                    {
                        v.Id = IdOf(own);
                    }
                    // The included view is added with the parent's default layout params;
                    // layout_width and layout_height written on the include tag are not applied,
                    // whereas Android lets them override the included root's.
                    parent.AddView(v);
                    continue;
                }
                var view = Create(context, child, layout);
                parent.AddView(view, parent.GenerateLayoutParams(Dimension(child, "layout_width"), Dimension(child, "layout_height")));
            }
        }

        static View Create(Context context, XElement element, string layout)
        {
            var tag = element.Name.LocalName == "view" ? element.Attribute("class")?.Value ?? "View" : element.Name.LocalName;
            // A tag that names no known view type falls back to FrameLayout (if it has children)
            // or View here; Android's inflater throws an InflateException for a class it cannot
            // find.
            var type = ResolveType(tag) ?? (element.HasElements ? typeof(FrameLayout) : typeof(View));
            View view;
            try
            {
                var attrs = new XmlAttributeSet(element);
                var ctor = type.GetConstructor(new[] { typeof(Context), typeof(IAttributeSet) });
                view = ctor != null
                    ? (View)ctor.Invoke(new object[] { context, attrs })
                    : (View)Activator.CreateInstance(type, context);
            }
            catch (TargetInvocationException e)
            {
                throw new InflateException("Binary XML file " + layout + ": Error inflating class " + tag, e.InnerException);
            }
            Apply(view, element);
            if (view is ViewGroup group)
            {
                AddChildren(context, element, group, layout);
            }
            view.FinishInflate();
            return view;
        }

        /// <summary>
        /// Only the attributes below are applied, after construction; any other attribute has
        /// effect only if the view's own constructor reads it from the attribute set.
        /// </summary>
        static void Apply(View view, XElement element)
        {
            var id = Attr(element, "id");
            if (id != null)
            {
                view.Id = IdOf(id);
            }
            var tag = Attr(element, "tag");
            if (tag != null)
            {
                view.Tag = tag;
            }
            switch (Attr(element, "visibility"))
            {
                case "invisible": view.Visibility = ViewStates.Invisible; break;
                case "gone": view.Visibility = ViewStates.Gone; break;
            }
            if (Attr(element, "enabled") == "false")
            {
                view.Enabled = false;
            }
            if (view is TextView tv)
            {
                var text = Attr(element, "text");
                if (text != null)
                {
                    tv.Text = text;
                }
                tv.Hint = Attr(element, "hint") ?? tv.Hint;
            }
            if (view is CompoundButton cb && Attr(element, "checked") == "true")
            {
                cb.Checked = true;
            }
            if (view is LinearLayout ll && Attr(element, "orientation") is string o)
            {
                ll.Orientation = o == "vertical" ? Orientation.Vertical : Orientation.Horizontal;
            }
            if (view is ImageView iv && Attr(element, "src") is string src && src.StartsWith("@drawable/"))
            {
                iv.SetImageResource(Host.ResourceId("drawable", src.Substring(10)));
            }
        }

        static string Attr(XElement element, string name) =>
            element.Attributes().FirstOrDefault(a => a.Name.LocalName == name && (a.Name.NamespaceName == AndroidNs || a.Name.NamespaceName == ""))?.Value;

        static int IdOf(string value) => Host.IdOf(value.Substring(value.IndexOf('/') + 1), true);

        static int Dimension(XElement element, string name)
        {
            var v = Attr(element, name);
            // A missing layout_width or layout_height gives WrapContent here, where Android throws
            // and asks for the attribute to be supplied.
            if (v == null || v == "wrap_content")
            {
                return ViewGroup.LayoutParams.WrapContent;
            }
            if (v == "match_parent" || v == "fill_parent")
            {
                return ViewGroup.LayoutParams.MatchParent;
            }
            var unit = v.TrimStart('-', '.', '0', '1', '2', '3', '4', '5', '6', '7', '8', '9');
            if (!float.TryParse(v.Substring(0, v.Length - unit.Length), NumberStyles.Float, CultureInfo.InvariantCulture, out var n))
            {
                return ViewGroup.LayoutParams.WrapContent;
            }
            var metrics = Android.Content.Res.Resources.Instance.DisplayMetrics;
            // The size is truncated, while Android rounds to nearest: 3dp at density 2.625 is
            // 7.875, so 7 here against 8 on Android; units other than dp, dip and sp, such as pt
            // or mm, are taken as plain pixels.
            return (int)(unit == "dp" || unit == "dip" ? n * metrics.Density : unit == "sp" ? n * metrics.ScaledDensity : n);
        }

        // A simple tag names a framework view (Android.Widget, Android.Views); a dotted one any view type by full name.
        internal static Type ResolveType(string tag) => types.GetOrAdd(tag, t =>
        {
            if (!t.Contains('.'))
            {
                var own = typeof(View).Assembly;
                return new[] { "Android.Widget.", "Android.Views." }
                    .Select(ns => own.GetType(ns + t)).FirstOrDefault(x => x != null && typeof(View).IsAssignableFrom(x) && !x.IsAbstract);
            }
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic))
            {
                Type[] all;
                try
                {
                    all = asm.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    all = e.Types.Where(x => x != null).ToArray();
                }
                var match = all.FirstOrDefault(x => string.Equals(x.FullName, t, StringComparison.OrdinalIgnoreCase) && typeof(View).IsAssignableFrom(x));
                if (match != null)
                {
                    return match;
                }
            }
            return null;
        });
    }
}
