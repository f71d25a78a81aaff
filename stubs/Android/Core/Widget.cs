// Stand-in for Android's Android.Widget namespace (text, buttons, images, layouts, spinners, grids, lists, adapters,
// toasts), Android.Webkit.WebView, Android.Support.Design.Widget.TextInputLayout and Android.Support.V7.Widget.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Host;
using Android.Views;

namespace Android.Widget
{
    public class TextView : View
    {
        public TextView(Context context) : base(context) { }

        public string Text { get; set; } = "";
        public string Hint { get; set; }
        public string Error { get; set; }
        internal Color? TextColor { get; private set; }

        public void SetTextColor(Color color) => TextColor = color;
        /// <summary>
        /// The icon argument is ignored and only the message is kept, whereas Android shows the
        /// given drawable beside the error message.
        /// </summary>
        public void SetError(string error, Drawable icon) => Error = error;

        internal override IEnumerable<string> Describe()
        {
            yield return "text=\"" + Text + "\"";
            if (!string.IsNullOrEmpty(Hint)) yield return "hint=\"" + Hint + "\"";
            if (!string.IsNullOrEmpty(Error)) yield return "error=\"" + Error + "\"";
            foreach (var s in base.Describe()) yield return s;
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
    }

    public class CompoundButton : Button
    {
        public CompoundButton(Context context) : base(context) { }

        public bool Checked { get; set; }

        /// <summary>The check mark drawable, tinted by the app.</summary>
        public Drawable ButtonDrawable { get; } = new Drawable();

        public virtual void Toggle() => Checked = !Checked;

        /// <summary>A touch toggles the button first, then raises Click, as Android does.</summary>
        public override bool PerformClick()
        {
            Toggle();
            return base.PerformClick();
        }

        internal override IEnumerable<string> Describe()
        {
            if (Checked) yield return "checked";
            foreach (var s in base.Describe()) yield return s;
        }
    }

    public class RadioButton : CompoundButton
    {
        public RadioButton(Context context) : base(context) { }

        /// <summary>A radio button is only checked by a touch, never unchecked.</summary>
        public override void Toggle() => Checked = true;
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }

        internal int ImageResource { get; private set; }
        internal Bitmap Bitmap { get; private set; }

        public void SetImageResource(int resId) { ImageResource = resId; Bitmap = null; }
        public void SetImageBitmap(Bitmap bm) { Bitmap = bm; ImageResource = 0; }

        /// <summary>
        /// An image set by resource id measures 0 by 0 here because only the id is kept, whereas
        /// Android sizes a wrap_content ImageView by its drawable's own size.
        /// </summary>
        internal override int WrapSize(bool width) => Bitmap == null ? 0 : width ? Bitmap.Width : Bitmap.Height;

        internal override IEnumerable<string> Describe()
        {
            if (Bitmap != null) yield return $"image={Bitmap.Width}x{Bitmap.Height}";
            else if (ImageResource != 0) yield return "image=" + Device.ResourceName("drawable", ImageResource);
            else yield return "no image";
            foreach (var s in base.Describe()) yield return s;
        }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }

        internal GravityFlags Gravity { get; private set; }
        public void SetGravity(GravityFlags gravity) => Gravity = gravity;
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context) { }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }
    }

    /// <summary>A view whose children come from an adapter; the device lays them out after changes, as Android does.</summary>
    public abstract class AdapterView : ViewGroup
    {
        BaseAdapter adapter;

        protected AdapterView(Context context) : base(context) { }

        public BaseAdapter Adapter
        {
            get => adapter;
            set
            {
                if (adapter != null) adapter.DataSetChanged -= OnDataSetChanged;
                adapter = value;
                if (adapter != null) adapter.DataSetChanged += OnDataSetChanged;
                OnAdapterSet();
                Device.RequestLayout();
            }
        }

        public int Count => adapter?.Count ?? 0;
        public Java.Lang.Object GetItemAtPosition(int position) => adapter?.GetItem(position);

        internal virtual void OnAdapterSet() { }
        internal virtual void OnDataSetChanged(object sender, EventArgs e) => Device.RequestLayout();

        /// <summary>Work the device does when it lays the view out; true when it changed something.</summary>
        internal abstract bool LayoutPass();

        internal string ItemText(int position)
        {
            var item = Java.Lang.Object.Unwrap(GetItemAtPosition(position));
            return item?.ToString();
        }

        public class ItemSelectedEventArgs : EventArgs
        {
            public ItemSelectedEventArgs(AdapterView parent, View view, int position, long id) { Parent = parent; View = view; Position = position; Id = id; }
            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id) { Parent = parent; View = view; Position = position; Id = id; }
            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }
    }

    public class Spinner : AdapterView
    {
        int selected = -1;
        int notified = -1;

        public Spinner(Context context) : base(context) { }

        public event EventHandler<ItemSelectedEventArgs> ItemSelected;

        public int SelectedItemPosition => selected;

        public void SetSelection(int position)
        {
            if (position < 0 || position >= Count || position == selected) return;
            selected = position;
            Device.RequestLayout();
        }

        internal override void OnAdapterSet() => selected = Count > 0 ? 0 : -1;

        internal override void OnDataSetChanged(object sender, EventArgs e)
        {
            if (selected >= Count) selected = Count - 1;
            if (selected < 0 && Count > 0) selected = 0;
            base.OnDataSetChanged(sender, e);
        }

        /// <summary>Reports a selection that changed since the last layout (also the first one, position 0).</summary>
        internal override bool LayoutPass()
        {
            if (selected == notified) return false;
            notified = selected;
            if (selected >= 0) ItemSelected?.Invoke(this, new ItemSelectedEventArgs(this, null, selected, Adapter.GetItemId(selected)));
            return true;
        }

        internal override IEnumerable<string> Describe()
        {
            yield return "items=[" + string.Join("|", Enumerable.Range(0, Count).Select(ItemText)) + "]";
            yield return selected < 0 ? "nothing selected" : $"selected={selected} \"{ItemText(selected)}\"";
            foreach (var s in base.Describe()) yield return s;
        }
    }

    /// <summary>GridView and ListView: one child view per adapter item, from the adapter's GetView.</summary>
    public abstract class AbsListView : AdapterView
    {
        bool dirty;

        protected AbsListView(Context context) : base(context) { }

        public event EventHandler<ItemClickEventArgs> ItemClick;

        internal override void OnAdapterSet() { RemoveAllViews(); dirty = true; }

        internal override void OnDataSetChanged(object sender, EventArgs e) { dirty = true; base.OnDataSetChanged(sender, e); }

        /// <summary>Binds every item again; the view an item had before is handed back as convertView.</summary>
        internal override bool LayoutPass()
        {
            if (!dirty) return false;
            dirty = false;
            var old = Children.ToList();
            RemoveAllViews();
            // Every item gets a child view, however many there are, and an item is handed the old
            // view at its own index. Android's list and grid create views only for the rows on
            // screen and recycle them while scrolling, so there a convertView may come from any
            // position.
            for (int i = 0; i < Count; i++)
            {
                var view = Adapter.GetView(i, i < old.Count ? old[i] : null, this);
                if (view == null) continue;
                view.Parent?.RemoveView(view);
                AddView(view);
            }
            return true;
        }

        public bool PerformItemClick(int position)
        {
            if (position < 0 || position >= Count) return false;
            ItemClick?.Invoke(this, new ItemClickEventArgs(this, GetChildAt(position), position, Adapter.GetItemId(position)));
            return ItemClick != null;
        }

        internal override IEnumerable<string> Describe()
        {
            yield return "items=" + Count;
            foreach (var s in base.Describe()) yield return s;
        }
    }

    public class GridView : AbsListView
    {
        public GridView(Context context) : base(context) { }
    }

    public class ListView : AbsListView
    {
        public ListView(Context context) : base(context) { }
    }

    public abstract class BaseAdapter : Java.Lang.Object
    {
        internal event EventHandler DataSetChanged;

        public abstract int Count { get; }
        public abstract Java.Lang.Object GetItem(int position);
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);

        public void NotifyDataSetChanged() => DataSetChanged?.Invoke(this, EventArgs.Empty);
    }

    public abstract class BaseAdapter<T> : BaseAdapter
    {
        public abstract T this[int position] { get; }
    }

    public class ArrayAdapter<T> : BaseAdapter
    {
        readonly Context context;
        readonly int resource;
        readonly List<T> objects;
        int dropDownResource;

        public ArrayAdapter(Context context, int textViewResourceId, IList<T> objects)
        {
            this.context = context;
            resource = dropDownResource = textViewResourceId;
            this.objects = objects.ToList();
        }

        /// <summary>
        /// The layout is only stored, since this stub never builds drop-down views. Android
        /// inflates it for the rows of a spinner's open list.
        /// </summary>
        public void SetDropDownViewResource(int resource) => dropDownResource = resource;

        public override int Count => objects.Count;
        public override Java.Lang.Object GetItem(int position) => Java.Lang.Object.Wrap(objects[position]);
        public override long GetItemId(int position) => position;

        /// <summary>The item's layout (a TextView at its root, or containing one) showing the item's text.</summary>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = convertView ?? LayoutInflater.From(context).Inflate(resource, parent, false);
            // A layout whose root is not a TextView is searched for its first TextView, and one
            // with none comes back unfilled. Android's ArrayAdapter built with this constructor
            // throws IllegalStateException when the layout's root is not a TextView.
            var text = view as TextView ?? view.Tree().OfType<TextView>().FirstOrDefault();
            if (text != null) text.Text = objects[position]?.ToString();
            return view;
        }
    }

    public enum ToastLength { Short = 0, Long = 1 }

    public class Toast : Java.Lang.Object
    {
        readonly Context context;
        readonly string text;

        Toast(Context context, string text) { this.context = context; this.text = text; }

        /// <summary>
        /// The duration is ignored, whereas Android keeps the toast on screen for a shorter or
        /// longer time according to it.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(context, text);

        public void Show() => context.HostDevice.ShowToast(text);
    }
}

namespace Android.Webkit
{
    public class WebView : Android.Views.View
    {
        public WebView(Context context) : base(context) { }

        internal string Data { get; private set; }

        /// <summary>Without "base64" the data is a data: URL's text: it ends at a '#' and its %XX escapes are decoded.</summary>
        public void LoadData(string data, string mimeType, string encoding) => Data = System.Uri.UnescapeDataString(data.Split('#')[0]);

        /// <summary>
        /// Only the data is kept: baseUrl, mimeType, encoding and historyUrl are all ignored.
        /// Android resolves the page's relative links against baseUrl and uses the MIME type and
        /// encoding to read the data.
        /// </summary>
        public void LoadDataWithBaseURL(string baseUrl, string data, string mimeType, string encoding, string historyUrl) => Data = data;

        internal override IEnumerable<string> Describe()
        {
            var text = Data == null ? null : Regex.Replace(Regex.Replace(Data, "<[^>]*>", " "), @"\s+", " ").Trim();
            yield return text == null ? "empty" : "shows=\"" + (text.Length > 120 ? text.Substring(0, 120) + "..." : text) + "\"";
            foreach (var s in base.Describe()) yield return s;
        }
    }
}

namespace Android.Support.Design.Widget
{
    /// <summary>Wraps an EditText and shows an error below it.</summary>
    public class TextInputLayout : Android.Widget.LinearLayout
    {
        string error;
        bool errorEnabled;

        public TextInputLayout(Context context) : base(context) { }

        public string Error
        {
            get => error;
            set { error = value; if (!string.IsNullOrEmpty(value)) errorEnabled = true; }
        }

        /// <summary>Turning errors off removes the shown error.</summary>
        public bool ErrorEnabled
        {
            get => errorEnabled;
            set { errorEnabled = value; if (!value) error = null; }
        }

        internal override IEnumerable<string> Describe()
        {
            if (errorEnabled && !string.IsNullOrEmpty(error)) yield return "error=\"" + error + "\"";
            foreach (var s in base.Describe()) yield return s;
        }
    }
}

namespace Android.Support.V7.Widget
{
    public class AppCompatButton : Android.Widget.Button
    {
        public AppCompatButton(Context context) : base(context) { }
    }
}
