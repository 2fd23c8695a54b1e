/*
 * Shows a startup page that, each time it is navigated to, checks whether a required Windows
 * package is installed and, if it is not, runs the installer bundled with the app. It then routes
 * to the main page or the login page, depending on whether the injected user handler reports an
 * authenticated user. The install step always finishes, or fails silently, before the
 * authentication check starts.
 */
using System.Diagnostics;
using SwarmS3MAUI.User.Handlers;

namespace SwarmS3MAUI.Pages;

public partial class LoadingPage {
    /// <summary>
    /// ========&gt; KHỞI TẠO FORM <=======
    /// </summary>
    public LoadingPage(UserHandler userHandler) {
        InitializeComponent();
        UserHandler = userHandler;
    }

    private UserHandler UserHandler { get; }

    /// <summary>
    /// Invoked when the Page is navigated to.
    /// </summary>
    /// <param name="args">Event data for the event.</param>
    protected override async void OnNavigatedTo(NavigatedToEventArgs args) {
        base.OnNavigatedTo(args);
        // Awaited before routing, so the next page opens only after any install attempt has ended.
        await InstallWinFsp();

        if (await UserHandler.IsAuthenticatedAsync())
            await Shell.Current.GoToAsync("MainPage");
        else
            await Shell.Current.GoToAsync("LoginPage");
    }


    private async Task InstallWinFsp() {
        using var process = new Process {
            StartInfo = new ProcessStartInfo {
                FileName = "cmd.exe",
                Arguments = $"/c wmic product where \"Name like '%WinFsp%'\" get Name, Version",
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true
            }
        };

        // Any failure is swallowed, including a declined elevation prompt or a missing package
        // file, so the page still navigates.
        try {
            process.Start();
            var output = await process.StandardOutput.ReadToEndAsync();
            await process.WaitForExitAsync();

            // The query prints the names of matching installed products. Empty output, or output
            // without the name, counts as not installed. The bundled package from the app's bak
            // folder is then run silently and elevated through the runas verb, which needs
            // UseShellExecute to be true.
            if (string.IsNullOrWhiteSpace(output) || !output.Contains("WinFsp")) {
                var strPackage = Path.Join(Path.GetDirectoryName(AppContext.BaseDirectory), "bak",
                    "winfsp-2.0.23075.msi");
                var installInfo = new ProcessStartInfo {
                    FileName = "msiexec.exe",
                    Arguments = $"/i \"{strPackage}\" /qn INSTALLLEVEL=1000",
                    Verb = "runas",
                    UseShellExecute = true,
                    CreateNoWindow = true
                };

                using var installer = Process.Start(installInfo);
                // Waiting here keeps routing blocked until the installer exits.
                if (installer != null) await installer.WaitForExitAsync();
            }
        }
        catch (Exception) {
            // ignored
        }
    }
}
