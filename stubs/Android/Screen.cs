// Stand-in for the phone's screen, in the terminal: it shows the page Android's platform would show
// and lets a person use it. Each page gets IsPlatformEnabled and appearing/disappearing as a
// renderer gives them. All of it runs on the main thread.
namespace BriroVex.Stubs
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;
    using Xamarin.Forms;
    using Xamarin.Forms.Internals;

    public class Screen
    {
        private readonly Queue<AlertArguments> alerts = new Queue<AlertArguments>();
        private readonly List<(Element Element, Action<string> Use)> targets = new List<(Element, Action<string>)>();
        private readonly Dictionary<ItemsView, List<View>> rows = new Dictionary<ItemsView, List<View>>();
        private Application application;
        private Page shownRoot;
        private Page shownPage;
        private bool redraw;

        public static Screen Current { get; } = new Screen();

        public TextWriter Output { get; set; } = Console.Out;

        /// <summary>Starts the activity on the main thread, as Android does, and shows what it loads.</summary>
        public static Screen Start(Type activityType)
        {
            MainThread.Start(Current.OnIdle);
            MainThread.Invoke(() =>
            {
                ((global::Android.App.Activity)Activator.CreateInstance(activityType)).PerformCreate(null);
                return true;
            });
            return Current;
        }

        /// <summary>Reads the person's lines until "q" or the end of the input.</summary>
        public void Run(TextReader input)
        {
            string line;
            while ((line = input.ReadLine()) != null && line.Trim() != "q")
                Enter(line);
        }

        /// <summary>What the person types: N taps, "N text" types, b goes back, an empty line
        /// redraws; while an alert shows, any line answers it.</summary>
        public void Enter(string line)
        {
            MainThread.Invoke(() =>
            {
                Handle(line);
                redraw = true;
                return true;
            });
        }

        /// <summary>The screen as it is now.</summary>
        public string Frame()
        {
            return MainThread.Invoke(() =>
            {
                Sync();
                return Draw();
            });
        }

        internal void Show(Application app)
        {
            application = app;
            alerts.Clear();
            shownRoot = shownPage = null;
            redraw = true;
        }

        internal void Alert(AlertArguments alert)
        {
            MainThread.Post(() =>
            {
                alerts.Enqueue(alert);
                redraw = true;
            });
        }

        private void OnIdle()
        {
            Sync();
            if (redraw && application != null)
            {
                redraw = false;
                Output.WriteLine(Draw());
            }
        }

        /// <summary>Follows the page shown: appearing and disappearing as it changes.</summary>
        private void Sync()
        {
            var root = application?.MainPage;
            if (root == null)
                return;
            var page = Enable(root);
            if (root != shownRoot)
            {
                shownRoot?.SendDisappearing();
                shownRoot = root;
                root.SendAppearing();
            }
            if (page != shownPage)
            {
                shownPage?.SendDisappearing();
                shownPage = page;
                page.SendAppearing();
                redraw = true;
            }
        }

        /// <summary>The page shown inside page, each on the way enabled as its renderer would.</summary>
        private static Page Enable(Page page)
        {
            page.IsPlatformEnabled = true;
            switch (page)
            {
                case NavigationPage navigation:
                    return Enable(navigation.CurrentPage);
                case Shell shell:
                    var section = shell.CurrentItem.CurrentItem;
                    ((IShellContentController)section.CurrentItem).GetOrCreateContent();
                    return Enable(((IShellSectionController)section).PresentedPage);
                default:
                    return page;
            }
        }

        private void Handle(string line)
        {
            if (alerts.Count > 0)
            {
                var alert = alerts.Dequeue();
                // Any line takes Accept when the alert has one, so a two-button alert can't be
                // cancelled here, unlike Android's dialog, which shows both buttons.
                alert.SetResult(alert.Accept != null);
                return;
            }
            if (line.Trim() == "b")
            {
                application.MainPage.SendBackButtonPressed();
                return;
            }

            var parts = line.Split(new[] { ' ' }, 2);
            if (!int.TryParse(parts[0], out var number))
                return;
            if (number < 1 || number > targets.Count)
                Output.WriteLine($"There is no {number} on the screen.");
            else if (targets[number - 1].Element is VisualElement visual && !visual.IsEnabled)
                Output.WriteLine($"{number} is disabled.");
            else
                targets[number - 1].Use(parts.Length > 1 ? parts[1] : null);
        }

        private string Draw()
        {
            var text = new StringBuilder();
            targets.Clear();
            if (alerts.Count > 0)
            {
                var alert = alerts.Peek();
                text.AppendLine($"+-- {alert.Title} --").AppendLine(alert.Message).Append($"[Enter] {alert.Accept ?? alert.Cancel}");
                return text.ToString();
            }

            text.AppendLine($"==== {shownPage.Title} ====");
            if (application.MainPage is Shell shell)
            {
                var item = shell.CurrentItem;
                text.Append("Tabs:");
                foreach (var section in item.Items)
                {
                    var number = Target(section, _ => ((IShellItemController)item).ProposeSection(section, true));
                    text.Append($"  [{number}] {section.Title}{(section == item.CurrentItem ? " *" : string.Empty)}");
                }
                text.AppendLine();
            }
            Add(text, shownPage);
            text.Append("---- N: tap · N text: type · b: back · Enter: redraw · q: quit");
            return text.ToString();
        }

        /// <summary>The visible elements of element, in order.</summary>
        private void Add(StringBuilder text, Element element)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                return;

            switch (element)
            {
                case Label label:
                    var shown = label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text;
                    if (!string.IsNullOrEmpty(shown))
                        text.AppendLine(shown);
                    return;
                case Entry entry:
                    var entered = entry.IsPassword ? new string('*', entry.Text?.Length ?? 0) : entry.Text;
                    // A typed line replaces the text in one change and Completed is never raised,
                    // unlike Android, where each keystroke changes Text and the keyboard's done
                    // key raises Completed.
                    Line(text, entry, $"{entry.Placeholder}: {entered}", typed => entry.Text = typed ?? entry.Text);
                    return;
                case SearchBar searchBar:
                    Line(text, searchBar, $"{searchBar.Placeholder}: {searchBar.Text}", typed => searchBar.Text = typed ?? searchBar.Text);
                    return;
                case Button button:
                    Line(text, button, $"<{button.Text}>{(button.IsEnabled ? string.Empty : " (disabled)")}", _ => ((IButtonController)button).SendClicked());
                    return;
                case ActivityIndicator indicator:
                    if (indicator.IsRunning)
                        text.AppendLine("(working...)");
                    return;
                case Image image:
                    // Only a file source's name is shown, and other sources give empty brackets,
                    // unlike Android, which loads and draws the image.
                    text.AppendLine($"[image {(image.Source as FileImageSource)?.File}]");
                    return;
                case ItemsView list:
                    AddRows(text, list);
                    return;
            }
            foreach (var child in ((IElementController)element).LogicalChildren)
                Add(text, child);
        }

        /// <summary>A row a list item, made from the ItemTemplate with the item as its BindingContext
        /// and added to the list as a logical child, as the list's renderer does.</summary>
        private void AddRows(StringBuilder text, ItemsView list)
        {
            if (rows.TryGetValue(list, out var previous))
                previous.ForEach(list.RemoveLogicalChild);
            var made = rows[list] = new List<View>();

            foreach (var item in list.ItemsSource ?? Enumerable.Empty<object>())
            {
                var row = (View)list.ItemTemplate.CreateContent();
                row.BindingContext = item;
                list.AddLogicalChild(row);
                made.Add(row);

                var rowText = new StringBuilder();
                Add(rowText, row);
                var tap = row.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
                // A row answers only through its TapGestureRecognizer and tapping it never sets
                // the list's selection, unlike Android's CollectionView, whose rows set
                // SelectedItem when selection is on.
                Line(text, row, rowText.ToString().Trim().Replace(Environment.NewLine, " | "), _ => tap?.SendTapped(row));
            }
        }

        private void Line(StringBuilder text, Element element, string shown, Action<string> use)
        {
            text.AppendLine($"[{Target(element, use)}] {shown}");
        }

        private int Target(Element element, Action<string> use)
        {
            targets.Add((element, use));
            return targets.Count;
        }
    }
}
