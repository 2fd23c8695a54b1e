// Stand-in for the H.NotifyIcon.Maui library (no registry here serves it): the tray icon, whose
// left click runs its command, and the window's Hide and Show, which ask the window's platform
// handler (the host) to hide or show it.
using System.Windows.Input;

namespace H.NotifyIcon;

public class TaskbarIcon : View
{
    public static readonly BindableProperty LeftClickCommandProperty =
        BindableProperty.Create(nameof(LeftClickCommand), typeof(ICommand), typeof(TaskbarIcon));

    public ICommand? LeftClickCommand
    {
        get => (ICommand?)GetValue(LeftClickCommandProperty);
        set => SetValue(LeftClickCommandProperty, value);
    }

    public ImageSource? IconSource { get; set; }

    public bool NoLeftClickDelay { get; set; }

    /// <summary>What the tray does when the icon is left-clicked.</summary>
    public void LeftClick()
    {
        if (LeftClickCommand?.CanExecute(null) == true)
            LeftClickCommand.Execute(null);
    }
}

public static class WindowExtensions
{
    public static void Hide(this Window window) => window.Handler?.Invoke(nameof(Hide));

    public static void Show(this Window window, bool disableEfficiencyMode = true) =>
        window.Handler?.Invoke(nameof(Show), disableEfficiencyMode);
}
