// Stand-in for the Xamarin.Forms Android platform's page handling, with native renderers only where
// a head exports one (ExportRenderer; GetRenderer finds it): the pages of the loaded application
// are platform-enabled and get Appearing/Disappearing as they come on and off the screen (main
// page, navigation push/pop, tab change, modal push/pop); each page that shows is printed with its
// title and toolbar items. DisplayAlert/DisplayActionSheet are printed, kept in Dialogs.Shown and
// answered: with an answer a caller queued (Dialogs.Answer), or else the accept button (an action
// sheet: its first button). Focusing an Entry/Editor shows the soft keyboard, unfocusing hides it,
// and the window's global-layout listeners run. Effects attach to stand-in native views (an
// EditText for an Entry/Editor).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Android.App;
using Android.OS;
using Android.Views.InputMethods;
using Android.Widget;
using Xamarin.Forms.Internals;
using AView = Android.Views.View;
using AViewGroup = Android.Views.ViewGroup;

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>An alert or action sheet the app showed, and the button that answered it.</summary>
    public class Dialog
    {
        public string Title { get; internal set; }

        public string Message { get; internal set; }

        public string[] Buttons { get; internal set; }

        public string Answer { get; internal set; }

        public override string ToString() => $"{Title}: {Message} [{string.Join(" | ", Buttons)}] -> {Answer}";
    }

    public static class Dialogs
    {
        static readonly Queue<string> answers = new Queue<string>();

        /// <summary>Every alert and action sheet shown, oldest first.</summary>
        public static List<Dialog> Shown { get; } = new List<Dialog>();

        /// <summary>Queues the button text that answers the next dialog instead of the default.</summary>
        public static void Answer(string button)
        {
            lock (answers)
                answers.Enqueue(button);
        }

        internal static string Next(string byDefault)
        {
            lock (answers)
                return answers.Count > 0 ? answers.Dequeue() : byDefault;
        }
    }

    public static class Platform
    {
        static readonly ConditionalWeakTable<Element, object> tracked = new ConditionalWeakTable<Element, object>();
        static readonly ConditionalWeakTable<VisualElement, IVisualElementRenderer> renderers = new ConditionalWeakTable<VisualElement, IVisualElementRenderer>();
        static readonly object subscriber = new object();
        static VisualElement focused;

        internal static void Subscribe()
        {
            MessagingCenter.Subscribe<Page, AlertArguments>(subscriber, Page.AlertSignalName, (page, args) =>
            {
                string answer = Dialogs.Next(args.Accept ?? args.Cancel);
                Show(args.Title, args.Message, new[] { args.Accept, args.Cancel }, answer, () => args.SetResult(args.Accept != null && answer == args.Accept));
            });
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(subscriber, Page.ActionSheetSignalName, (page, args) =>
            {
                var buttons = (args.Buttons ?? Enumerable.Empty<string>()).Concat(new[] { args.Destruction, args.Cancel }).ToArray();
                string answer = Dialogs.Next(buttons.FirstOrDefault(b => b != null));
                Show(args.Title, null, buttons, answer, () => args.SetResult(answer));
            });
        }

        static void Show(string title, string message, string[] buttons, string answer, Action reply)
        {
            var dialog = new Dialog { Title = title, Message = message, Buttons = buttons.Where(b => b != null).ToArray(), Answer = answer };
            lock (Dialogs.Shown)
                Dialogs.Shown.Add(dialog);
            global::Android.Util.Log.Info("alert", dialog.ToString());
            // The user taps the button after the dialog is up, not while it is being shown.
            Looper.MainLooper.Post(reply);
        }

        /// <summary>Puts the application on the screen (LoadApplication).</summary>
        internal static void Show(Application application)
        {
            application.PageAppearing += (sender, page) =>
            {
                if (!(page is IPageContainer<Page>))
                    Print(page);
            };
            application.PropertyChanging += (sender, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage) && Shown(application) == application.MainPage)
                    application.MainPage?.SendDisappearing();
            };
            application.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage) && application.MainPage != null)
                {
                    Track(application.MainPage);
                    if (Shown(application) == application.MainPage)
                        application.MainPage.SendAppearing();
                }
            };
            application.DescendantAdded += (sender, e) => Track(e.Element);
            application.ModalPushing += (sender, e) => Shown(application)?.SendDisappearing();
            application.ModalPushed += (sender, e) =>
            {
                e.Modal.DescendantAdded += (s, d) => Track(d.Element);
                Track(e.Modal);
                e.Modal.SendAppearing();
            };
            application.ModalPopped += (sender, e) =>
            {
                e.Modal.SendDisappearing();
                Shown(application)?.SendAppearing();
            };
            if (application.MainPage != null)
                Track(application.MainPage);
        }

        /// <summary>The page filling the screen: the top modal page, else the main page.</summary>
        static Page Shown(Application application) => application.NavigationProxy.ModalStack.LastOrDefault() ?? application.MainPage;

        /// <summary>Whether the page is on the screen: the shown page or, within it, a current page.</summary>
        static bool OnScreen(Page page)
        {
            for (var shown = Application.Current == null ? null : Shown(Application.Current); shown != null; shown = (shown as IPageContainer<Page>)?.CurrentPage)
                if (shown == page)
                    return true;
            return false;
        }

        internal static void Appear(Application application) => Shown(application)?.SendAppearing();

        internal static void Disappear(Application application) => Shown(application)?.SendDisappearing();

        static void Print(Page page)
        {
            var toolbar = new List<string>();
            for (Element e = page; e is Page p; e = e.Parent)
                toolbar.AddRange(p.ToolbarItems.Select(t => t.Text));
            global::Android.Util.Log.Info("page", $"{page.GetType().Name} \"{page.Title}\"" + (toolbar.Count > 0 ? "  toolbar: " + string.Join(" | ", toolbar) : ""));
        }

        static void Track(Element root)
        {
            foreach (var element in new[] { root }.Concat(((IElementController)root).Descendants()))
            {
                if (tracked.TryGetValue(element, out _))
                    continue;
                tracked.Add(element, null);
                if (!(element is VisualElement visual))
                    continue;
                visual.IsPlatformEnabled = true;
                var rendererType = Registrar.Registered.GetHandlerTypeForObject(visual);
                if (rendererType != null && typeof(IVisualElementRenderer).IsAssignableFrom(rendererType))
                {
                    var renderer = (IVisualElementRenderer)Activator.CreateInstance(rendererType, Forms.Context);
                    renderers.Add(visual, renderer);
                    renderer.SetElement(visual);
                }
                if (((IElementController)visual).EffectControlProvider == null)
                    ((IElementController)visual).EffectControlProvider = new NativeView(visual);
                if (visual is InputView)
                    visual.FocusChangeRequested += OnFocusChangeRequested;
                if (visual is IPageContainer<Page> container)
                {
                    visual.PropertyChanging += (sender, e) =>
                    {
                        if (e.PropertyName == "CurrentPage" && OnScreen((Page)container))
                            container.CurrentPage?.SendDisappearing();
                    };
                    visual.PropertyChanged += (sender, e) =>
                    {
                        if (e.PropertyName == "CurrentPage" && OnScreen((Page)container))
                            container.CurrentPage?.SendAppearing();
                    };
                }
            }
        }

        /// <summary>The renderer the platform made for the element, or null.</summary>
        public static IVisualElementRenderer GetRenderer(VisualElement element) => renderers.TryGetValue(element, out var renderer) ? renderer : null;

        static void OnFocusChangeRequested(object sender, VisualElement.FocusRequestArgs args)
        {
            var element = (VisualElement)sender;
            var previous = focused;
            // The focus and the keyboard change first, so a handler of the focus events that moves
            // the focus again has the last word.
            focused = args.Focus ? element : null;
            args.Result = true;
            var keyboard = (InputMethodManager)Forms.Context.GetSystemService(global::Android.Content.Context.InputMethodService);
            keyboard.IsAcceptingText = keyboard.IsShown = args.Focus;
            if (args.Focus && previous != null && previous != element)
                ((IElementController)previous).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
            ((IElementController)element).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, args.Focus);
            // The window is laid out again for the keyboard, after the focus change.
            Looper.MainLooper.Post(() => Launcher.Current?.Window.DecorView.ViewTreeObserver.DispatchOnGlobalLayout());
        }

        /// <summary>Sends the hardware Back key to the shown page; a modal page that does not handle it is closed.
        /// Returns false when nothing handled it.</summary>
        internal static bool SendBackButtonPressed(Application application)
        {
            var modal = application.NavigationProxy.ModalStack.LastOrDefault();
            if (modal == null)
                return application.MainPage?.SendBackButtonPressed() ?? false;
            if (!modal.SendBackButtonPressed())
                ((INavigation)application.NavigationProxy).PopModalAsync();
            return true;
        }

        /// <summary>The stand-in native view of an element, created when an effect needs it.</summary>
        sealed class NativeView : IEffectControlProvider
        {
            readonly VisualElement element;
            AViewGroup container;
            AView control;

            public NativeView(VisualElement element) => this.element = element;

            public void RegisterEffect(Effect effect)
            {
                if (!(effect is PlatformEffect platformEffect))
                    return;
                if (container == null)
                {
                    var context = Forms.Context;
                    container = new AViewGroup(context);
                    control = element is InputView ? new FormsEditText(context) : element is Label || element is Button ? new TextView(context) : new AView(context);
                    container.AddView(control);
                }
                platformEffect.SetContainer(container);
                platformEffect.SetControl(control);
            }
        }
    }
}
