// Stand-in for the Windows app host (WinUI), which doesn't run here. It does the host's part and no
// more: a dispatcher, the app built through MauiProgram, its window opened with the Shell's first
// page, and the window's platform side (hide, show, quit). The screen is text: after each command
// it prints the current page, and it reads commands from standard input:
//   set NAME TEXT | pick NAME INDEX | click NAME [N] | show | quit
// An element without a name is found by its text, the Nth of them (1 by default).
using System.Collections.Concurrent;
using System.Globalization;
using System.Text.RegularExpressions;
using Microsoft.Maui.Controls.Internals;
using SwarmS3MAUI;
using UraniumUI.Material.Controls;

var host = new DesktopHost();
Console.Write(host.Start());
while (!host.Quit && Console.ReadLine() is { } line)
    Console.Write(host.Run(line));

public sealed class DesktopHost
{
    private readonly Pump _pump = new();

    public bool Quit { get; private set; }

    public bool WindowVisible { get; private set; } = true;

    public Window Window { get; private set; } = null!;

    public Page Page => Shell.Current.CurrentPage;

    public string Start() => Capture(() =>
    {
        SynchronizationContext.SetSynchronizationContext(_pump);
        DispatcherProvider.SetCurrent(new ImmediateDispatcherProvider());
        var mauiApp = MauiProgram.CreateMauiApp();
        var context = new MauiContext(mauiApp.Services);
        var app = mauiApp.Services.GetRequiredService<IApplication>();
        ((Application)app).Handler = new PlatformHandler(this, context);
        Window = (Window)app.CreateWindow(new ActivationState(context));
        Window.Handler = new PlatformHandler(this, context);
        var shell = (Shell)Window.Page!;
        ((IShellContentController)shell.CurrentItem.CurrentItem.CurrentItem).GetOrCreateContent();
    });

    /// <summary>Runs one command and returns what it printed, the page last.</summary>
    public string Run(string command) => Capture(() =>
    {
        var words = command.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        try
        {
            switch (words.FirstOrDefault())
            {
                case "set":
                    ((InputView)Find(words[1])).Text = words.Length > 2 ? words[2] : string.Empty;
                    break;
                case "pick":
                    ((Picker)Find(words[1])).SelectedIndex = int.Parse(words[2]);
                    break;
                case "click":
                    var nth = Regex.Match(command, @"^click (.+?)(?: (\d+))?$");
                    Click(Find(nth.Groups[1].Value, nth.Groups[2].Success ? int.Parse(nth.Groups[2].Value) : 1));
                    break;
                case "quit":
                    Quit = true;
                    break;
            }
        }
        catch (Exception e) when (e is ArgumentException or FormatException or InvalidCastException or IndexOutOfRangeException)
        {
            Console.WriteLine($"? {e.Message}");
        }
    });

    /// <summary>Lets the app's queued work run until the condition holds.</summary>
    public void RunUntil(Func<bool> condition, int seconds = 30)
    {
        var end = DateTime.Now.AddSeconds(seconds);
        while (!condition() && DateTime.Now < end)
            _pump.Settle(TimeSpan.FromMilliseconds(100));
        if (!condition()) throw new TimeoutException("The app did not get there in time.");
    }

    public Element Find(string name, int nth = 1) =>
        Elements().FirstOrDefault(e => NameOf(e) == name)
        ?? Elements().Where(e => TextOf(e) == name).ElementAtOrDefault(nth - 1)
        ?? throw new ArgumentException($"No '{name}' on {Page.GetType().Name}.");

    private string Capture(Action action)
    {
        var output = new StringWriter();
        var console = Console.Out;
        Console.SetOut(output);
        try
        {
            action();
            _pump.Settle(TimeSpan.FromMilliseconds(500));
            if (!Quit) Print();
        }
        finally
        {
            Console.SetOut(console);
        }
        return output.ToString();
    }

    private static void Click(Element element)
    {
        switch (element)
        {
            case Button button: ((IButtonController)button).SendClicked(); break;
            case H.NotifyIcon.TaskbarIcon icon: icon.LeftClick(); break;
            case MenuItem item: ((IMenuItemController)item).Activate(); break;
        }
    }

    private IEnumerable<Element> Elements() =>
        Page.GetVisualTreeDescendants().OfType<Element>()
            .SelectMany(e => FlyoutBase.GetContextFlyout(e) is MenuFlyout menu ? menu.OfType<Element>().Prepend(e) : [e])
            .OfType<Element>().Distinct();

    private string NameOf(Element element) =>
        Page.GetType().GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
            .FirstOrDefault(f => ReferenceEquals(f.GetValue(Page), element))?.Name ?? string.Empty;

    private static string TextOf(Element element) => element switch
    {
        Button button => button.Text,
        MenuItem item => item.Text,
        _ => string.Empty
    };

    private void Print()
    {
        Console.WriteLine($"== {Page.GetType().Name}{(WindowVisible ? "" : " (window hidden)")}");
        foreach (var element in Elements())
        {
            var name = NameOf(element);
            var line = element switch
            {
                DataGrid grid => string.Join(Environment.NewLine, grid.Children.OfType<Layout>().Select(row =>
                    "  row: " + string.Join(" | ", row.Children.Select(cell => cell switch
                    {
                        Label label => label.Text,
                        Button button => $"[{button.Text}]",
                        _ => cell.ToString()
                    })))).Insert(0, "grid" + Environment.NewLine),
                TextField field => $"field {name} \"{field.Title}\": {(field.IsPassword && !string.IsNullOrEmpty(field.Text) ? "***" : field.Text)}",
                Picker picker => $"picker {name} \"{picker.Title}\": [{string.Join(", ", picker.Items)}] selected {picker.SelectedIndex.ToString(CultureInfo.InvariantCulture)}",
                Button button when button.Parent?.Parent?.Parent is not DataGrid =>
                    $"button {name} \"{button.Text}\"{(button.IsEnabled ? "" : " (disabled)")}",
                Label label when name != string.Empty => $"label {name}: {label.Text}",
                H.NotifyIcon.TaskbarIcon => $"tray icon {name}",
                MenuFlyoutItem item => $"tray menu \"{item.Text}\"",
                _ => null
            };
            if (line is not null) Console.WriteLine(line);
        }
    }

    /// <summary>The window's and the app's platform side: hide, show and quit.</summary>
    private sealed class PlatformHandler(DesktopHost host, IMauiContext context) : IElementHandler
    {
        public object? PlatformView => null;
        public IElement? VirtualView { get; private set; }
        public IMauiContext? MauiContext => context;
        public void SetMauiContext(IMauiContext mauiContext) { }
        public void SetVirtualView(IElement view) => VirtualView = view;
        public void UpdateValue(string property) { }
        public void DisconnectHandler() { }

        public void Invoke(string command, object? args = null)
        {
            switch (command)
            {
                case "Hide": host.WindowVisible = false; break;
                case "Show": host.WindowVisible = true; break;
                case "Terminate": host.Quit = true; break;
            }
        }
    }

    private sealed class ImmediateDispatcherProvider : IDispatcherProvider, IDispatcher
    {
        public IDispatcher GetForCurrentThread() => this;
        public bool IsDispatchRequired => false;
        public bool Dispatch(Action action) { action(); return true; }
        public bool DispatchDelayed(TimeSpan delay, Action action) => Dispatch(action);
        public IDispatcherTimer CreateTimer() => throw new NotSupportedException();
    }

    /// <summary>
    /// The UI thread's message loop: continuations of the app's awaits come back here, and it
    /// counts the async void handlers still running so that a command ends when the app is idle.
    /// </summary>
    private sealed class Pump : SynchronizationContext
    {
        private readonly BlockingCollection<(SendOrPostCallback Callback, object? State)> _queue = new();
        private int _operations;

        public override void Post(SendOrPostCallback d, object? state) => _queue.Add((d, state));
        public override void OperationStarted() => Interlocked.Increment(ref _operations);
        public override void OperationCompleted() => Interlocked.Decrement(ref _operations);

        /// <summary>Runs queued work until no handler runs and nothing came for the quiet time.</summary>
        public void Settle(TimeSpan quiet)
        {
            while (_queue.TryTake(out var work, quiet) || _operations > 0)
                work.Callback?.Invoke(work.State);
        }
    }
}
