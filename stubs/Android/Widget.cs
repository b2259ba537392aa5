// Stand-in for Android.Widget, Android.Graphics(.Drawables), Android.Media, Android.Net and
// Android.Text.Method of Mono.Android: text and image views, toasts, drawables and the default
// ringtone. Shown toasts are printed and kept in Toast.Shown.
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text.Method;
using Android.Views;
using Android.Views.InputMethods;

namespace Android.Widget
{
    public class TextView : View
    {
        readonly Drawable[] compoundDrawables = new Drawable[4];

        public TextView(Context context) : base(context)
        {
        }

        public string Text { get; set; }

        public virtual float TextSize { get; set; } = 14;

        public virtual Typeface Typeface { get; set; }

        public virtual ImeAction ImeOptions { get; set; }

        public ITransformationMethod TransformationMethod { get; set; }

        public virtual void SetTypeface(Typeface tf, TypefaceStyle style) => Typeface = Typeface.Create(tf, style);

        /// <summary>Sets the drawables at start, top, end and bottom (left to right: start is left) from
        /// resource ids, 0 for none, each with its own size as bounds.</summary>
        public virtual void SetCompoundDrawablesRelativeWithIntrinsicBounds(int start, int top, int end, int bottom)
        {
            int[] ids = { start, top, end, bottom };
            for (int i = 0; i < ids.Length; i++)
            {
                var drawable = ids[i] == 0 ? null : Content.Res.Resources.Drawable(ids[i]);
                drawable?.SetBounds(0, 0, drawable.IntrinsicWidth, drawable.IntrinsicHeight);
                compoundDrawables[i] = drawable;
            }
        }

        public virtual Drawable[] GetCompoundDrawables() => (Drawable[])compoundDrawables.Clone();
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
        }

        /// <summary>Where the caret is.</summary>
        public int SelectionStart { get; private set; }

        /// <summary>Moves the caret; past the end of the text is out of bounds, as on Android.</summary>
        public virtual void SetSelection(int index)
        {
            if (index < 0 || index > (Text?.Length ?? 0))
                throw new Java.Lang.IndexOutOfBoundsException($"setSelection({index}) out of bounds");
            SelectionStart = index;
        }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context)
        {
        }

        public virtual Drawable Drawable { get; private set; }

        public virtual void SetImageDrawable(Drawable drawable) => Drawable = drawable;
    }

    public enum ToastLength
    {
        Short = 0,
        Long = 1,
    }

    public class Toast : Java.Lang.Object
    {
        /// <summary>Every toast shown, oldest first.</summary>
        public static List<Toast> Shown { get; } = new List<Toast>();

        public string Text { get; private set; }

        public virtual ToastLength Duration { get; set; }

        public virtual GravityFlags Gravity { get; private set; }

        /// <summary>
        /// The context is not used here, whereas Android's makeText needs it to build the toast's
        /// view.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast { Text = text, Duration = duration };

        /// <summary>
        /// Only the gravity is kept and the x and y offsets are dropped, whereas Android's Toast
        /// also places the toast by them.
        /// </summary>
        public virtual void SetGravity(GravityFlags gravity, int xOffset, int yOffset) => Gravity = gravity;

        public virtual void Show()
        {
            lock (Shown)
                Shown.Add(this);
            Util.Log.Info("toast", $"{Text} ({Duration})");
        }
    }
}

namespace Android.Graphics
{
    public enum TypefaceStyle
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        BoldItalic = 3,
    }

    public class Typeface : Java.Lang.Object
    {
        public TypefaceStyle Style { get; private set; }

        /// <summary>
        /// The family is ignored and the result carries only the style, unlike Android, where
        /// create(family, style) builds the typeface from the given family.
        /// </summary>
        public static Typeface Create(Typeface family, TypefaceStyle style) => new Typeface { Style = style };
    }

    public class Rect : Java.Lang.Object
    {
        public Rect()
        {
        }

        public Rect(int left, int top, int right, int bottom)
        {
            Set(left, top, right, bottom);
        }

        public void Set(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public int Left { get; set; }

        public int Top { get; set; }

        public int Right { get; set; }

        public int Bottom { get; set; }

        public int Width() => Right - Left;

        public int Height() => Bottom - Top;
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
        public Rect Bounds { get; set; } = new Rect(0, 0, 0, 0);

        public virtual int IntrinsicWidth { get; private set; } = -1;

        public virtual int IntrinsicHeight { get; private set; } = -1;

        public void SetBounds(int left, int top, int right, int bottom) => Bounds = new Rect(left, top, right, bottom);

        internal void SetIntrinsicSize(int width, int height)
        {
            IntrinsicWidth = width;
            IntrinsicHeight = height;
        }
    }

    /// <summary>The frames of an animation-list drawable; Start sets it running.</summary>
    public class AnimationDrawable : Drawable
    {
        readonly List<Drawable> frames = new List<Drawable>();

        public bool OneShot { get; set; }

        public bool IsRunning { get; private set; }

        public int NumberOfFrames => frames.Count;

        /// <summary>
        /// The duration is dropped, so frames have no timing, unlike Android's AnimationDrawable,
        /// which keeps each frame's duration.
        /// </summary>
        public void AddFrame(Drawable frame, int duration) => frames.Add(frame);

        /// <summary>
        /// Only the flag changes and no frame is ever advanced, whereas Android's start steps
        /// through the frames while it runs.
        /// </summary>
        public virtual void Start() => IsRunning = true;

        public virtual void Stop() => IsRunning = false;
    }
}

namespace Android.Text.Method
{
    public interface ITransformationMethod
    {
    }

    public class PasswordTransformationMethod : Java.Lang.Object, ITransformationMethod
    {
        public static PasswordTransformationMethod Instance { get; } = new PasswordTransformationMethod();
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string text;

        Uri(string text) => this.text = text;

        public static Uri Parse(string uriString) => new Uri(uriString);

        public override string ToString() => text;
    }
}

namespace Android.Media
{
    public enum RingtoneType
    {
        Ringtone = 1,
        Notification = 2,
        Alarm = 4,
    }

    public static class RingtoneManager
    {
        /// <summary>
        /// The last path segment is the lowercased enum name, so Notification gives notification
        /// and Alarm gives alarm, whereas Android's defaults end in notification_sound and
        /// alarm_alert; only Ringtone matches.
        /// </summary>
        public static Net.Uri GetDefaultUri(RingtoneType type) => Net.Uri.Parse("content://settings/system/" + type.ToString().ToLowerInvariant());
    }
}
