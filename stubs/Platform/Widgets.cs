// Stand-in for the views and widgets of Mono.Android and the Android support libraries that the app uses.
// Each view keeps its state (text, visibility, colours, children, adapter, handlers); Describe gives the
// line the device stand-in prints for it.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using DeviceStandIn;

namespace Android.Util
{
    public enum ComplexUnitType { Px, Dip, Sp }

    public class DisplayMetrics
    {
        public int WidthPixels => DeviceStandIn.Device.Current.ScreenWidth;
    }
}

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

    [Flags]
    public enum GravityFlags { Center = 17 }

    public enum TextAlignment { Inherit, Gravity, TextStart, TextEnd, Center }

    public interface IMenu { }

    public interface IMenuItem
    {
        int ItemId { get; }
    }

    internal class Menu : IMenu
    {
        internal List<(IMenuItem Item, string Title)> Items { get; } = new List<(IMenuItem, string)>();
    }

    internal class MenuItem : IMenuItem
    {
        public int ItemId { get; set; }
    }

    public class MenuInflater
    {
        internal MenuInflater(Context context) { }
        public void Inflate(int menuRes, IMenu menu) => Device.Current.InflateMenu(menuRes, (Menu)menu);
    }

    public class LayoutInflater
    {
        readonly Context context;

        LayoutInflater(Context context)
        {
            this.context = context;
        }

        public static LayoutInflater From(Context context) => new LayoutInflater(context);
        /// <summary>
        /// The root and attachToRoot are ignored, so the view always comes back unattached; Android
        /// adds it to a non-null root when attachToRoot is true.
        /// </summary>
        public View Inflate(int resource, ViewGroup root, bool attachToRoot) => Device.Current.Inflate(resource, context);
    }

    public class View
    {
        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }
        public int Id { get; set; }
        public ViewStates Visibility { get; set; }
        /// <summary>
        /// Every view starts clickable here; on Android a plain View or TextView starts not
        /// clickable, and only some widgets, such as Button, start clickable.
        /// </summary>
        public bool Clickable { get; set; } = true;
        public bool Enabled { get; set; } = true;
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public TextAlignment TextAlignment { get; set; }
        internal Color? Background { get; private set; }
        EventHandler click;

        /// <summary>Attaching a handler makes the view clickable, as SetOnClickListener does.</summary>
        public event EventHandler Click
        {
            add
            {
                click += value;
                Clickable = true;
            }
            remove => click -= value;
        }

        public T FindViewById<T>(int id) where T : View => (T)Find(id);
        public void SetBackgroundColor(Color color) => Background = color;
        /// <summary>
        /// Background resources and padding are dropped; only a background colour is recorded, for
        /// Describe.
        /// </summary>
        public void SetBackgroundResource(int resid) { }
        public void SetPadding(int left, int top, int right, int bottom) { }

        /// <summary>Runs the click handlers; a view that is not clickable ignores the tap.</summary>
        public bool PerformClick()
        {
            // Android's performClick calls the listener whatever Clickable is and returns whether
            // a listener ran; here a view that is not clickable skips its handlers, and the result
            // is Clickable even when no handler is attached.
            if (Clickable)
                click?.Invoke(this, EventArgs.Empty);
            return Clickable;
        }

        internal virtual View Find(int id) => Id == id ? this : null;
        internal virtual IEnumerable<View> Children => Enumerable.Empty<View>();

        /// <summary>Fills the view from its adapter; the device calls it before it looks or taps.</summary>
        internal virtual void Populate() { }

        internal virtual string Describe() =>
            (Background == null ? "" : $" background={Background}") + (Clickable ? "" : " not-clickable") + (Enabled ? "" : " disabled");
    }

    public class ViewGroup : View
    {
        readonly List<View> children = new List<View>();

        public ViewGroup(Context context) : base(context) { }

        internal override IEnumerable<View> Children => children;

        public void AddView(View child) => children.Add(child);
        public void RemoveAllViews() => children.Clear();
        internal override View Find(int id) => base.Find(id) ?? children.Select(c => c.Find(id)).FirstOrDefault(v => v != null);

        public class LayoutParams
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; set; }
            public int Height { get; set; }
        }
    }
}

namespace Android.Text
{
    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(string text)
        {
            Text = text;
        }

        public string Text { get; }
    }
}

namespace Android.Widget
{
    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }

        public new class LayoutParams : ViewGroup.LayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            public void SetMargins(int left, int top, int right, int bottom) { }
        }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context) { }
    }

    public class TextView : View
    {
        string text = "";
        Color? textColor;

        public TextView(Context context) : base(context) { }

        public event EventHandler<Android.Text.TextChangedEventArgs> TextChanged;
        public GravityFlags Gravity { get; set; }

        public string Text
        {
            get => text;
            set
            {
                text = value ?? "";
                TextChanged?.Invoke(this, new Android.Text.TextChangedEventArgs(text));
            }
        }

        public void SetTextColor(Color color) => textColor = color;
        /// <summary>
        /// The text size is dropped and does not show in Describe.
        /// </summary>
        public void SetTextSize(Android.Util.ComplexUnitType unit, float size) { }
        internal override string Describe() => $" \"{text}\"" + (textColor == null ? "" : $" color={textColor}") + base.Describe();
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }
    }

    public class MultiAutoCompleteTextView : EditText
    {
        public MultiAutoCompleteTextView(Context context) : base(context) { }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }

        internal string Shows { get; set; }
        internal ScaleType Scale { get; private set; }

        public void SetImageResource(int resId) => Shows = Device.Current.ResourceName("Drawable", resId);
        public void SetScaleType(ScaleType scaleType) => Scale = scaleType;

        internal override string Describe() =>
            $" [{Shows}]" + (Scale == null ? "" : $" {Scale}") + (LayoutParameters == null ? "" : $" {LayoutParameters.Width}x{LayoutParameters.Height}") + base.Describe();

        public class ScaleType
        {
            readonly string name;

            ScaleType(string name)
            {
                this.name = name;
            }

            public static ScaleType Center { get; } = new ScaleType("Center");
            public static ScaleType FitCenter { get; } = new ScaleType("FitCenter");
            public override string ToString() => name;
        }
    }

    public abstract class BaseAdapter : Java.Lang.Object
    {
        internal event Action Changed;

        public abstract int Count { get; }
        public abstract Java.Lang.Object GetItem(int position);
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);
        public void NotifyDataSetChanged() => Changed?.Invoke();
    }

    public class ArrayAdapter<T> : BaseAdapter
    {
        readonly Context context;
        readonly IList<T> objects;

        /// <summary>
        /// The resource id is ignored; GetView builds a plain TextView from ToString and disregards
        /// convertView, where Android's ArrayAdapter inflates the given layout.
        /// </summary>
        public ArrayAdapter(Context context, int textViewResourceId, IList<T> objects)
        {
            this.context = context;
            this.objects = objects;
        }

        public override int Count => objects.Count;
        public override Java.Lang.Object GetItem(int position) => new Java.Lang.String(objects[position].ToString());
        public override long GetItemId(int position) => position;
        public override View GetView(int position, View convertView, ViewGroup parent) => new TextView(context) { Text = objects[position].ToString() };
        public void SetDropDownViewResource(int resource) { }
    }

    /// <summary>A view whose children come from a BaseAdapter, rebuilt when the adapter changes.</summary>
    public abstract class AdapterView : ViewGroup
    {
        BaseAdapter adapter;
        bool changed;

        protected AdapterView(Context context) : base(context) { }

        public BaseAdapter Adapter
        {
            get => adapter;
            set
            {
                adapter = value;
                adapter.Changed += () => changed = true;
                changed = true;
            }
        }

        internal override void Populate()
        {
            if (!changed)
                return;
            changed = false;
            var old = Children.ToList();
            RemoveAllViews();
            for (var i = 0; i < adapter.Count; i++)
                AddView(adapter.GetView(i, old.ElementAtOrDefault(i), this));
            OnPopulated();
        }

        internal virtual void OnPopulated() { }

        public class ItemSelectedEventArgs : EventArgs
        {
            /// <summary>
            /// Only the position is kept; the parent, view and id are dropped.
            /// </summary>
            public ItemSelectedEventArgs(AdapterView parent, View view, int position, long id)
            {
                Position = position;
            }

            public int Position { get; }
        }
    }

    public class Spinner : AdapterView
    {
        int selected;

        public Spinner(Context context) : base(context) { }

        public event EventHandler<ItemSelectedEventArgs> ItemSelected;
        public Java.Lang.Object SelectedItem => Adapter.GetItem(selected);

        /// <summary>Selects the item and reports it, as Android does after the user picks it.</summary>
        public void SetSelection(int position)
        {
            // Each call fires ItemSelected at once, even for the position already selected;
            // Android posts the callback and skips it when the selection does not change.
            selected = position;
            ItemSelected?.Invoke(this, new ItemSelectedEventArgs(this, null, position, position));
        }

        /// <summary>A new adapter's first item is reported as selected.</summary>
        internal override void OnPopulated()
        {
            if (Adapter.Count > 0)
                SetSelection(Math.Min(selected, Adapter.Count - 1));
        }

        internal override string Describe() => $" selected={selected}" + base.Describe();
    }

    public class AbsListView : AdapterView
    {
        public AbsListView(Context context) : base(context) { }

        public new class LayoutParams : ViewGroup.LayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
        }
    }

    public class GridView : AbsListView
    {
        int columns;

        public GridView(Context context) : base(context) { }

        public void SetNumColumns(int numColumns) => columns = numColumns;
        /// <summary>
        /// Spacing and gravity are ignored; only the column count is recorded.
        /// </summary>
        public void SetVerticalSpacing(int verticalSpacing) { }
        public void SetHorizontalSpacing(int horizontalSpacing) { }
        public void SetGravity(GravityFlags gravity) { }
        internal override string Describe() => $" columns={columns} height={LayoutParameters?.Height}" + base.Describe();
    }
}

namespace Android.Support.V4.Widget
{
    public class SwipeRefreshLayout : ViewGroup
    {
        public SwipeRefreshLayout(Context context) : base(context) { }

        public event EventHandler Refresh;
        public bool Refreshing { get; set; }

        /// <summary>The user's swipe: starts a refresh unless the layout is disabled.</summary>
        internal void Pull()
        {
            if (!Enabled)
                return;
            Refreshing = true;
            Refresh?.Invoke(this, EventArgs.Empty);
        }

        internal override string Describe() => (Refreshing ? " refreshing" : "") + base.Describe();
    }
}

namespace Android.Support.V7.Widget
{
    public class Toolbar : ViewGroup
    {
        public Toolbar(Context context) : base(context) { }
    }

    public class LinearLayoutManager : RecyclerView.LayoutManager
    {
        public LinearLayoutManager(Context context) { }
    }

    public class RecyclerView : ViewGroup
    {
        Adapter adapter;
        bool changed;

        public RecyclerView(Context context) : base(context) { }

        public event EventHandler<ChildViewAttachedToWindowEventArgs> ChildViewAttachedToWindow;

        /// <summary>
        /// The layout manager is ignored; rows are always laid out in a single list of children.
        /// </summary>
        public void SetLayoutManager(LayoutManager layout) { }

        public void SetAdapter(Adapter adapter)
        {
            this.adapter = adapter;
            adapter.Changed += () => changed = true;
            changed = true;
        }

        public int GetChildAdapterPosition(View child) => Children.ToList().IndexOf(child);

        /// <summary>Lays out one row a position, each bound by the adapter and then attached.</summary>
        internal override void Populate()
        {
            if (!changed)
                return;
            changed = false;
            RemoveAllViews();
            for (var i = 0; i < adapter.ItemCount; i++)
            {
                // Each pass creates a fresh holder with view type 0 for every row, with no
                // recycling and no call for a view type, unlike RecyclerView, which reuses holders
                // and asks the adapter for each row's type.
                var holder = adapter.OnCreateViewHolder(this, 0);
                adapter.OnBindViewHolder(holder, i);
                AddView(holder.ItemView);
                ChildViewAttachedToWindow?.Invoke(this, new ChildViewAttachedToWindowEventArgs(holder.ItemView));
            }
        }

        public class ChildViewAttachedToWindowEventArgs : EventArgs
        {
            public ChildViewAttachedToWindowEventArgs(View view)
            {
                View = view;
            }

            public View View { get; }
        }

        public abstract class LayoutManager { }

        public abstract class Adapter
        {
            internal event Action Changed;

            public abstract int ItemCount { get; }
            public abstract void OnBindViewHolder(ViewHolder holder, int position);
            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);
            public void NotifyDataSetChanged() => Changed?.Invoke();
        }

        public abstract class ViewHolder
        {
            protected ViewHolder(View itemView)
            {
                ItemView = itemView;
            }

            public View ItemView { get; }
        }
    }
}
