// Part of the launcher that stands in for the phone (Android host): what the phone's screen shows, as text.
// Walks the page the user sees (top popup, else top modal page, else the main page; tabs and navigation stacks)
// and writes an indented list of its visible elements; remembers them so commands can find what to act on.
using System.Collections;
using System.Text;
using Microsoft.Maui.Controls;
using Mopups.Pages;
using Mopups.Services;

namespace Lorvevo.Launcher
{
    /// <summary>A row of a list on the screen: the list, its item and the view made for it.</summary>
    public sealed record Row(Element List, object Item, Element View);

    public sealed class Screen
    {
        readonly StringBuilder _text = new();
        Screen(List<(Element, string)> elements = null, List<Row> rows = null) { Elements = elements ?? new(); Rows = rows ?? new(); }
        /// <summary>The visible elements in screen order, with the text a user would name them by.</summary>
        public List<(Element Element, string Text)> Elements { get; }
        /// <summary>The list rows in screen order: row n is Rows[n - 1].</summary>
        public List<Row> Rows { get; }
        public TabbedPage Tabs { get; private set; }
        public Page Page { get; private set; }
        public string Text => _text.ToString();

        public static Screen Of(Application app)
        {
            var s = new Screen();
            var popups = MopupService.Instance.PopupStack;
            var window = app?.Windows.FirstOrDefault();
            Page page = popups.Count > 0 ? popups[^1] : window?.ModalStack.Count > 0 ? window.ModalStack[^1] : window?.Page ?? app?.MainPage;
            if (page == null) s.Line(0, "(no page: the app shows nothing)");
            else s.PrintPage(page, 0);
            return s;
        }

        void Line(int depth, string text) => _text.Append(' ', depth * 2).AppendLine(text);

        void PrintPage(Page page, int depth)
        {
            switch (page)
            {
                case TabbedPage tabs:
                    Tabs = tabs;
                    Line(depth, "tabs: " + string.Join(" | ", tabs.Children.Select(c => TabTitle(c) + (c == tabs.CurrentPage ? " (current)" : ""))));
                    if (tabs.CurrentPage != null) PrintPage(tabs.CurrentPage, depth);
                    return;
                case NavigationPage nav:
                    if (nav.CurrentPage != null) PrintPage(nav.CurrentPage, depth);
                    return;
            }
            Page = page;
            var title = string.IsNullOrEmpty(page.Title) ? "" : " \"" + page.Title + "\"";
            Line(depth, "== " + (page is PopupPage ? "popup " : "") + page.GetType().Name + title + " ==");
            if (page is ContentPage cp && cp.Content != null) Print(cp.Content, depth + 1);
        }

        public static string TabTitle(Page p) => !string.IsNullOrEmpty(p.Title) ? p.Title : p is NavigationPage n ? n.RootPage?.Title ?? "" : p.GetType().Name;

        void Add(Element e, string text, int depth, string line)
        {
            Elements.Add((e, text));
            if (line != null) Line(depth, line);
        }

        static string Name(Element e) => !string.IsNullOrEmpty(e.StyleId) ? e.StyleId : e.AutomationId;
        static string Tag(Element e) => Name(e) is { Length: > 0 } n ? " #" + n : "";
        static bool Tappable(Element e) => e is View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().Any()
            || e.GetType().GetMethod("Tap", Type.EmptyTypes) != null;

        void Print(Element e, int depth, bool row = false)
        {
            if (e is VisualElement { IsVisible: false }) return;
            var mark = !row && Tappable(e) ? " (tap)" : "";
            switch (e)
            {
                case Label l:
                    var spans = l.FormattedText?.Spans;
                    var text = spans != null ? string.Concat(spans.Select(s => s.Text)) : l.Text;
                    if (string.IsNullOrWhiteSpace(text)) { if (mark != "") Add(e, Name(e), depth, "(label" + Tag(e) + ")" + mark); return; }
                    if (spans != null && spans.Any(s => s.GestureRecognizers.Count > 0))
                        mark += " (tap: " + string.Join(", ", spans.Where(s => s.GestureRecognizers.Count > 0).Select(s => s.Text)) + ")";
                    Add(e, text, depth, text.Replace("\r", "").Replace("\n", " / ") + mark);
                    if (spans != null) foreach (var s in spans) Elements.Add((s, s.Text));
                    return;
                case Button b:
                    var icon = string.IsNullOrEmpty(b.Text) && Name(e) == null && (b.ImageSource ?? Covered(b)?.Source) is { } image ? "image " + image : null;
                    Add(e, b.Text ?? Name(e) ?? icon, depth, "[" + (string.IsNullOrEmpty(b.Text) ? icon ?? "#" + Name(e) : b.Text) + "]" + (b.IsEnabled ? "" : " (disabled)"));
                    return;
                case ImageButton ib:
                    Add(e, Name(e), depth, "[" + (Name(e) ?? "image " + ib.Source) + "]");
                    return;
                case InputView input:
                    var kind = e is Editor ? "editor" : "entry";
                    var value = string.IsNullOrEmpty(input.Text) ? "(" + input.Placeholder + ")" : e is Entry { IsPassword: true } ? new string('*', input.Text.Length) : "\"" + input.Text + "\"";
                    Add(e, input.Text, depth, kind + Tag(e) + ": " + value + (input.IsEnabled && !input.IsReadOnly ? "" : " (read only)"));
                    Elements.Add((e, input.Placeholder));
                    return;
                case Switch sw:
                    Add(e, Name(e) ?? Beside(sw)?.Text, depth, "switch" + Tag(e) + ": " + (sw.IsToggled ? "on" : "off"));
                    return;
                case ActivityIndicator ai:
                    if (ai.IsRunning) Line(depth, "(busy)");
                    return;
                case ProgressBar pb:
                    Line(depth, "progress" + Tag(e) + ": " + (int)(pb.Progress * 100) + "%");
                    return;
                case Image img:
                    // the app shows check states as images: check_on_*.png (checked), circle*.png (unchecked)
                    var file = Path.GetFileName(img.Source?.ToString() ?? "");
                    var check = file.StartsWith("check") ? "[x] " : file.StartsWith("circle") ? "[ ] " : "";
                    if (mark != "" || check != "") Add(e, Name(e), depth, check + "(image" + (Tag(e) is { Length: > 0 } it ? it : " " + file) + ")" + mark);
                    return;
                case WebView web:
                    Line(depth, "web page: " + web.Source);
                    return;
                case ListView lv:
                    for (var i = 0; i < lv.TemplatedItems.Count; i++)
                        PrintRow(lv, ItemAt(lv.ItemsSource, i), lv.TemplatedItems[i], depth);
                    return;
                case CarouselView cv:
                    if (cv.RealizedItems.ElementAtOrDefault(cv.Position) is { } current)
                    {
                        Line(depth, "carousel: " + (cv.Position + 1) + " of " + cv.RealizedItems.Count);
                        Print(current, depth + 1);
                    }
                    return;
                case ItemsView items:
                    if (items.RealizedItems.Count == 0 && items.EmptyView is { } empty)
                        if (empty is View ev) Print(ev, depth); else Line(depth, empty.ToString());
                    for (var i = 0; i < items.RealizedItems.Count; i++)
                        PrintRow(items, ItemAt(items.ItemsSource, i), items.RealizedItems[i], depth);
                    return;
            }
            if (mark != "") Add(e, Name(e), depth++, "(area" + Tag(e) + ")" + mark);
            else if (Name(e) != null) Elements.Add((e, Name(e)));
            var bindable = e is Layout && BindableLayout.GetItemsSource(e) != null;
            foreach (var c in e.LogicalChildren.Where(c => c is not IGestureRecognizer).ToList())
                if (bindable && c is View) PrintRow(e, c.BindingContext, c, depth);
                else Print(c, depth);
        }

        void PrintRow(Element list, object item, Element view, int depth)
        {
            if (view is VisualElement { IsVisible: false }) return;
            Rows.Add(new Row(list, item, view));
            var number = Rows.Count;
            var inner = new Screen(Elements, Rows);
            switch (view)
            {
                case ViewCell vc when vc.View != null: inner.Print(vc.View, 0, true); break;
                case TextCell tc: inner.Add(tc, tc.Text, 0, tc.Text + (string.IsNullOrEmpty(tc.Detail) ? "" : " / " + tc.Detail)); break;
                default: inner.Print(view, 0, true); break;
            }
            var lines = inner.Text.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            Line(depth, number + ". " + (lines.Length == 0 ? "(row)" : string.Join(" | ", lines)));
        }

        /// <summary>The label in the same grid row as a switch: the text a user knows an unnamed switch by.</summary>
        static Label Beside(View v) => v.Parent is Grid g ? g.Children.OfType<Label>().FirstOrDefault(l => l.IsVisible && Grid.GetRow(l) == Grid.GetRow(v)) : null;

        /// <summary>The visible image a transparent button is laid over in its grid cell (the icon the user sees and touches).</summary>
        static Image Covered(Button b)
        {
            if (b.Parent is not Grid g) return null;
            var children = g.Children.OfType<View>().ToList();
            return children.Take(children.IndexOf(b)).OfType<Image>().LastOrDefault(i => i.IsVisible && Grid.GetRow(i) == Grid.GetRow(b) && Grid.GetColumn(i) == Grid.GetColumn(b));
        }

        static object ItemAt(IEnumerable source, int i) => source?.Cast<object>().ElementAtOrDefault(i);
    }
}
