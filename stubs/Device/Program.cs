// Stand-in for the phone itself. It starts the Android head as Android does (MainApplication, then
// MainActivity), runs the phone's main loop, on which BeginInvokeOnMainThread and the main
// thread's SynchronizationContext post their work, and takes the user's typed commands, one a line
// on standard input (see the README): it reads the pages that the app shows, taps, types, pushes
// messages and shows what the app puts on the screen, in alerts, toasts and the shade.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Android.Content;
using Android.Runtime;
using Android.Stubs;
using Norrozo.Norvevia.Common.Helper;
using Norrozo.Norvevia.Messenger.Droid;
using Plugin.FirebasePushNotification;
using Plugin.LocalNotification;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Norrozo.Stubs.Device
{
    internal class MainLoopContext : SynchronizationContext
    {
        private readonly BlockingCollection<Action> queue;

        public MainLoopContext(BlockingCollection<Action> queue)
        {
            this.queue = queue;
        }

        public override void Post(SendOrPostCallback d, object state) => queue.Add(() => d(state));

        public override SynchronizationContext CreateCopy() => this;
    }

    public static class Program
    {
        private static readonly BlockingCollection<Action> loop = new BlockingCollection<Action>();
        private static readonly StringBuilder log = new StringBuilder();
        private static int mark;
        private static MainApplication application;
        private static MainActivity activity;
        private static Cell heldCell;

        public static void Main()
        {
            // The app keeps its data in the Personal folder, which on Linux is $HOME/Documents.
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.DoNotVerify));
            Phone.MainThread = Thread.CurrentThread;
            Phone.Post = loop.Add;
            Phone.Output = Print;
            SynchronizationContext.SetSynchronizationContext(new MainLoopContext(loop));
            AppDomain.CurrentDomain.UnhandledException += (s, e) => Print("[crash] " + e.ExceptionObject);

            loop.Add(() =>
            {
                application = new MainApplication(IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
                application.OnCreate();
                StartActivity(new Intent());
            });
            new Thread(ReadCommands) { IsBackground = true }.Start();

            foreach (var action in loop.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    // An exception from any posted action is printed, and the loop goes on with
                    // the next action. On Android, an uncaught exception on the main thread ends
                    // the app.
                    Print("[crash] " + ex);
                }
            }
        }

        private static void Print(string line)
        {
            lock (log)
            {
                log.AppendLine(line);
                Console.WriteLine(line);
            }
        }

        private static void StartActivity(Intent intent)
        {
            activity = new MainActivity { Intent = intent };
            activity.PerformCreate(null);
            activity.PerformStart();
            activity.PerformResume();
        }

        /// <summary>Runs the function on the main loop and waits for its result.</summary>
        private static T Invoke<T>(Func<T> function)
        {
            T result = default;
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                loop.Add(() =>
                {
                    try
                    {
                        result = function();
                    }
                    catch (Exception ex)
                    {
                        error = ex;
                    }
                    done.Set();
                });
                done.Wait();
            }
            if (error != null)
            {
                throw error;
            }
            return result;
        }

        private static void Invoke(Action action) => Invoke(() => { action(); return 0; });

        private static void ReadCommands()
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0)
                {
                    continue;
                }
                var space = line.IndexOf(' ');
                var command = space < 0 ? line : line.Substring(0, space);
                var argument = space < 0 ? string.Empty : line.Substring(space + 1);
                if (command == "quit")
                {
                    break;
                }
                try
                {
                    Run(command, argument);
                }
                catch (Exception ex)
                {
                    Print($"[error] {line}: {ex.Message}");
                }
            }
            Invoke(() => { });
            Environment.Exit(0);
        }

        private static int Number(string argument) => int.Parse(argument.Split(' ')[0]);

        private static void Run(string command, string argument)
        {
            switch (command)
            {
                case "screen":
                    Print(string.Join(Environment.NewLine, Invoke(() => Screen(out _, out _, out _, out _))) + Environment.NewLine);
                    break;
                case "menu":
                    Invoke(() => Menu(argument));
                    break;
                case "type":
                    var entryText = argument.Contains(' ') ? argument.Substring(argument.IndexOf(' ') + 1) : string.Empty;
                    Invoke(() => { Screen(out var entries, out _, out _, out _); entries[Number(argument) - 1].Text = entryText; });
                    break;
                case "tap":
                    Invoke(() => { Screen(out _, out var buttons, out _, out _); buttons[Number(argument) - 1].SendClicked(); });
                    break;
                case "toolbar":
                    Invoke(() => { Screen(out _, out _, out _, out var toolbar); ((IMenuItemController)toolbar[Number(argument) - 1]).Activate(); });
                    break;
                case "select":
                    Invoke(() =>
                    {
                        Screen(out _, out _, out var rows, out _);
                        var (listView, index) = rows[Number(argument) - 1];
                        listView.NotifyRowTapped(index, null);
                    });
                    break;
                case "hold":
                    Invoke(() =>
                    {
                        Screen(out _, out _, out var rows, out _);
                        var (listView, index) = rows[Number(argument) - 1];
                        heldCell = Cell(listView, index);
                        var number = 0;
                        foreach (var item in heldCell.ContextActions)
                            Print($"[action {++number}] {item.Text}{(item.IsEnabled ? "" : " (disabled)")}");
                    });
                    break;
                case "action":
                    Invoke(() => ((IMenuItemController)heldCell.ContextActions[Number(argument) - 1]).Activate());
                    break;
                case "back":
                    Invoke(() => activity?.OnBackPressed());
                    break;
                case "answer":
                    // A person at a real Xamarin.Forms alert can only press one of its buttons.
                    // Here any typed text closes the alert: text other than Accept gives false.
                    // For an action sheet, the typed text is returned as the result even when it
                    // names no button.
                    if (!Invoke(() => Phone.Answer(argument)))
                        Print("[error] no alert is open");
                    break;
                case "push":
                    var json = File.ReadAllText(argument);
                    var data = new Dictionary<string, object> { { "gzip", CompressionHelper.GZipCompress(json) } };
                    Invoke(() => CrossFirebasePushNotification.Current.Receive(data));
                    break;
                case "token":
                    Invoke(() => CrossFirebasePushNotification.Current.RefreshToken(argument));
                    break;
                case "notifications":
                    foreach (var request in Invoke(() => Phone.Shade.Values.ToList()))
                        Print(Phone.Describe(request));
                    break;
                case "open":
                    Invoke(() => Open(Number(argument)));
                    break;
                case "pause":
                    Invoke(() => activity?.PerformPause());
                    break;
                case "resume":
                    // Android resumes only an activity that is paused. This command calls
                    // PerformResume whatever state the activity is in.
                    Invoke(() => activity?.PerformResume());
                    break;
                case "close":
                    Invoke(() =>
                    {
                        // Android calls onStop between onPause and onDestroy when an activity is
                        // closed. This command goes straight from pause to destroy.
                        activity?.PerformPause();
                        activity?.PerformDestroy();
                        activity = null;
                    });
                    break;
                case "network":
                    // Xamarin.Essentials gives Connectivity.NetworkAccess only to read, taken from
                    // the device's real network. Here the command sets it: "off" gives None, and
                    // any other argument, including none, gives Internet.
                    Invoke(() => Connectivity.NetworkAccess = argument == "off" ? NetworkAccess.None : NetworkAccess.Internet);
                    break;
                case "wait":
                    Wait(argument);
                    break;
                default:
                    Print("[error] unknown command: " + command);
                    break;
            }
        }

        private static void Wait(string argument)
        {
            var seconds = 30.0;
            var lastSpace = argument.LastIndexOf(' ');
            if (lastSpace > 0 && double.TryParse(argument.Substring(lastSpace + 1), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var given))
            {
                seconds = given;
                argument = argument.Substring(0, lastSpace);
            }
            var until = DateTime.UtcNow.AddSeconds(seconds);
            while (true)
            {
                lock (log)
                {
                    var index = log.ToString(mark, log.Length - mark).IndexOf(argument, StringComparison.Ordinal);
                    if (index >= 0)
                    {
                        mark += index + argument.Length;
                        return;
                    }
                }
                if (Invoke(() => Screen(out _, out _, out _, out _)).Any(x => x.Contains(argument)))
                {
                    return;
                }
                if (DateTime.UtcNow > until)
                {
                    Print("[wait] timed out: " + argument);
                    Environment.Exit(1);
                }
                Thread.Sleep(100);
            }
        }

        private static void Open(int id)
        {
            var request = Phone.TakeFromShade(id);
            if (request == null)
            {
                Print("[error] no notification " + id);
                return;
            }
            var intent = new Intent().PutExtra(NotificationCenter.ReturnRequest, request.ReturningData);
            if (activity == null)
            {
                StartActivity(intent);
            }
            else
            {
                // Android pauses a resumed activity before onNewIntent. Here the intent reaches
                // the activity in whatever state it is in, and PerformResume follows.
                activity.PerformNewIntent(intent);
                activity.PerformResume();
            }
        }

        private static MasterDetailPage MasterDetail => activity?.Application?.MainPage as MasterDetailPage;

        private static void Menu(string argument)
        {
            var master = MasterDetail;
            var listView = Find<ListView>(master.Master).First();
            var items = listView.ItemsSource.Cast<object>().ToList();
            if (argument.Length == 0)
            {
                master.IsPresented = true;
                for (var i = 0; i < items.Count; i++)
                    Print($"[menu {i + 1}] {string.Join(" | ", Texts(Cell(listView, i), false))}");
                return;
            }
            listView.SelectedItem = items[Number(argument) - 1];
        }

        private static Cell Cell(ListView listView, int index)
        {
            var templated = ((ITemplatedItemsView<Cell>)listView).TemplatedItems;
            return templated[index];
        }

        private static IEnumerable<T> Find<T>(Element element) where T : Element
        {
            if (element is T found)
                yield return found;
            foreach (var child in ((IElementController)element).LogicalChildren)
                foreach (var inner in Find<T>(child))
                    yield return inner;
        }

        /// <summary>The texts of a row: its labels and, in a list, the files of its images.</summary>
        private static IEnumerable<string> Texts(Cell cell, bool images = true)
        {
            var view = (cell as ViewCell)?.View;
            if (view == null)
                return Enumerable.Empty<string>();
            return Find<View>(view).Where(x => x.IsVisible).Select(x =>
                x is Label label ? label.Text :
                images && x is Image image && image.Source is FileImageSource file ? file.File : null)
                .Where(x => !string.IsNullOrEmpty(x));
        }

        /// <summary>The page on top with its visible elements, numbered as the commands count them.</summary>
        private static List<string> Screen(out List<Entry> entries, out List<Button> buttons, out List<(ListView, int)> rows, out List<ToolbarItem> toolbar)
        {
            var lines = new List<string>();
            entries = new List<Entry>();
            buttons = new List<Button>();
            rows = new List<(ListView, int)>();
            if (activity == null)
            {
                toolbar = new List<ToolbarItem>();
                return new List<string> { "== Home" };
            }
            var page = activity.CurrentPage;
            page.IsPlatformEnabled = true;
            lines.Add("== " + page.Title);
            Walk(page, lines, entries, buttons, rows);
            toolbar = page.ToolbarItems.ToList();
            for (var i = 0; i < toolbar.Count; i++)
                lines.Add($"[toolbar {i + 1}] {toolbar[i].Text}{(toolbar[i].IsEnabled ? "" : " (disabled)")}");
            return lines;
        }

        private static void Walk(Element element, List<string> lines, List<Entry> entries, List<Button> buttons, List<(ListView, int)> rows)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                return;
            switch (element)
            {
                case Label label:
                    if (!string.IsNullOrEmpty(label.Text))
                        lines.Add(label.Text);
                    return;
                case Entry entry:
                    entries.Add(entry);
                    lines.Add($"[entry {entries.Count}] {entry.Text}");
                    return;
                case Button button:
                    buttons.Add(button);
                    lines.Add($"[button {buttons.Count}] {button.Text}{(button.IsEnabled ? "" : " (disabled)")}");
                    return;
                case ListView listView:
                    var count = listView.ItemsSource?.Cast<object>().Count() ?? 0;
                    for (var i = 0; i < count; i++)
                    {
                        rows.Add((listView, i));
                        lines.Add($"[row {rows.Count}] {string.Join(" | ", Texts(Cell(listView, i)))}");
                    }
                    return;
            }
            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
                Walk(child, lines, entries, buttons, rows);
        }
    }
}
