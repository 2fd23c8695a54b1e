/*
 * Handles the login screen. A button press checks that both fields are filled, logs in through the
 * user handler, reads the configuration, mounts the user's bucket unless its status is already
 * running, and then opens the main page. A failed login shows its first error in a dialog. The
 * language drop-down gets its own view model, and the register button opens the registration page.
 */
using SwarmS3MAUI.Common.Models;
using SwarmS3MAUI.Resources.Constants;
using SwarmS3MAUI.ViewModels;
using UraniumUI.Dialogs;
using SwarmS3MAUI.User.Handlers;

namespace SwarmS3MAUI.Pages;

public partial class LoginPage : ContentPage
{
    public LoginPage(IDialogService dialogService, UserHandler userHandler )
    {
        InitializeComponent();
        DialogService = dialogService;
        UserHandler = userHandler;
        DropDown.BindingContext = new LanguageViewModel();
        Version.Text = CommonConstant.Version;
    }
    IDialogService DialogService { get; }
    UserHandler UserHandler { get; }
    async void OnLoginClicked(object sender, EventArgs e)
    {
        // Disabling the button stops a second login from starting while this one is still awaited.
        // It is re-enabled after a failed login or a blank field, because a successful one leaves
        // the page.
        Login.IsEnabled = false;
        // A field that holds only whitespace counts as blank, so no login call is made.
        if (!string.IsNullOrWhiteSpace(Email.Text) && !string.IsNullOrWhiteSpace(Password.Text))
        {
            var client = await UserHandler.LoginAsync(Email.Text, Password.Text);

            if (client.Success)
            {
                var config = await UserHandler.GetConfigAsync();
                // The mount call finishes before navigation, so the main page opens afterwards.
                if (config.Status != BucketInfoConstants.StatusRunning)
                {
                    await UserHandler.MountBucketForUserAsync();
                }
                await Shell.Current.GoToAsync(nameof(MainPage));
            }
            else
            {
                // Only the first error is shown, and the button comes back only after the dialog
                // call returns.
                await DialogService.ConfirmAsync("Login", client.Error.FirstOrDefault(), "OK", string.Empty);
                Login.IsEnabled = true;


            }

        }
        else
        {
            Login.IsEnabled = true;
        }


    }
    private async void OnRegisterClicked(object? sender, EventArgs e)
    {
        await Shell.Current.GoToAsync(nameof(RegisterPage));
    }

}
