// Stand-in for the CommunityToolkit.Maui package (v1 popup API), which no registry here serves.
// A popup is an Element with one Content view; a page shows it and the task of ShowPopupAsync ends
// with the result given to Close. There is no screen: the host (the phone stand-in) learns of each
// popup through PopupExtensions.PopupShown.
using CommunityToolkit.Maui.Core;
using LayoutAlignment = Microsoft.Maui.Primitives.LayoutAlignment;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Views")]

namespace CommunityToolkit.Maui.Views
{
    [ContentProperty(nameof(Content))]
    public class Popup : Element
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(Popup),
            propertyChanged: (b, o, n) => ((Popup)b).OnContentChanged(o as View, n as View));
        public static readonly BindableProperty ColorProperty = BindableProperty.Create(nameof(Color), typeof(Color), typeof(Popup), Colors.LightGray);
        public static readonly BindableProperty CanBeDismissedByTappingOutsideOfPopupProperty =
            BindableProperty.Create(nameof(CanBeDismissedByTappingOutsideOfPopup), typeof(bool), typeof(Popup), true);
        public static readonly BindableProperty HorizontalOptionsProperty = BindableProperty.Create(nameof(HorizontalOptions), typeof(LayoutAlignment), typeof(Popup), LayoutAlignment.Center);
        public static readonly BindableProperty VerticalOptionsProperty = BindableProperty.Create(nameof(VerticalOptions), typeof(LayoutAlignment), typeof(Popup), LayoutAlignment.Center);

        public View? Content { get => (View?)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
        public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
        public bool CanBeDismissedByTappingOutsideOfPopup { get => (bool)GetValue(CanBeDismissedByTappingOutsideOfPopupProperty); set => SetValue(CanBeDismissedByTappingOutsideOfPopupProperty, value); }
        public LayoutAlignment HorizontalOptions { get => (LayoutAlignment)GetValue(HorizontalOptionsProperty); set => SetValue(HorizontalOptionsProperty, value); }
        public LayoutAlignment VerticalOptions { get => (LayoutAlignment)GetValue(VerticalOptionsProperty); set => SetValue(VerticalOptionsProperty, value); }

        public event EventHandler<PopupClosedEventArgs>? Closed;

        /// <summary>Closes the popup; the task of ShowPopupAsync ends with <paramref name="result"/>.</summary>
        public void Close(object? result = null)
        {
            if (!PopupExtensions.Remove(this))
                return;
            Parent = null;
            Closed?.Invoke(this, new PopupClosedEventArgs(result, false));
        }

        void OnContentChanged(View? oldContent, View? newContent)
        {
            if (oldContent != null)
                RemoveLogicalChild(oldContent);
            if (newContent != null)
                AddLogicalChild(newContent);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (Content != null)
                SetInheritedBindingContext(Content, BindingContext);
        }
    }

    public static class PopupExtensions
    {
        static readonly List<Popup> open = new();

        /// <summary>Raised on the page's thread when a page shows a popup (the host's view of the screen).</summary>
        public static event Action<Page, Popup>? PopupShown;

        public static void ShowPopup(this Page page, Popup popup)
        {
            lock (open)
                open.Add(popup);
            popup.Parent = page;
            PopupShown?.Invoke(page, popup);
        }

        public static Task<object?> ShowPopupAsync(this Page page, Popup popup)
        {
            var closed = new TaskCompletionSource<object?>(TaskCreationOptions.RunContinuationsAsynchronously);
            popup.Closed += (s, e) => closed.TrySetResult(e.Result);
            page.ShowPopup(popup);
            return closed.Task;
        }

        internal static bool Remove(Popup popup)
        {
            lock (open)
                return open.Remove(popup);
        }
    }
}

namespace CommunityToolkit.Maui.Core
{
    public class PopupClosedEventArgs : EventArgs
    {
        public PopupClosedEventArgs(object? result, bool wasDismissedByTappingOutsideOfPopup)
        {
            Result = result;
            WasDismissedByTappingOutsideOfPopup = wasDismissedByTappingOutsideOfPopup;
        }

        public object? Result { get; }
        public bool WasDismissedByTappingOutsideOfPopup { get; }
    }
}

namespace CommunityToolkit.Maui
{
    public static class AppBuilderExtensions
    {
        /// <summary>The real package registers its popup handlers here; without a screen there is nothing to register.</summary>
        public static MauiAppBuilder UseMauiCommunityToolkit(this MauiAppBuilder builder) => builder;
    }
}

// The app imports these namespaces without using a type from them; a referenced assembly's
// namespace is only visible to the compiler when it holds a public type.
namespace CommunityToolkit.Maui.Behaviors { public static class BehaviorsNamespace { } }
namespace CommunityToolkit.Maui.Core.Primitives { public static class PrimitivesNamespace { } }
namespace CommunityToolkit.Maui.Extensions { public static class ExtensionsNamespace { } }
