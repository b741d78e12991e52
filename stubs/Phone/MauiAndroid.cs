// Stand-in for MAUI's Android platform layer (the parts of Microsoft.Maui.Controls' net10.0-android
// build the app calls): MauiApplication (builds the app through CreateMauiApp), MauiAppCompatActivity
// (creates the app's window and raises Created, Activated, Resumed), Platform.Init and
// Platform.CurrentActivity (C# 14 static extension members, Android-only in MAUI), and the handlers
// the headless window needs: a trivial one per page (so DisplayAlert reaches the phone's answer) and
// one for the Application (so Application.Quit ends the app); and the platform's named font sizes
// (XAML FontSize="Large", Device.GetNamedSize).
using Android.App;
using Android.OS;
using Android.Runtime;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Handlers;
using StandIn;

namespace Microsoft.Maui
{
    public abstract class MauiApplication : Android.App.Application
    {
        protected MauiApplication(IntPtr handle, JniHandleOwnership ownership) : base(handle, ownership) { }

        protected abstract Hosting.MauiApp CreateMauiApp();

        public static MauiApplication Current { get; private set; } = null!;
        public IServiceProvider Services { get; private set; } = null!;
        public IApplication Application { get; private set; } = null!;
        internal Hosting.MauiApp? MauiApp { get; private set; }

        /// <summary>Android calls this when the process starts: the app is built and its Application created.</summary>
        public virtual void OnCreate()
        {
            Current = this;
            Instance = this;
            MauiApp = CreateMauiApp();
            Services = MauiApp.Services;
            Application = Services.GetRequiredService<IApplication>();
            if (Application is Element app)
            {
                var handler = new PhoneApplicationHandler();
                handler.SetMauiContext(new MauiContext(Services));
                app.Handler = handler;
            }
        }
    }

    public class MauiAppCompatActivity : Activity
    {
        public Controls.Window? Window { get; private set; }

        /// <summary>Creates the app's window as MAUI's Android layer does and brings it on screen.</summary>
        protected internal override void OnCreate(Bundle? savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            var services = MauiApplication.Current.Services;
            var context = new MauiContext(services);
            var window = (Controls.Window)MauiApplication.Current.Application.CreateWindow(new ActivationState(context));
            Window = window;
            WindowScreen.Show(window, context);
        }

        protected internal override void OnDestroy()
        {
            if (Window is IWindow w) { w.Deactivated(); w.Stopped(); w.Destroying(); }
            base.OnDestroy();
        }
    }
}

namespace Microsoft.Maui.ApplicationModel
{
    public static class AndroidPlatformExtensions
    {
        static Activity? s_current;

        extension(Platform)
        {
            /// <summary>Remembers the activity on screen, as MAUI's Android Platform.Init does.</summary>
            public static void Init(Activity activity, Bundle? bundle) => s_current = activity;

            public static Activity? CurrentActivity => s_current is { IsFinishing: false } a ? a : null;
        }

        internal static void Clear() => s_current = null;
    }
}

namespace StandIn
{
    /// <summary>What the phone's screen does with the app's window: handlers for its pages, alerts, appearing.</summary>
    internal static class WindowScreen
    {
        /// <summary>Popups (CommunityToolkit.Maui) go on screen over the page: each is logged when shown and when closed.</summary>
        public static void WatchPopups() => CommunityToolkit.Maui.Views.PopupExtensions.PopupShown += (page, popup) =>
        {
            var name = popup.GetType().Name;
            PhoneLog.Add("popup", name);
            lock (Popups) Popups.Add(popup);
            popup.Closed += (_, _) =>
            {
                lock (Popups) Popups.Remove(popup);
                PhoneLog.Add("popup", name + " closed");
            };
        };

        /// <summary>The popups on screen, oldest first; they go with the app's activity.</summary>
        public static readonly List<CommunityToolkit.Maui.Views.Popup> Popups = new();

        public static void Show(Window window, IMauiContext context)
        {
            // Every page gets a handler, as on screen; the NavigationPage itself stays without one.
            window.DescendantAdded += (_, e) => { if (e.Element is Page p) Attach(p, context); };
            foreach (var page in Pages(window.Page)) Attach(page, context);
            // MAUI raised Appearing when the window joined the app, before these handlers: the page on screen now.
            if (VisiblePage(window) is { } shown) PhoneLog.Add("page", shown.GetType().Name);
            var windowHandler = new WindowStandInHandler();
            windowHandler.SetMauiContext(context);
            window.Handler = windowHandler;
            // As the Android layer does once the window is on screen: alerts now reach the phone.
            var alertManager = typeof(Window).GetProperty("AlertManager", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)!.GetValue(window)!;
            alertManager.GetType().GetMethod("Subscribe")!.Invoke(alertManager, null);

            IWindow w = window;
            w.Created();
            w.Activated();
            w.Resumed();
        }

        /// <summary>The page the user sees: the top modal page, or the current page of the navigation stack.</summary>
        public static Page? VisiblePage(Window window)
        {
            var page = window.Navigation.ModalStack.LastOrDefault() ?? window.Page;
            while (true)
            {
                switch (page)
                {
                    case NavigationPage nav: page = nav.CurrentPage; break;
                    case FlyoutPage flyout: page = flyout.Detail; break;
                    case TabbedPage tabs: page = tabs.CurrentPage; break;
                    default: return page;
                }
            }
        }

        static IEnumerable<Page> Pages(Page? root)
        {
            if (root is null) yield break;
            yield return root;
            foreach (var child in ((IElementController)root).LogicalChildren.OfType<Page>())
                foreach (var p in Pages(child)) yield return p;
        }

        static readonly System.Reflection.PropertyInfo IsPlatformEnabled =
            typeof(VisualElement).GetProperty("IsPlatformEnabled", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic)!;

        static void Attach(Page page, IMauiContext context)
        {
            if (page.Handler is not null) return;
            if (page is NavigationPage)
            {
                // On screen too, so its alerts show (Application.MainPage.DisplayAlert), but without a
                // handler: with one, NavigationPage would wait for a platform to finish each navigation.
                IsPlatformEnabled.SetValue(page, true);
                return;
            }
            var handler = new PageStandInHandler();
            handler.SetMauiContext(context);
            page.Handler = handler;
            page.Appearing += (_, _) => PhoneLog.Add("page", page.GetType().Name);
        }
    }

    /// <summary>A page on the phone's screen: no drawing, just the handler MAUI needs to consider it shown.</summary>
    internal sealed class PageStandInHandler() : ViewHandler<IView, object>(ViewMapper)
    {
        protected override object CreatePlatformView() => new();
    }

    /// <summary>The window on the phone's screen: gives it the MauiContext its alert manager subscribes with.</summary>
    internal sealed class WindowStandInHandler() : ElementHandler<IWindow, object>(ElementMapper)
    {
        protected override object CreatePlatformElement() => new();
    }

    /// <summary>Android's named text sizes, in sp.</summary>
    internal sealed class FontNamedSizeService : Microsoft.Maui.Controls.Internals.IFontNamedSizeService
    {
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10,
            NamedSize.Small => 14,
            NamedSize.Medium => 17,
            NamedSize.Large => 22,
            NamedSize.Body => 16,
            NamedSize.Header => 96,
            NamedSize.Title => 24,
            NamedSize.Subtitle => 16,
            NamedSize.Caption => 12,
            _ => 14,
        };
    }

    /// <summary>The Application's platform side: Quit ends the app.</summary>
    internal sealed class PhoneApplicationHandler() : ElementHandler<IApplication, object>(ElementMapper, Commands)
    {
        static readonly CommandMapper<IApplication, PhoneApplicationHandler> Commands = new(ElementCommandMapper)
        {
            ["Terminate"] = (_, _, _) => Phone.Quit(),
        };

        protected override object CreatePlatformElement() => new();
    }
}
