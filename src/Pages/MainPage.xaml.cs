/*
 * Backs the main page: it shows the mount state, account and package details, starts and stops the
 * bucket mount, logs out, and offers tray-style commands to hide, show or quit the window. One
 * UserHandler, built in the constructor around a SyncStatusViewModel that is also bound to the
 * SyncStatus control, serves every action. The Start and Stop buttons are disabled while a mount
 * call runs and are then set from its result. UpdateMountStatus also sets both buttons from the
 * saved config on Windows and disables both elsewhere. OnAppearing refreshes that state before it
 * starts file watching.
 */
using SwarmS3MAUI.Common.Models;
using CommunityToolkit.Mvvm.Input;
using H.NotifyIcon;
using SwarmS3MAUI.HostBill.Handlers;
using SwarmS3MAUI.Resources.Constants;
using SwarmS3MAUI.Resources.Strings;
using SwarmS3MAUI.User.Handlers;
using SwarmS3MAUI.ViewModels;
using UraniumUI.Dialogs;

namespace SwarmS3MAUI.Pages;

public partial class MainPage : ContentPage
{
    private bool IsWindowVisible { get; set; } = true;

    public MainPage(IDialogService dialogService)
    {
        InitializeComponent();
        // The page is its own binding context, so XAML bindings resolve against its members, such
        // as the commands that [RelayCommand] generates.
        BindingContext = this;
        DialogService = dialogService;

        // The same instance goes to the handler and to the SyncStatus control, so both work on one
        // object.
        var syncStatusObj = new SyncStatusViewModel();
        
        UserHandler = new UserHandler(syncStatusObj);

        SyncStatus.BindingContext = syncStatusObj;

        DropDown.BindingContext = new LanguageViewModel();
        
        Version.Text = CommonConstant.Version;
    }
    
    private IDialogService DialogService { get; }
    private UserHandler UserHandler { get; }

    private async void OnStartClicked(object? sender, EventArgs e)
    {
        // Start is disabled before the await so a second click cannot start a second mount. On
        // failure it is enabled again. On success Stop is enabled after UpdateMountStatus, which
        // overrides the value that method set for Stop.
        Start.IsEnabled = false;
        var isSuccess = await UserHandler.MountBucketForUserAsync();
        if (isSuccess)
        {
            await DialogService.ConfirmAsync(
                "Mount status",
                "Start service successfully",
                "OK",
                "");
            
            await UpdateMountStatus();
            
            Stop.IsEnabled = true;

        }
        else
        {
            await DialogService.ConfirmAsync(
                "Mount status",
                "Start service unsuccessfully",
                "OK",
                "");
            Start.IsEnabled = true;
        }
    }
    
    private async void OnStopClicked(object? sender, EventArgs e)
    {
        // Mirrors OnStartClicked, with the roles of Start and Stop swapped.
        Stop.IsEnabled = false;
        var isSuccess = await UserHandler.UnMountBucketAsync();
        if (isSuccess)
        {
            await DialogService.ConfirmAsync(
                "Mount status",
                "Stop service successfully",
                "OK",
                "");
            await UpdateMountStatus();
            Start.IsEnabled = true;
        }
        else
        {
            await DialogService.ConfirmAsync(
                "Mount status",
                "Stop service unsuccessfully",
                "OK",
                ""); 
            Stop.IsEnabled = true;
        }
    }
    
    private async void OnUpgradeClicked(object? sender, EventArgs e)
    {
        await Shell.Current.GoToAsync("OrderPage");
    }
    
    private async void OnLogoutClicked(object? sender, EventArgs e)
    {
        // Logout is never enabled again here, because the page then navigates to LoginPage.
        Logout.IsEnabled = false;
        await UserHandler.LogoutAsync();
        await Shell.Current.GoToAsync("LoginPage");
    }
    
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // The status is shown first; file watching starts only after it completes.
        await UpdateMountStatus();
        await UserHandler.StartWatchSystemFileAsync();
    }

    private async Task UpdateMountStatus()
    {
        switch (OperatingSystem.IsWindows())
        {
            case true:
                var bucketInfo = await UserHandler.GetConfigAsync();
                var user = await UserHandler.GetCurrentUserAsync();
                // Compares by exact string equality with the running constant; any other value
                // counts as not running.
                switch (bucketInfo.Status.Equals(BucketInfoConstants.StatusRunning))
                {
                    case true:
                        Start.IsEnabled = false;
                        Stop.IsEnabled = true;
                        break;
                    case false:
                        Start.IsEnabled = true;
                        Stop.IsEnabled = false;
                        break;
                }

                var products = await HostBillHandler.GetProductsAsync();
                var orders = await HostBillHandler.GetOrdersCompletedAsync(user.Id);
                var orderDetails = orders.OrderDetails;
                HostBill.Models.Product? currentProduct = null;
                // Fetches details one order at a time and stops at the first order whose first
                // hosting's ProductId matches a product. If nothing matches, currentProduct stays
                // null and Package shows an empty string.
                foreach (var orderDetail in orderDetails)
                {
                    var detail = await HostBillHandler.GetOrderDetailAsync(orderDetail.Id);

                    // An order with no hostings gives a null ProductId, which matches no product.
                    currentProduct = products.FirstOrDefault(x => x.Id == detail.OrderDetails.Hostings.FirstOrDefault()?.ProductId);

                    if (currentProduct is not null)
                    {
                        break;
                    }
                }

                Email.Text = user.Email;
                Local.Text = bucketInfo.Local;
                Package.Text = currentProduct?.Tags.Values.FirstOrDefault() ?? "";
                Url.Text = HostBillConstants.HostUrl.Replace("https://", "");
                Status.Text = bucketInfo.Status;
                return;
            case false:
                Stop.IsEnabled = false;
                Start.IsEnabled = false;
                return;
        }
    }
    
    [RelayCommand]
    private void ShowHideWindow()
    {
        var window = Application.Current?.MainPage?.Window;
        
        if (window is null)
        {
            return;
        }
        
        // IsWindowVisible starts as true and is changed only in this method, so it reflects this
        // command's own toggles.
        switch (IsWindowVisible)
        {
            case true:
                // Hide the window
                window.Hide();
                break;
            case false:
                // Show the window
                window.Show(true);
                break;
        }

        // Update the state to reflect the window visibility
        IsWindowVisible = !IsWindowVisible;
    }

    [RelayCommand]
    private void ExitApplication()
    {
        Application.Current?.Quit();
    }

    private void OnSelectedIndexChanged(object sender, EventArgs e)
    {
        // Runs on any change of selection and re-reads the localized upgrade text from
        // AppResource.
        Upgrade.Text = AppResource.UpgradeStorage;
    }
}
