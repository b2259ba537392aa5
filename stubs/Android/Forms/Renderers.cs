// Stand-in for the Xamarin.Forms Android platform's activity, renderer and effect base classes
// (FormsAppCompatActivity, IVisualElementRenderer, VisualElementRenderer, ViewRenderer,
// EditorRenderer, AppCompat.NavigationPageRenderer, PlatformEffect, ElementChangedEventArgs).
using System;
using System.ComponentModel;
using Android.Content;
using Android.OS;
using AView = Android.Views.View;

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>An activity that shows a Forms application: LoadApplication makes it the current one;
    /// it gets Start when the activity first starts, Sleep when it stops and Resume when it comes back,
    /// its page on screen gets Appearing when the activity resumes and Disappearing when it pauses,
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

        protected override void OnPause()
        {
            base.OnPause();
            if (application != null)
                Platform.Disappear(application);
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

    /// <summary>The native side of an element: the platform makes one for an element whose type has
    /// a renderer exported (ExportRenderer).</summary>
    public interface IVisualElementRenderer
    {
        VisualElement Element { get; }

        AView View { get; }

        void SetElement(VisualElement element);
    }

    public abstract class VisualElementRenderer<TElement> : FormsViewGroup, IVisualElementRenderer where TElement : VisualElement
    {
        protected VisualElementRenderer(Context context) : base(context)
        {
        }

        public TElement Element { get; private set; }

        VisualElement IVisualElementRenderer.Element => Element;

        AView IVisualElementRenderer.View => this;

        void IVisualElementRenderer.SetElement(VisualElement element) => SetElement((TElement)element);

        public void SetElement(TElement element)
        {
            var old = Element;
            if (old != null)
                old.PropertyChanged -= OnElementPropertyChanged;
            Element = element;
            if (element != null)
                element.PropertyChanged += OnElementPropertyChanged;
            OnElementChanged(new ElementChangedEventArgs<TElement>(old, element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e)
        {
        }

        /// <summary>A property of the element changed.</summary>
        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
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
            UpdateText();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == Editor.TextProperty.PropertyName)
                UpdateText();
        }

        /// <summary>Text set on the element goes to the native editor, with the caret after it.</summary>
        void UpdateText()
        {
            var text = Element?.Text ?? string.Empty;
            if (Control == null || Control.Text == text)
                return;
            Control.Text = text;
            Control.SetSelection(text.Length);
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
