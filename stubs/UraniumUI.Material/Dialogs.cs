// Stand-in for the UraniumUI library's dialogs (no registry here serves it). This machine has no
// screen, so the dialog is shown as text on the console and answered with OK.
namespace UraniumUI.Dialogs;

public interface IDialogService
{
    Task<bool> ConfirmAsync(string title, string message, string okText = "OK", string cancelText = "Cancel");
}

public class ConsoleDialogService : IDialogService
{
    public Task<bool> ConfirmAsync(string title, string message, string okText = "OK", string cancelText = "Cancel")
    {
        Console.WriteLine($"[dialog] {title}: {message} [{okText}]");
        return Task.FromResult(true);
    }
}
