// Stand-in for the phone's touch screen (and the camera's view): what the screen shows (the top popup,
// or the page with its title view) and the user's touches on it: tap, hold, type, check, step, the
// hardware Back button, and a QR code held in front of the camera. Each acts on the UI thread; a touch
// that finds nothing showing its text throws InvalidOperationException.
using System.Reflection;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using ZXing.Net.Maui.Controls;

namespace StandIn
{
    public static class TouchScreen
    {
        /// <summary>The popups open over the page, newest first.</summary>
        public static IEnumerable<Popup> Popups => Phone.Popups.Reverse();

        /// <summary>What the user sees, in order: the newest popup if one is open, else the page and its title view; hidden views left out.</summary>
        public static IReadOnlyList<Element> Screen() => UiThread.Run(() =>
        {
            if (Popups.FirstOrDefault() is { Content: { } content })
                return Descendants(content).ToList();
            var page = Phone.CurrentPage!;
            var titleView = NavigationPage.GetTitleView(page);
            return Descendants(page).Concat(titleView == null ? [] : Descendants(titleView)).Distinct().ToList();
        });

        static IEnumerable<Element> Descendants(Element root)
        {
            if (root is VisualElement { IsVisible: false })
                yield break;
            yield return root;
            foreach (var child in ((IVisualTreeElement)root).GetVisualChildren().OfType<Element>())
                foreach (var element in Descendants(child))
                    yield return element;
        }

        public static T Find<T>(Func<T, bool>? match = null) where T : Element =>
            UiThread.Run(() => Screen().OfType<T>().First(e => match?.Invoke(e) ?? true));

        static InvalidOperationException NothingShowing(string text) =>
            new($"Nothing showing \"{text}\" on {Popups.FirstOrDefault()?.GetType().Name ?? Phone.CurrentPage?.GetType().Name}");

        /// <summary>
        /// Taps what shows <paramref name="text"/>: a button (through its tap gesture where it has one), a
        /// view whose tap gesture carries the text as its parameter or that shows (or holds a label with)
        /// the text, a list item, or a picker's item.
        /// </summary>
        public static void Tap(string text) => UiThread.Run(() =>
        {
            foreach (var element in Screen())
            {
                if (element is not View { IsEnabled: true } view)
                    continue;
                var tap = TapGesture(view);
                if (view is Button button && button.Text == text && tap == null)
                {
                    button.SendClicked();
                    return;
                }
                if (tap != null && (Equals(tap.CommandParameter, text) || Text(view) == text || Descendants(view).OfType<Label>().Any(l => l.Text == text)))
                {
                    Tap(view, tap);
                    return;
                }
            }
            switch (Lines().FirstOrDefault(l => l.Kind == "item" && l.Text == text && l.View is VisualElement { IsEnabled: true }).View)
            {
                case Button item: item.SendClicked(); break;
                case Picker picker: picker.SelectedItem = text; break;
                default: throw NothingShowing(text);
            }
        });

        static TapGestureRecognizer? TapGesture(View view) => view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();

        static readonly MethodInfo SendTapped = typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.Instance | BindingFlags.NonPublic)!;

        static void Tap(View view, TapGestureRecognizer tap) => SendTapped.Invoke(tap, [view, null]);

        /// <summary>Taps the view (its tap gesture).</summary>
        public static void TapView(View view) => UiThread.Run(() => Tap(view, TapGesture(view)!));

        /// <summary>Holds down the button or list item showing <paramref name="text"/> for two seconds: a long press. As on Android, the release also clicks it.</summary>
        public static async Task HoldAsync(string text)
        {
            var button = UiThread.Run(() => Lines().Select(l => l.View).OfType<Button>().FirstOrDefault(b => b.IsEnabled && b.Text == text)) ?? throw NothingShowing(text);
            UiThread.Run(button.SendPressed);
            await Task.Delay(TimeSpan.FromSeconds(2));
            UiThread.Run(() => { button.SendReleased(); button.SendClicked(); });
        }

        /// <summary>The entries on screen, numbered from 1 in <see cref="Show"/>.</summary>
        public static IReadOnlyList<Entry> Entries() => UiThread.Run(() => Screen().OfType<Entry>().ToList());

        /// <summary>Types into the entry: its text becomes <paramref name="text"/>.</summary>
        public static void Type(Entry entry, string text) => UiThread.Run(() => entry.Text = text);

        public static void Type(int number, string text)
        {
            var entries = Entries();
            if (number < 1 || number > entries.Count)
                throw new InvalidOperationException($"No entry {number}: {entries.Count} on screen");
            Type(entries[number - 1], text);
        }

        /// <summary>Checks the radio button showing <paramref name="text"/>, or flips the check box beside a label showing it.</summary>
        public static void Check(string text) => UiThread.Run(() =>
        {
            if (Screen().OfType<RadioButton>().FirstOrDefault(r => r.IsEnabled && Equals(r.Content, text)) is { } radio)
                radio.IsChecked = true;
            else if (Screen().OfType<CheckBox>().FirstOrDefault(c => c.IsEnabled && Text(c) == text) is { } box)
                box.IsChecked = !box.IsChecked;
            else
                throw NothingShowing(text);
        });

        /// <summary>Sets the stepper on screen to <paramref name="value"/>.</summary>
        public static void Step(double value) => UiThread.Run(() =>
            (Screen().OfType<Stepper>().FirstOrDefault() ?? throw new InvalidOperationException("No stepper on screen")).Value = value);

        /// <summary>The hardware Back button: the window hands it to the page on screen.</summary>
        public static bool Back() => UiThread.Run(() => ((IWindow)Phone.Window!).BackButtonClicked());

        /// <summary>The camera on screen sees a QR code holding <paramref name="text"/>; true when it read and reported it.</summary>
        public static Task<bool> ScanAsync(string text)
        {
            var camera = UiThread.Run(() => Screen().OfType<CameraBarcodeReaderView>().FirstOrDefault()) ?? throw NothingShowing("a camera");
            var picture = QrCode(text);
            return camera.SeeAsync(picture.Pixels, picture.Width, picture.Height);
        }

        /// <summary>A QR code holding <paramref name="text"/>, as the camera sees it (32-bit BGRA pixels).</summary>
        public static ZXing.Rendering.PixelData QrCode(string text) =>
            new ZXing.BarcodeWriterPixelData { Format = ZXing.BarcodeFormat.QR_CODE, Options = new() { Width = 300, Height = 300 } }.Write(text);

        /// <summary>
        /// The buttons of the lists on screen: a screen draws each CollectionView item from its
        /// template, so each item is made here the same way.
        /// </summary>
        public static List<Button> ListButtons() => UiThread.Run(() => Screen().OfType<CollectionView>().SelectMany(Items).ToList());

        static IEnumerable<Button> Items(CollectionView list) => (list.ItemsSource ?? Array.Empty<object>()).Cast<object>().Select(item =>
        {
            var view = (View)list.ItemTemplate.CreateContent();
            view.BindingContext = item;
            return Descendants(view).OfType<Button>().Single();
        });

        /// <summary>The text a view shows; a check box shows the label beside it, an icon the name its tap passes.</summary>
        static string? Text(Element element) => element switch
        {
            Label label => label.Text,
            Button button => button.Text,
            Entry entry => entry.Text,
            RadioButton radio => radio.Content as string,
            CheckBox box => (box.Parent as Layout)?.OfType<Label>().FirstOrDefault()?.Text,
            View view when TapGesture(view)?.CommandParameter is string name => name,
            _ => null,
        };

        /// <summary>
        /// Whether an enabled view on screen shows <paramref name="text"/>: its text, or its line of
        /// <see cref="Show"/> after the kind (a radio button "(x) Tap", a check box "[x] Sound on").
        /// </summary>
        public static bool Shows(string text) => UiThread.Run(() =>
            Lines().Any(l => l.View is VisualElement { IsEnabled: true } && (l.Text == text || Text(l.View) == text)));

        /// <summary>Waits until the screen shows <paramref name="text"/>; false after <paramref name="timeout"/>.</summary>
        public static async Task<bool> WaitForAsync(string text, TimeSpan timeout)
        {
            var end = DateTime.UtcNow + timeout;
            while (!Shows(text))
            {
                if (DateTime.UtcNow > end)
                    return false;
                await Task.Delay(50);
            }
            return true;
        }

        /// <summary>What the screen shows, one line each: the page or top popup, then its labels, buttons, icons, entries, radio buttons, check boxes, steppers, pickers and the items of its lists.</summary>
        public static string Show() => UiThread.Run(() =>
            string.Join(Environment.NewLine + "  ", Lines().Select(l => $"{l.Kind}: {l.Text}{(l.View is VisualElement { IsEnabled: false } ? " (disabled)" : "")}")
                .Prepend((Popups.FirstOrDefault() as Element ?? Phone.CurrentPage)?.GetType().Name ?? "nothing")));

        static IEnumerable<(Element View, string Kind, string Text)> Lines()
        {
            int entry = 0;
            foreach (var element in Screen())
            {
                switch (element)
                {
                    case Label { Text.Length: > 0 } label: yield return (label, "label", label.Text); break;
                    case Label: break;
                    case Button button: yield return (button, "button", button.Text); break;
                    case Entry e: yield return (e, "entry " + ++entry, e.Text); break;
                    case RadioButton radio: yield return (radio, "radio", $"({(radio.IsChecked ? "x" : " ")}) {Text(radio)}"); break;
                    case CheckBox box: yield return (box, "check", $"[{(box.IsChecked ? "x" : " ")}] {Text(box)}"); break;
                    case Stepper stepper: yield return (stepper, "stepper", $"{stepper.Value} ({stepper.Minimum} to {stepper.Maximum})"); break;
                    case Picker picker:
                        yield return (picker, "picker", (picker.SelectedItem ?? picker.Title)?.ToString() ?? "");
                        foreach (var item in picker.Items)
                            yield return (picker, "item", item);
                        break;
                    case CollectionView list:
                        foreach (var item in Items(list))
                            yield return (item, "item", item.Text);
                        break;
                    case View view when Text(view) is { } name: yield return (view, "icon", name); break;
                }
            }
        }
    }
}
