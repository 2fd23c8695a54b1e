/*
 * Builds the app's Shell and registers the main, login, register and order pages as routes, each
 * under its class name, so navigation can open them by that name.
 */
using SwarmS3MAUI.Pages;

namespace SwarmS3MAUI;

public partial class AppShell : Shell
{
    public AppShell()
    {
        InitializeComponent();
        Routing.RegisterRoute(nameof(MainPage), typeof(MainPage));
        Routing.RegisterRoute(nameof(LoginPage), typeof(LoginPage));
        Routing.RegisterRoute(nameof(RegisterPage), typeof(RegisterPage));
        Routing.RegisterRoute(nameof(OrderPage), typeof(OrderPage));
    }
}
