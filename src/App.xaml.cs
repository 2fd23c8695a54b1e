/*
 * Starts the app and opens its one window on the AppShell.
 */
namespace SwarmS3MAUI;

public partial class App : Application
{
    public App()
    {
        InitializeComponent();
    }

    protected override Window CreateWindow(IActivationState activationState) => new(new AppShell());
}
