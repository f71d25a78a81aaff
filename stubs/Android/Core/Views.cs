// Stand-in for Android's Android.Views namespace: the view tree (View, ViewGroup, LayoutParams), its states and
// events, and the LayoutInflater that builds views from the app's Resources/layout XML.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Host;

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

    [Flags]
    public enum GravityFlags { Center = 17 }

    public class View : Java.Lang.Object
    {
        readonly Dictionary<int, Java.Lang.Object> keyedTags = new Dictionary<int, Java.Lang.Object>();

        public View(Context context) { Context = context; }

        public Context Context { get; }
        public int Id { get; set; } = -1;
        public ViewGroup Parent { get; internal set; }
        public ViewStates Visibility { get; set; }
        public bool Enabled { get; set; } = true;
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public event EventHandler Click;

        internal int BackgroundResource { get; private set; }
        internal Color? BackgroundColor { get; private set; }

        /// <summary>Laid-out size in pixels: exact sizes as given, match_parent takes the parent's (the screen's at the root), wrap_content the content's.</summary>
        public int Width => Measure(true);
        public int Height => Measure(false);

        /// <summary>
        /// Android reports a width and height of 0 until a layout pass has run. Here the size comes
        /// from the layout parameters at once, even for a view that was never attached.
        /// </summary>
        int Measure(bool width)
        {
            int size = LayoutParameters == null ? ViewGroup.LayoutParams.MatchParent : (width ? LayoutParameters.Width : LayoutParameters.Height);
            if (size >= 0) return size;
            if (size == ViewGroup.LayoutParams.WrapContent) return WrapSize(width);
            return Parent != null ? (width ? Parent.Width : Parent.Height) : (width ? Device.ScreenWidth : Device.ScreenHeight);
        }

        internal virtual int WrapSize(bool width) => 0;

        /// <summary>
        /// Any key is accepted here, whereas Android throws IllegalArgumentException when the key
        /// is not an application resource id.
        /// </summary>
        public void SetTag(int key, Java.Lang.Object tag) => keyedTags[key] = tag;
        public Java.Lang.Object GetTag(int key) => keyedTags.TryGetValue(key, out var tag) ? tag : null;

        public void SetBackgroundResource(int resid) { BackgroundResource = resid; BackgroundColor = null; }
        public void SetBackgroundColor(Color color) { BackgroundColor = color; BackgroundResource = 0; }

        /// <summary>Raises Click as a touch does; false when nobody listens.</summary>
        public virtual bool PerformClick()
        {
            if (Click == null) return false;
            Click(this, EventArgs.Empty);
            return true;
        }

        public View FindViewById(int id) => FindViewTraversal(id);

        public T FindViewById<T>(int id) where T : View
        {
            var view = FindViewTraversal(id);
            if (view == null || view is T) return (T)view;
            throw new InvalidCastException($"View {Device.ResourceName("id", id)} is a {view.GetType().Name}, not a {typeof(T).Name}.");
        }

        internal virtual View FindViewTraversal(int id) => Id == id ? this : null;

        /// <summary>This view and all views below it, depth first.</summary>
        internal virtual IEnumerable<View> Tree() { yield return this; }

        /// <summary>The state the device console shows for this view.</summary>
        internal virtual IEnumerable<string> Describe()
        {
            if (!Enabled) yield return "disabled";
            if (Visibility != ViewStates.Visible) yield return Visibility.ToString().ToLowerInvariant();
            if (BackgroundResource != 0) yield return "background=" + Device.ResourceName("drawable", BackgroundResource);
        }
    }

    public class ViewGroup : View
    {
        readonly List<View> children = new List<View>();

        public ViewGroup(Context context) : base(context) { }

        public int ChildCount => children.Count;
        public View GetChildAt(int index) => index >= 0 && index < children.Count ? children[index] : null;

        public void AddView(View child) => AddView(child, child.LayoutParameters);

        public void AddView(View child, LayoutParams layoutParams)
        {
            // Android raises this error as an IllegalStateException, while this stub throws
            // InvalidOperationException.
            if (child.Parent != null) throw new InvalidOperationException("The specified child already has a parent. You must call removeView() on the child's parent first.");
            child.LayoutParameters = layoutParams ?? child.LayoutParameters ?? new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
            child.Parent = this;
            children.Add(child);
        }

        public void RemoveView(View child)
        {
            if (children.Remove(child)) child.Parent = null;
        }

        public void RemoveAllViews()
        {
            foreach (var child in children) child.Parent = null;
            children.Clear();
        }

        internal IReadOnlyList<View> Children => children;

        internal override View FindViewTraversal(int id)
        {
            if (Id == id) return this;
            foreach (var child in children)
            {
                var found = child.FindViewTraversal(id);
                if (found != null) return found;
            }
            return null;
        }

        internal override IEnumerable<View> Tree() => new[] { (View)this }.Concat(children.SelectMany(c => c.Tree()));

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height) { Width = width; Height = height; }

            public int Width { get; set; }
            public int Height { get; set; }
        }
    }

    public class LayoutInflater : Java.Lang.Object
    {
        LayoutInflater(Context context) { Context = context; }

        public Context Context { get; }

        /// <summary>
        /// Each call builds a new inflater, where Android returns the one kept as the context's
        /// system service.
        /// </summary>
        public static LayoutInflater From(Context context) => new LayoutInflater(context);
        public static LayoutInflater FromContext(Context context) => new LayoutInflater(context);

        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        /// <summary>Builds the layout's views; attached to root and root returned when attachToRoot, else the new view.</summary>
        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
            => LayoutLoader.Inflate(Context, resource, root, attachToRoot);
    }
}
