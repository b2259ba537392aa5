using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Support.V7.Widget;
using Android.Text.Method;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Java.Util;
using WelsaLin.Com.QUAVITO.Contract;
using WelsaLin.Com.QUAVITO.Droid;
using WelsaLin.Com.QUAVITO.Messages;
using Xamarin.Forms;
using Xunit;
using AView = Android.Views.View;
using AViewGroup = Android.Views.ViewGroup;

namespace WelsaLin.Com.Tests
{
    /// <summary>The Android heads' own code, run on the stand-in host.</summary>
    public class DroidHeadTests
    {
        [Fact]
        public void Q2AMainActivity_StartsAsTheLauncherActivity()
        {
            // Host.Start with "q2a" launches the Q2A head as tapping its icon would, and the test
            // checks both the activity's type and that Launcher now tracks that same object as
            // current.
            var activity = Host.Start("q2a");

            Assert.IsType<WelsaLin.Com.Q2A.Droid.MainActivity>(activity);
            Assert.Same(activity, Launcher.Current);
        }

        [Fact]
        public void Localize_IsTheDependencyAndTurnsTheDeviceLocaleIntoACulture()
        {
            Host.InitForms();
            // Locale.Default is process-wide, so it is saved here and restored in finally;
            // otherwise every later test would run with pt-BR as the device locale.
            var saved = Locale.Default;
            try
            {
                Locale.Default = new Locale("pt", "BR");

                // The ILocalize that DependencyService resolves must be the head's Localize, and
                // it reports the locale set just above.
                var localize = DependencyService.Get<ILocalize>();

                Assert.IsType<Localize>(localize);
                Assert.Equal("pt-BR", localize.GetCurrentCultureInfo().Name);
            }
            finally
            {
                Locale.Default = saved;
            }
        }

        [Fact]
        public void Localize_TurnsADeviceLocaleWithAScriptIntoACulture()
        {
            Host.InitForms();
            var saved = Locale.Default;
            try
            {
                // Simplified Chinese in China, as Android names it.
                Locale.Default = Locale.ForLanguageTag("zh-Hans-CN");
                // Pins the form the conversion starts from: Android writes the script last after
                // "_#", while the expected culture name puts it between language and region, so
                // swapping underscores for hyphens alone would not give "zh-Hans-CN".
                Assert.Equal("zh_CN_#Hans", Locale.Default.ToString());

                Assert.Equal("zh-Hans-CN", DependencyService.Get<ILocalize>().GetCurrentCultureInfo().Name);
            }
            finally
            {
                Locale.Default = saved;
            }
        }

        [Fact]
        public void ShowHidePasswordEffect_TapOnTheEyeTogglesMasking()
        {
            var activity = Host.InitForms();
            // Only Right is set, so the view spans x 0 to 300, and it starts masked with the
            // shared PasswordTransformationMethod instance.
            var text = new EditText(activity) { Right = 300, TransformationMethod = PasswordTransformationMethod.Instance };
            var effect = Effect.Resolve("WelsaLin.Com.QUAVITO.ShowHidePasswordEffect");
            var entry = new Entry { IsPassword = true };
            entry.Effects.Add(effect);
            ((IElementController)entry).EffectControlProvider = new Provider(text);
            // MotionEvent.Obtain takes down time, event time, action, x, y and meta state; the
            // bool is whether DispatchTouchEvent consumed the touch.
            bool Tap(MotionEventActions action, float x) => text.DispatchTouchEvent(MotionEvent.Obtain(0, 0, action, x, 10, 0));

            Assert.IsType<ShowHidePasswordEffect>(effect);
            // Index 2 of the compound drawables is the right-hand one; at 72 px wide in a 300 px
            // view the eye covers x 228 to 300.
            Assert.Equal(72, text.GetCompoundDrawables()[2].Bounds.Width());

            // An Up at x 100 misses the eye, and a Down on the eye is neither consumed nor
            // toggles; only an Up on the eye acts.
            Assert.False(Tap(MotionEventActions.Up, 100));
            Assert.False(Tap(MotionEventActions.Down, 290));
            Assert.NotNull(text.TransformationMethod);

            // The first Up on the eye removes the transformation so the text shows; the next, at
            // 229, just inside the 228 edge, puts back the same shared instance.
            Assert.True(Tap(MotionEventActions.Up, 290));
            Assert.Null(text.TransformationMethod);

            Assert.True(Tap(MotionEventActions.Up, 229));
            Assert.Same(PasswordTransformationMethod.Instance, text.TransformationMethod);
        }

        [Fact]
        public void ShowHidePasswordEffect_OnlyATapOnTheEyeTogglesWhenTheEntrySitsAwayFromTheScreensEdge()
        {
            var activity = Host.InitForms();
            // The entry stands 20 px into a layout that is 100 px from the screen's left edge.
            var text = new EditText(activity) { Left = 20, Right = 320, TransformationMethod = PasswordTransformationMethod.Instance };
            var effect = Effect.Resolve("WelsaLin.Com.QUAVITO.ShowHidePasswordEffect");
            var entry = new Entry { IsPassword = true };
            entry.Effects.Add(effect);
            ((IElementController)entry).EffectControlProvider = new Provider(text);
            // The layouts hand the touch on in the entry's own coordinates.
            bool Tap(float screenX)
            {
                var e = MotionEvent.Obtain(0, 0, MotionEventActions.Up, screenX, 10, 0);
                // Subtracting the layout's 100 and the entry's Left of 20 turns screen x into
                // entry x: 410 becomes 290, on the eye, and 270 becomes 150, in the text. A check
                // made against screen x would put 410 past the entry's right edge at 320.
                e.OffsetLocation(-(100 + text.Left), 0);
                return text.DispatchTouchEvent(e);
            }

            // The middle of the text.
            Assert.False(Tap(100 + 20 + 150));
            Assert.NotNull(text.TransformationMethod);

            // The eye, at the entry's right end.
            Assert.True(Tap(100 + 20 + 290));
            Assert.Null(text.TransformationMethod);
        }

        [Fact]
        public void LongRunningTaskService_SendsCancelledMessageWhenDestroyed()
        {
            var activity = Host.InitForms();
            var ticked = new ManualResetEventSlim();
            var cancelled = new ManualResetEventSlim();
            var subscriber = new object();
            // Both subscriptions exist before the service starts, so the first tick cannot be
            // missed; the shared subscriber object lets finally remove exactly these two.
            MessagingCenter.Subscribe<TickedMessage>(subscriber, "TickedMessage", m => ticked.Set());
            MessagingCenter.Subscribe<CancelledMessage>(subscriber, "CancelledMessage", m => cancelled.Set());
            try
            {
                var intent = new Intent(activity, typeof(LongRunningTaskService));
                activity.StartService(intent);
                // A tick within 5000 ms proves the service is running, and cancelled still being
                // unset shows the message comes from the stop, not the start.
                Assert.True(ticked.Wait(5000));
                Assert.False(cancelled.IsSet);

                Assert.True(activity.StopService(intent));

                Assert.True(cancelled.Wait(5000));
            }
            finally
            {
                // MessagingCenter is static; left subscribed, these handlers would keep receiving
                // messages from services started by later tests.
                MessagingCenter.Unsubscribe<TickedMessage>(subscriber, "TickedMessage");
                MessagingCenter.Unsubscribe<CancelledMessage>(subscriber, "CancelledMessage");
            }
        }

        [Fact]
        public void DownloaderService_RecreatedWithoutAnIntentAfterItsProcessWasKilledStarts()
        {
            Host.InitForms();

            // As Android recreates a sticky service: created, then started with no intent.
            var service = new DownloaderService();
            service.OnCreate();
            // There is no assertion: the test passes as long as a null intent with start id 1 is
            // accepted without throwing.
            service.OnStartCommand(null, 0, 1);
        }

        [Fact]
        public void MemoryInfo_AppMemoryUsageGrowsWithWhatTheAppHolds()
        {
            Host.UseQuavito();
            var memory = DependencyService.Get<IMemoryInfo>();
            // The baseline is read before allocating, so only the growth caused by the array is
            // measured.
            long before = memory.AppMemoryUsage;

            var held = new byte[512 * 1024 * 1024];
            // Writing every byte makes the 512 MiB, 536,870,912 bytes, actually used rather than
            // only reserved; the check asks for more than half of it, 268,435,456 bytes.
            System.Array.Fill(held, (byte)1);

            Assert.True(memory.AppMemoryUsage - before > 256 * 1024 * 1024);
            // KeepAlive keeps the array reachable until after the second reading, so the collector
            // cannot free it before it is counted.
            System.GC.KeepAlive(held);
        }

        [Fact]
        public void CustomNavigationPageRenderer_StylesOnlyTheToolbarsFirstTextView()
        {
            var activity = Host.InitForms();
            var renderer = new CustomNavigationPageRenderer(activity);
            var toolbar = new Toolbar(activity);
            var title = new AppCompatTextView(activity);
            var subtitle = new AppCompatTextView(activity);

            // The toolbar joins the renderer before it has children, so the styling seen below
            // happens as the views are added later.
            renderer.AddView(toolbar);
            // The first child is a plain view, not a TextView, so "first TextView" means title,
            // the second child.
            toolbar.AddView(new AView(activity));
            toolbar.AddView(title);
            toolbar.AddView(subtitle);

            Assert.Equal(16, title.TextSize);
            Assert.Equal(TypefaceStyle.Bold, title.Typeface.Style);
            // The subtitle keeps size 14 and no typeface, which shows that only one TextView is
            // styled.
            Assert.Equal(14, subtitle.TextSize);
            Assert.Null(subtitle.Typeface);
        }

        [Fact]
        public void CustomNavigationPageRenderer_DisposesWhenNoToolbarWasAdded()
        {
            var renderer = new CustomNavigationPageRenderer(Host.InitForms());

            // Passes as long as Dispose does not throw when the renderer never received a toolbar.
            renderer.Dispose();
        }

        [Fact]
        public void LocalNotification_ToastIsShortUnlessALongOneIsAskedFor()
        {
            Host.InitForms();
            var notification = DependencyService.Get<ILocalNotification>();

            // Without the third argument the toast is short; passing true asks for a long one.
            notification.ShowToast("Entry added to Favorites List.", "");
            notification.ShowToast("Blank NickName detected.", "", true);

            // The list is locked while it is read, and because it keeps every toast shown so far,
            // the latest one with each text is picked.
            lock (Toast.Shown)
            {
                Assert.Equal(ToastLength.Short, Toast.Shown.Last(t => t.Text == "Entry added to Favorites List.").Duration);
                Assert.Equal(ToastLength.Long, Toast.Shown.Last(t => t.Text == "Blank NickName detected.").Duration);
            }
        }

        [Fact]
        public void CustomEditorRenderer_GivesTheKeyboardADoneKey()
        {
            var renderer = new CustomEditorRenderer(Host.InitForms());

            renderer.SetElement(new Editor());

            // The registrar maps CustomEditor to this renderer, so every CustomEditor the app
            // creates gets the Done key.
            Assert.Equal(ImeAction.Done, renderer.Control.ImeOptions);
            Assert.Equal(typeof(CustomEditorRenderer), Xamarin.Forms.Internals.Registrar.Registered.GetHandlerTypeForObject(new WelsaLin.Com.QUAVITO.CustomControls.CustomEditor()));
        }

        /// <summary>
        /// Stands in for the Forms renderer's provider. RegisterEffect casts to PlatformEffect, so
        /// an effect without an Android implementation would throw InvalidCastException; the effect
        /// gets a fresh, empty container in the control's context and the given view as its
        /// control.
        /// </summary>
        sealed class Provider : IEffectControlProvider
        {
            readonly AView control;

            public Provider(AView control) => this.control = control;

            public void RegisterEffect(Effect effect)
            {
                var platformEffect = (Xamarin.Forms.Platform.Android.PlatformEffect)effect;
                platformEffect.SetContainer(new AViewGroup(control.Context));
                platformEffect.SetControl(control);
            }
        }
    }
}
