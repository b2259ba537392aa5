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
            var activity = Host.Start("q2a");

            Assert.IsType<WelsaLin.Com.Q2A.Droid.MainActivity>(activity);
            Assert.Same(activity, Launcher.Current);
        }

        [Fact]
        public void Localize_IsTheDependencyAndTurnsTheDeviceLocaleIntoACulture()
        {
            Host.InitForms();
            var saved = Locale.Default;
            try
            {
                Locale.Default = new Locale("pt", "BR");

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
        public void ShowHidePasswordEffect_TapOnTheEyeTogglesMasking()
        {
            var activity = Host.InitForms();
            var text = new EditText(activity) { Right = 300, TransformationMethod = PasswordTransformationMethod.Instance };
            var effect = Effect.Resolve("WelsaLin.Com.QUAVITO.ShowHidePasswordEffect");
            var entry = new Entry { IsPassword = true };
            entry.Effects.Add(effect);
            ((IElementController)entry).EffectControlProvider = new Provider(text);
            bool Tap(MotionEventActions action, float x) => text.DispatchTouchEvent(MotionEvent.Obtain(0, 0, action, x, 10, 0));

            Assert.IsType<ShowHidePasswordEffect>(effect);
            Assert.Equal(72, text.GetCompoundDrawables()[2].Bounds.Width());

            Assert.False(Tap(MotionEventActions.Up, 100));
            Assert.False(Tap(MotionEventActions.Down, 290));
            Assert.NotNull(text.TransformationMethod);

            Assert.True(Tap(MotionEventActions.Up, 290));
            Assert.Null(text.TransformationMethod);

            Assert.True(Tap(MotionEventActions.Up, 229));
            Assert.Same(PasswordTransformationMethod.Instance, text.TransformationMethod);
        }

        [Fact]
        public void LongRunningTaskService_SendsCancelledMessageWhenDestroyed()
        {
            var activity = Host.InitForms();
            var ticked = new ManualResetEventSlim();
            var cancelled = new ManualResetEventSlim();
            var subscriber = new object();
            MessagingCenter.Subscribe<TickedMessage>(subscriber, "TickedMessage", m => ticked.Set());
            MessagingCenter.Subscribe<CancelledMessage>(subscriber, "CancelledMessage", m => cancelled.Set());
            try
            {
                var intent = new Intent(activity, typeof(LongRunningTaskService));
                activity.StartService(intent);
                Assert.True(ticked.Wait(5000));
                Assert.False(cancelled.IsSet);

                Assert.True(activity.StopService(intent));

                Assert.True(cancelled.Wait(5000));
            }
            finally
            {
                MessagingCenter.Unsubscribe<TickedMessage>(subscriber, "TickedMessage");
                MessagingCenter.Unsubscribe<CancelledMessage>(subscriber, "CancelledMessage");
            }
        }

        [Fact]
        public void CustomNavigationPageRenderer_StylesOnlyTheToolbarsFirstTextView()
        {
            var activity = Host.InitForms();
            var renderer = new CustomNavigationPageRenderer(activity);
            var toolbar = new Toolbar(activity);
            var title = new AppCompatTextView(activity);
            var subtitle = new AppCompatTextView(activity);

            renderer.AddView(toolbar);
            toolbar.AddView(new AView(activity));
            toolbar.AddView(title);
            toolbar.AddView(subtitle);

            Assert.Equal(16, title.TextSize);
            Assert.Equal(TypefaceStyle.Bold, title.Typeface.Style);
            Assert.Equal(14, subtitle.TextSize);
            Assert.Null(subtitle.Typeface);
        }

        [Fact]
        public void CustomNavigationPageRenderer_DisposesWhenNoToolbarWasAdded()
        {
            var renderer = new CustomNavigationPageRenderer(Host.InitForms());

            renderer.Dispose();
        }

        [Fact]
        public void LocalNotification_ToastIsShortUnlessALongOneIsAskedFor()
        {
            Host.InitForms();
            var notification = DependencyService.Get<ILocalNotification>();

            notification.ShowToast("Entry added to Favorites List.", "");
            notification.ShowToast("Blank NickName detected.", "", true);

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

            Assert.Equal(ImeAction.Done, renderer.Control.ImeOptions);
            Assert.Equal(typeof(CustomEditorRenderer), Xamarin.Forms.Internals.Registrar.Registered.GetHandlerTypeForObject(new WelsaLin.Com.QUAVITO.CustomControls.CustomEditor()));
        }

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
