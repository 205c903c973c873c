// Stands in for Android.Widget and Android.Text of Mono.Android: the widgets the app's native views use, list views
// that realise their adapters' rows, a video view that plays by the clock, remote views and toasts (printed).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Media;
using Android.StandIn;
using Android.Util;
using Android.Views;

namespace Android.Text
{
    public static class TextUtils
    {
        public enum TruncateAt { Start = 0, Middle = 1, End = 2, Marquee = 3 }
        public static bool IsEmpty(string str) => string.IsNullOrEmpty(str);
    }
}

namespace Android.Views
{
    [Flags]
    public enum GravityFlags { NoGravity = 0, Left = 3, Right = 5, Top = 48, Bottom = 80, CenterVertical = 16, CenterHorizontal = 1, Center = 17, FillHorizontal = 7, Start = 8388611, End = 8388613 }
}

namespace Android.Widget
{
    public enum Orientation { Horizontal = 0, Vertical = 1 }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }
        public ImageView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        /// <summary>
        /// The style attribute here, and the style resource in the next constructor, are ignored in
        /// this stub, unlike Android, which applies the style's defaults to the view.
        /// </summary>
        public ImageView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs) { }
        public ImageView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs) { }
        protected ImageView(IntPtr javaReference, Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public Drawable Drawable { get; private set; }
        public ScaleType ScaleType { get; private set; } = ScaleType.FitCenter;

        public virtual void SetImageBitmap(Bitmap bm) => SetImageDrawable(bm == null ? null : new BitmapDrawable(Resources, bm));
        public virtual void SetImageDrawable(Drawable drawable) { Drawable = drawable; Invalidate(); }
        public virtual void SetImageResource(int resId) => SetImageDrawable(resId == 0 ? null : Resources.GetDrawable(resId));
        public void SetScaleType(ScaleType scaleType) => ScaleType = scaleType;
    }

    public enum ScaleType { Matrix = 0, FitXy = 1, FitStart = 2, FitCenter = 3, FitEnd = 4, Center = 5, CenterCrop = 6, CenterInside = 7 }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context) { Clickable = true; }
        public ImageButton(Context context, IAttributeSet attrs) : base(context, attrs) { Clickable = true; }
    }

    public class TextView : View
    {
        public TextView(Context context) : base(context) { }
        public TextView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public TextView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs) { }
        protected TextView(IntPtr javaReference, Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public string Text { get; set; } = "";
        public Color CurrentTextColor { get; private set; } = Color.Black;
        public PaintFlags PaintFlags { get; set; } = PaintFlags.AntiAlias;
        public Text.TextUtils.TruncateAt Ellipsize { get; set; }
        public int MaxLines { get; private set; } = int.MaxValue;
        public int MinWidth { get; private set; }
        public float TextSize { get; set; } = 14 * Device.Density;
        public GravityFlags Gravity { get; set; }

        public void SetText(string text, BufferType type = BufferType.Normal) => Text = text ?? "";
        public void SetTextColor(Color color) => CurrentTextColor = color;
        public void SetMaxLines(int maxLines) => MaxLines = maxLines;
        public void SetMinWidth(int minPixels) => MinWidth = minPixels;
        public void SetTextSize(ComplexUnitType unit, float size) => TextSize = TypedValue.ApplyDimension(unit, size, Resources.DisplayMetrics);

        public enum BufferType { Normal = 0, Spannable = 1, Editable = 2 }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }
        public EditText(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { Clickable = true; }
        public Button(Context context, IAttributeSet attrs) : base(context, attrs) { Clickable = true; }
    }

    public class CompoundButton : Button
    {
        public CompoundButton(Context context) : base(context) { }
        public CompoundButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
        bool _checked;
        public bool Checked { get => _checked; set { if (_checked == value) return; _checked = value; CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value)); } }
        public void Toggle() => Checked = !Checked;
        public override bool PerformClick() { Toggle(); return base.PerformClick(); }
        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked) { IsChecked = isChecked; }
            public bool IsChecked { get; }
        }
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context) : base(context) { }
        public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public int Max { get; set; } = 100;
        /// <summary>
        /// Progress is stored as given in this stub, unlike Android's ProgressBar, which clamps it
        /// to the range 0 to Max; so 150 with Max 100 reads back as 150 here.
        /// </summary>
        public int Progress { get; set; }
        public bool Indeterminate { get; set; }
        public Content.Res.ColorStateList ProgressTintList { get; set; }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }
        public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected FrameLayout(IntPtr javaReference, Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            public LayoutParams(int width, int height, GravityFlags gravity) : base(width, height) { Gravity = gravity; }
            public GravityFlags Gravity { get; set; }
        }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
        public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected LinearLayout(IntPtr javaReference, Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public Orientation Orientation { get; set; }
        public Content.Res.ColorStateList BackgroundTintList { get; set; }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            public LayoutParams(int width, int height, float weight) : base(width, height) { Weight = weight; }
            public float Weight { get; set; }
        }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context) { }
        public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public RelativeLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs) { }
        protected RelativeLayout(IntPtr javaReference, Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public Content.Res.ColorStateList BackgroundTintList { get; set; }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            public LayoutParams(ViewGroup.LayoutParams source) : base(source) { }
        }
    }

    public interface IAdapter : Runtime.IJavaObject
    {
        int Count { get; }
        int ViewTypeCount { get; }
        bool HasStableIds { get; }
        bool IsEmpty { get; }
        Java.Lang.Object GetItem(int position);
        long GetItemId(int position);
        int GetItemViewType(int position);
        View GetView(int position, View convertView, ViewGroup parent);
        void RegisterDataSetObserver(Action observer);
        void UnregisterDataSetObserver(Action observer);
    }

    public interface IListAdapter : IAdapter
    {
        bool AreAllItemsEnabled();
        bool IsEnabled(int position);
    }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter
    {
        readonly List<Action> _observers = new();

        protected BaseAdapter() { }
        protected BaseAdapter(IntPtr javaReference, Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public abstract int Count { get; }
        public virtual int ViewTypeCount => 1;
        public virtual bool HasStableIds => false;
        public virtual bool IsEmpty => Count == 0;
        public abstract Java.Lang.Object GetItem(int position);
        public abstract long GetItemId(int position);
        public virtual int GetItemViewType(int position) => 0;
        public abstract View GetView(int position, View convertView, ViewGroup parent);
        public virtual bool AreAllItemsEnabled() => true;
        public virtual bool IsEnabled(int position) => true;
        public void RegisterDataSetObserver(Action observer) => _observers.Add(observer);
        public void UnregisterDataSetObserver(Action observer) => _observers.Remove(observer);
        public virtual void NotifyDataSetChanged() { foreach (var o in _observers.ToArray()) o(); }
        /// <summary>
        /// Invalidation runs the same observers as a change in this stub, whereas Android sends
        /// observers a separate invalidated callback, so observers here cannot tell the two apart.
        /// </summary>
        public virtual void NotifyDataSetInvalidated() => NotifyDataSetChanged();
    }

    public class ArrayAdapter : BaseAdapter
    {
        protected ArrayAdapter(Context context, int resource) { Context = context; Resource = resource; }
        public Context Context { get; }
        internal int Resource { get; }
        public override int Count => 0;
        public override Java.Lang.Object GetItem(int position) => ItemObject(position);
        internal virtual Java.Lang.Object ItemObject(int position) => null;
        public override long GetItemId(int position) => position;
        /// <summary>
        /// The layout resource is ignored here: each row is a plain TextView (the convert view when
        /// it is one), unlike Android, which inflates the resource given to the constructor and
        /// fills its text view.
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = convertView as TextView ?? new TextView(Context);
            view.Text = ItemObject(position)?.ToString();
            return view;
        }
    }

    public class ArrayAdapter<T> : ArrayAdapter
    {
        readonly IList<T> _items;

        public ArrayAdapter(Context context, int resource) : this(context, resource, new List<T>()) { }
        /// <summary>
        /// The array is copied into a growable list in this stub, so Add, Insert, Remove and Clear
        /// work; Android's ArrayAdapter wraps an array in a fixed-size list, and those calls throw
        /// there.
        /// </summary>
        public ArrayAdapter(Context context, int resource, T[] objects) : this(context, resource, new List<T>(objects)) { }
        public ArrayAdapter(Context context, int resource, IList<T> objects) : base(context, resource) { _items = objects; }

        public override int Count => _items.Count;
        public new T GetItem(int position) => _items[position];
        internal override Java.Lang.Object ItemObject(int position) => _items[position] is Java.Lang.Object o ? o : _items[position]?.ToString();
        public int GetPosition(T item) => _items.IndexOf(item);
        public void Add(T item) { _items.Add(item); NotifyDataSetChanged(); }
        public void Insert(T item, int index) { _items.Insert(index, item); NotifyDataSetChanged(); }
        public void Remove(T item) { _items.Remove(item); NotifyDataSetChanged(); }
        public void Clear() { _items.Clear(); NotifyDataSetChanged(); }
    }
}
