// Stand-in for the Xamarin.Forms Android platform's activity, renderer and effect base classes
// (FormsAppCompatActivity, VisualElementRenderer, ViewRenderer, EditorRenderer,
// AppCompat.NavigationPageRenderer, PlatformEffect, ElementChangedEventArgs).
using System;
using Android.Content;
using Android.OS;
using AView = Android.Views.View;

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>An activity that shows a Forms application: LoadApplication makes it the current one;
    /// it gets Start when the activity first starts, Sleep when it stops and Resume when it comes back,
    /// and the Back key goes to its pages before the activity.</summary>
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        Application application;
        bool created, started;

        public static int TabLayoutResource { get; set; }

        public static int ToolbarResource { get; set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            created = true;
        }

        protected void LoadApplication(Application application)
        {
            if (!created)
                throw new InvalidOperationException("Activity OnCreate was not called prior to loading the application. Did you forget a base.OnCreate call?");
            this.application = application ?? throw new ArgumentNullException(nameof(application));
            Application.SetCurrentApplication(application);
            Platform.Show(application);
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (application != null && !started)
                application.SendStart();
            started = started || application != null;
        }

        protected override void OnRestart()
        {
            base.OnRestart();
            application?.SendResume();
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (application != null)
                Platform.Appear(application);
        }

        protected override void OnStop()
        {
            base.OnStop();
            application?.SendSleep();
        }

        public override void OnBackPressed()
        {
            if (application == null || !Platform.SendBackButtonPressed(application))
                base.OnBackPressed();
        }
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement NewElement { get; }

        public TElement OldElement { get; }
    }

    public class FormsViewGroup : global::Android.Views.ViewGroup
    {
        public FormsViewGroup(Context context) : base(context)
        {
        }
    }

    public abstract class VisualElementRenderer<TElement> : FormsViewGroup where TElement : VisualElement
    {
        protected VisualElementRenderer(Context context) : base(context)
        {
        }

        public TElement Element { get; private set; }

        public void SetElement(TElement element)
        {
            var old = Element;
            Element = element;
            OnElementChanged(new ElementChangedEventArgs<TElement>(old, element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e)
        {
        }
    }

    public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : AView
    {
        protected ViewRenderer(Context context) : base(context)
        {
        }

        public TNativeView Control { get; private set; }

        protected void SetNativeControl(TNativeView control)
        {
            Control = control;
            AddView(control);
        }
    }

    public class FormsEditText : global::Android.Widget.EditText
    {
        public FormsEditText(Context context) : base(context)
        {
        }
    }

    public class EditorRenderer : ViewRenderer<Editor, FormsEditText>
    {
        public EditorRenderer(Context context) : base(context)
        {
        }

        /// <summary>The native editor is made when the renderer first gets an Editor.</summary>
        protected override void OnElementChanged(ElementChangedEventArgs<Editor> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null && Control == null)
                SetNativeControl(new FormsEditText(Context));
        }
    }

    public abstract class PlatformEffect : global::Xamarin.Forms.PlatformEffect<global::Android.Views.ViewGroup, AView>
    {
    }
}

namespace Xamarin.Forms.Platform.Android.AppCompat
{
    public class NavigationPageRenderer : VisualElementRenderer<NavigationPage>
    {
        public NavigationPageRenderer(Context context) : base(context)
        {
        }
    }
}
