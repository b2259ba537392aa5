// Stand-in for Android.Views and Android.Views.InputMethods of Mono.Android: views in a tree, the
// window with its decor view and tree observer, touch events, and the soft keyboard's input method
// manager.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;

namespace Android.Views
{
    public class View : Java.Lang.Object
    {
        public const int NoId = -1;

        IOnTouchListener touchListener;

        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public int Id { get; set; } = NoId;

        public ViewGroup Parent { get; internal set; }

        public int Left { get; set; }

        public int Right { get; set; }

        public int Top { get; set; }

        public int Bottom { get; set; }

        public int Width => Right - Left;

        public int Height => Bottom - Top;

        /// <summary>The observer of the window the view is in (the root view's).</summary>
        public ViewTreeObserver ViewTreeObserver => Parent?.ViewTreeObserver ?? (observer ?? (observer = new ViewTreeObserver()));

        ViewTreeObserver observer;

        public virtual void SetOnTouchListener(IOnTouchListener l) => touchListener = l;

        /// <summary>The part of the display the view's window is visible in: all of it, less the soft
        /// keyboard while that is up.</summary>
        public void GetWindowVisibleDisplayFrame(Graphics.Rect outRect)
        {
            var display = Context.Resources.DisplayMetrics;
            var keyboard = (InputMethods.InputMethodManager)Context.GetSystemService(Content.Context.InputMethodService);
            outRect.Set(0, 0, display.WidthPixels, display.HeightPixels - (keyboard.IsShown ? InputMethods.InputMethodManager.KeyboardHeight : 0));
        }

        /// <summary>Delivers a touch: the touch listener gets it first.</summary>
        public virtual bool DispatchTouchEvent(MotionEvent e) => touchListener?.OnTouch(this, e) ?? false;

        public virtual T FindViewById<T>(int id) where T : View => Id == id ? this as T : null;

        public interface IOnTouchListener
        {
            bool OnTouch(View v, MotionEvent e);
        }
    }

    public class ViewGroup : View
    {
        readonly List<View> children = new List<View>();

        public ViewGroup(Context context) : base(context)
        {
        }

        public event EventHandler<ChildViewAddedEventArgs> ChildViewAdded;

        public int ChildCount => children.Count;

        public View GetChildAt(int index) => children[index];

        public virtual void AddView(View child)
        {
            children.Add(child);
            child.Parent = this;
            OnViewAdded(child);
            ChildViewAdded?.Invoke(this, new ChildViewAddedEventArgs(this, child));
        }

        public virtual void RemoveAllViews()
        {
            foreach (var child in children)
                child.Parent = null;
            children.Clear();
        }

        public virtual void OnViewAdded(View child)
        {
        }

        public override T FindViewById<T>(int id) => base.FindViewById<T>(id) ?? children.Select(c => c.FindViewById<T>(id)).FirstOrDefault(v => v != null);

        public class ChildViewAddedEventArgs : EventArgs
        {
            public ChildViewAddedEventArgs(View parent, View child)
            {
                Parent = parent;
                Child = child;
            }

            public View Parent { get; }

            public View Child { get; }
        }
    }

    public sealed class ViewTreeObserver : Java.Lang.Object
    {
        readonly List<IOnGlobalLayoutListener> listeners = new List<IOnGlobalLayoutListener>();

        public void AddOnGlobalLayoutListener(IOnGlobalLayoutListener listener) => listeners.Add(listener);

        public void RemoveOnGlobalLayoutListener(IOnGlobalLayoutListener listener) => listeners.Remove(listener);

        /// <summary>A layout pass of the window ended: every global-layout listener runs.</summary>
        public void DispatchOnGlobalLayout()
        {
            foreach (var listener in listeners.ToList())
                listener.OnGlobalLayout();
        }

        public interface IOnGlobalLayoutListener
        {
            void OnGlobalLayout();
        }
    }

    public class Window : Java.Lang.Object
    {
        public Window(Context context)
        {
            // The window fills the display.
            var display = context.Resources.DisplayMetrics;
            DecorView = new ViewGroup(context) { Right = display.WidthPixels, Bottom = display.HeightPixels };
        }

        public View DecorView { get; }

        public virtual void SetContentView(View view)
        {
            var decor = (ViewGroup)DecorView;
            decor.RemoveAllViews();
            decor.AddView(view);
        }
    }

    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2,
        Cancel = 3,
    }

    public sealed class MotionEvent : Java.Lang.Object
    {
        public MotionEventActions Action { get; private set; }

        public float RawX { get; private set; }

        public float RawY { get; private set; }

        float x;

        /// <summary>Where the touch is in the coordinates of the view that gets it.</summary>
        public float GetX() => x;

        /// <summary>A touch at screen position (x, y); a view inside the window sees it moved by
        /// OffsetLocation, as its parents hand it on.</summary>
        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, int metaState) =>
            new MotionEvent { Action = action, RawX = x, RawY = y, x = x };

        /// <summary>Moves the touch's view position (only X is kept); the screen position (RawX, RawY) stays.</summary>
        public void OffsetLocation(float deltaX, float deltaY)
        {
            x += deltaX;
        }
    }

    [Flags]
    public enum GravityFlags
    {
        CenterHorizontal = 0x01,
        Top = 0x30,
        Bottom = 0x50,
        Center = 0x11,
    }
}

namespace Android.Views.InputMethods
{
    public enum ImeAction
    {
        Unspecified = 0,
        None = 1,
        Go = 2,
        Search = 3,
        Send = 4,
        Next = 5,
        Done = 6,
    }

    /// <summary>The soft keyboard: it accepts text while an editor has the focus, and is up (covering
    /// the bottom of the display) from the focus until the focus goes or the user hides it.</summary>
    public class InputMethodManager : Java.Lang.Object
    {
        internal const int KeyboardHeight = 800;

        public virtual bool IsAcceptingText { get; internal set; }

        internal bool IsShown { get; set; }
    }
}
