// Part of the launcher that stands in for the phone (Android host): the user's fingers and keyboard.
// One command a line (tap, longpress, type, pick, swipe, pull, scroll, tab, back, show, wait, network, notification, alarms, work, quit);
// each acts on the screen as a touch would, lets the UI thread run until the app is idle, and answers with the new screen.
using System.Reflection;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;

namespace Lorvevo.Launcher
{
    public class Commands
    {
        public const string Help = "commands: tap <text|name> | longpress <text|name> | type <entry text|placeholder|name> = <text> | pick <row> | swipe left|right | pull | scroll | tab <title> | back | show | wait <seconds> | network wifi|mobile|none | notification <number> [button id] | alarms | work | quit";

        /// <summary>How long the UI thread must stay without work before the screen is read (async continuations, HTTP answers).</summary>
        public int QuietMs { get; set; } = 200;
        public Func<bool> Back { get; set; } = () => Application.Current?.SendBackButtonPressed() == true;
        public bool Quit { get; private set; }

        /// <summary>Runs the UI thread until nothing is queued for QuietMs; app errors are returned as lines (the app keeps running).</summary>
        public string Pump(int? quietMs = null, TimeSpan? timeout = null)
        {
            try
            {
                return UiDispatcher.Main.RunUntilIdle(timeout ?? TimeSpan.FromSeconds(10), quietMs ?? QuietMs) ? "" : "(the app is still busy)\n";
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                var inner = e is AggregateException a ? a.InnerExceptions : [e];
                return string.Concat(inner.Select(x => "! app error: " + x.GetType().Name + ": " + x.Message + "\n"));
            }
        }

        public string Show() => Screen.Of(Application.Current).Text;

        /// <summary>Executes one command line; returns what the user sees afterwards (or an error line).</summary>
        public string Run(string line)
        {
            line = line?.Trim() ?? "quit";
            if (line.Length == 0) return "";
            var space = line.IndexOf(' ');
            var verb = (space < 0 ? line : line[..space]).ToLowerInvariant();
            var arg = space < 0 ? "" : line[(space + 1)..].Trim();
            var screen = Screen.Of(Application.Current);
            string error;
            try
            {
                error = verb switch
                {
                    "tap" => Tap(screen, arg, false),
                    "longpress" => Tap(screen, arg, true),
                    "type" => TypeText(screen, arg),
                    "pick" => Pick(screen, arg),
                    "swipe" => Swipe(screen, arg),
                    "pull" => Pull(screen),
                    "scroll" => Scroll(screen),
                    "tab" => Tab(screen, arg),
                    "back" => Back() ? null : "(back: nothing to go back to)",
                    "show" => null,
                    "network" => Network(arg),
                    "notification" => Notification(arg),
                    "alarms" => Android.StandIn.AndroidHost.Alarms.RunDue(true) > 0 ? null : "(no alarm set)",
                    "work" => RunWork(),
                    "wait" => double.TryParse(arg, System.Globalization.CultureInfo.InvariantCulture, out var s)
                        ? Pump((int)(s * 1000), TimeSpan.FromSeconds(s)) is ['!', ..] r ? r.TrimEnd() : null : "wait <seconds>",
                    "quit" or "exit" => Stop(),
                    _ => Help,
                };
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                error = "! app error: " + e.GetType().Name + ": " + e.Message;
            }
            if (Quit) return "";
            if (error == Help) return Help + "\n";
            var pumped = Pump();
            return (error == null ? "" : error + "\n") + pumped + Show();
        }

        string Stop() { Quit = true; return null; }

        /// <summary>The phone's network: Wi-Fi, mobile data only, or none.</summary>
        static string Network(string kind)
        {
            switch (kind.ToLowerInvariant())
            {
                case "wifi": Microsoft.Maui.Networking.Connectivity.SetState(Microsoft.Maui.Networking.NetworkAccess.Internet, Microsoft.Maui.Networking.ConnectionProfile.WiFi); return null;
                case "mobile": Microsoft.Maui.Networking.Connectivity.SetState(Microsoft.Maui.Networking.NetworkAccess.Internet, Microsoft.Maui.Networking.ConnectionProfile.Cellular); return null;
                case "none": Microsoft.Maui.Networking.Connectivity.SetState(Microsoft.Maui.Networking.NetworkAccess.None); return null;
            }
            return "network wifi|mobile|none";
        }

        /// <summary>A finger on notification #n (as printed): on the notification itself, or on one of its buttons (view id name).</summary>
        static string Notification(string arg)
        {
            var words = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || !int.TryParse(words[0], out var id)) return "notification <number> [button id]";
            var manager = Android.App.NotificationManager.Default;
            if (words.Length == 1) return manager.Tap(id) ? null : "(no notification #" + id + " to tap)";
            var button = Android.Content.Res.Resources.System.GetIdentifier(words[1], "id", Android.StandIn.Device.PackageName);
            return button != 0 && manager.Press(id, button) ? null : "(notification #" + id + " has no button " + words[1] + ")";
        }

        /// <summary>The enqueued work's time has come: each request's worker runs on a worker thread while the UI thread goes on.</summary>
        static string RunWork()
        {
            var ran = 0;
            UiDispatcher.Main.Run(() => Task.Run(() => ran = Android.StandIn.AndroidHost.Work.RunAll().Count), TimeSpan.FromMinutes(5));
            return ran > 0 ? null : "(no work enqueued)";
        }

        static Element Find(Screen screen, string name, Func<Element, bool> filter = null)
        {
            var c = screen.Elements.Where(x => x.Text != null && (filter == null || filter(x.Element))).ToList();
            return c.FirstOrDefault(x => x.Text.Equals(name, StringComparison.OrdinalIgnoreCase)).Element
                ?? c.FirstOrDefault(x => x.Text.StartsWith(name, StringComparison.OrdinalIgnoreCase)).Element
                ?? c.FirstOrDefault(x => x.Text.Contains(name, StringComparison.OrdinalIgnoreCase)).Element;
        }

        static string Tap(Screen screen, string name, bool longPress)
        {
            if (name.Length == 0) return (longPress ? "longpress" : "tap") + " <text or name>";
            var e = Find(screen, name);
            if (e == null) return "(nothing called \"" + name + "\" on the screen)";
            if (longPress) return LongPress(e) ? null : "(\"" + name + "\" has no long press)";
            if (e is Button { IsEnabled: false }) return "(\"" + name + "\" is disabled)";
            switch (e)
            {
                case Switch sw: sw.IsToggled = !sw.IsToggled; return null;
                case InputView iv: iv.Focus(); return null;
            }
            for (var x = e; x != null && x is not Page; x = x.Parent)
            {
                if (Touch(x, false) || Overlay(x) is { } over && Touch(over, false)) return null;
                if (screen.Rows.LastOrDefault(r => r.View == x) is { } row) return PickRow(row);
                if (Covering(x) is { } cover && Touch(cover, false)) return null;
            }
            return "(\"" + name + "\" does nothing when tapped)";
        }

        /// <summary>A textless button over the same grid cells as the element (a label or image, which lets touches through): the finger hits it.</summary>
        static Button Covering(Element e) => e is View v && v.Parent is Grid g
            ? g.Children.OfType<Button>().Reverse().FirstOrDefault(b => b != v && b.IsVisible && string.IsNullOrEmpty(b.Text)
                && Within(Grid.GetRow(v), Grid.GetRow(b), Grid.GetRowSpan(b)) && Within(Grid.GetColumn(v), Grid.GetColumn(b), Grid.GetColumnSpan(b)))
            : null;

        static bool Within(int i, int start, int span) => i >= start && i < start + Math.Max(span, 1);

        /// <summary>A tappable view laid over e in the same grid cell (later in the grid, so on top): it gets the touch.</summary>
        static View Overlay(Element e)
        {
            if (e is not View v || v.Parent is not Grid g) return null;
            var children = g.Children.OfType<View>().ToList();
            int row = Grid.GetRow(v), col = Grid.GetColumn(v);
            return children.Skip(children.IndexOf(v) + 1).LastOrDefault(c => c.IsVisible && c.GestureRecognizers.OfType<TapGestureRecognizer>().Any()
                && Grid.GetRow(c) <= row && row < Grid.GetRow(c) + Grid.GetRowSpan(c) && Grid.GetColumn(c) <= col && col < Grid.GetColumn(c) + Grid.GetColumnSpan(c));
        }

        static bool LongPress(Element e)
        {
            for (var x = e; x != null && x is not Page; x = x.Parent)
                if (Touch(x, true)) return true;
            return false;
        }

        /// <summary>A touch on one element, as the platform delivers it: a button's click, a tap gesture, the element's native view
        /// (handlers' Click/LongClick), else the app's own entry point on a custom view (TappableGrid.Tap/LongPress). False if none.</summary>
        static bool Touch(Element e, bool longPress)
        {
            if (!longPress)
                switch (e)
                {
                    case Button b: b.SendClicked(); return true;
                    case ImageButton ib: ib.SendClicked(); return true;
                    case GestureElement or View when ((e as View)?.GestureRecognizers ?? ((GestureElement)e).GestureRecognizers).OfType<TapGestureRecognizer>().FirstOrDefault() is { } g:
                        g.SendTapped(e); return true;
                }
            var method = longPress ? "LongPress" : "Tap";
            var view = e.Handler?.PlatformView;
            if (view != null) return view.GetType().GetMethod(longPress ? "PerformLongClick" : "PerformClick", Type.EmptyTypes)?.Invoke(view, null) is true;
            if (e.GetType().GetMethod(method, BindingFlags.Public | BindingFlags.Instance, Type.EmptyTypes) is not { } m) return false;
            m.Invoke(e, null);
            return true;
        }

        static string TypeText(Screen screen, string arg)
        {
            var eq = arg.IndexOf('=');
            if (eq < 0) return "type <entry> = <text>";
            var name = arg[..eq].Trim();
            var text = arg[(eq + 1)..].TrimStart();
            if (Find(screen, name, e => e is InputView) is not InputView input) return "(no entry called \"" + name + "\" on the screen)";
            if (!input.IsEnabled || input.IsReadOnly) return "(\"" + name + "\" is read only)";
            input.Focus();
            input.Text = text;
            input.Unfocus();
            return null;
        }

        static string Pick(Screen screen, string arg)
        {
            if (!int.TryParse(arg, out var n) || n < 1 || n > screen.Rows.Count) return "(no row " + arg + "; rows 1 to " + screen.Rows.Count + ")";
            return PickRow(screen.Rows[n - 1]);
        }

        /// <summary>A tap on a list row: the list's tap/selection events, else the row's own tap gesture.</summary>
        static string PickRow(Row row)
        {
            switch (row.List)
            {
                case ListView lv: lv.SendItemTapped(row.Item); return null;
                case SelectableItemsView sv when sv.SelectionMode != SelectionMode.None: sv.SelectedItem = row.Item; return null;
            }
            return Descendants(row.View).Any(x => Touch(x, false)) ? null : "(the row does nothing when tapped)";
        }

        static IEnumerable<Element> Descendants(Element e)
        {
            if (e is VisualElement { IsVisible: false }) yield break;
            yield return e;
            foreach (var c in e.LogicalChildren)
                foreach (var d in Descendants(c)) yield return d;
        }

        static string Swipe(Screen screen, string arg)
        {
            var carousel = screen.Page == null ? null : Descendants(screen.Page).OfType<CarouselView>().FirstOrDefault();
            if (carousel == null) return "(nothing to swipe)";
            carousel.SendSwipe(arg.StartsWith("r", StringComparison.OrdinalIgnoreCase) ? -1 : 1);
            return null;
        }

        /// <summary>A pull down on the first list that refreshes so: a RefreshView, or a ListView with pull to refresh.</summary>
        static string Pull(Screen screen)
        {
            switch (screen.Page == null ? null : Descendants(screen.Page).FirstOrDefault(x => x is RefreshView { IsEnabled: true } or ListView { IsPullToRefreshEnabled: true }))
            {
                case RefreshView rv: rv.SendRefresh(); return null;
                case ListView lv: lv.BeginRefresh(); return null;
            }
            return "(nothing to pull on this screen)";
        }

        /// <summary>The first list is scrolled to its end: each of its rows appears in turn, the last one last.</summary>
        static string Scroll(Screen screen)
        {
            if ((screen.Page == null ? null : Descendants(screen.Page).OfType<ListView>().FirstOrDefault()) is not { } list) return "(no list to scroll)";
            foreach (var item in list.ItemsSource?.Cast<object>().ToList() ?? []) list.SendItemAppearing(item);
            return null;
        }

        static string Tab(Screen screen, string title)
        {
            if (screen.Tabs == null) return "(no tabs on this screen)";
            var page = screen.Tabs.Children.FirstOrDefault(p => Screen.TabTitle(p).Equals(title, StringComparison.OrdinalIgnoreCase))
                ?? screen.Tabs.Children.FirstOrDefault(p => Screen.TabTitle(p).StartsWith(title, StringComparison.OrdinalIgnoreCase));
            if (page == null) return "(no tab \"" + title + "\")";
            screen.Tabs.CurrentPage = page;
            return null;
        }
    }
}
