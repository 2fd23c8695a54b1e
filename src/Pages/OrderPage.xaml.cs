/*
 * Code-behind for an order page: the constructor binds the page to an injected product view model,
 * gives the dropdown its own language view model and shows the version text, while the event
 * handlers navigate back to the main route or re-read the localized table titles and VAT label.
 */
using SwarmS3MAUI.Common.Models;
using SwarmS3MAUI.Resources.Strings;
using SwarmS3MAUI.User.Handlers;
using SwarmS3MAUI.ViewModels;
using UraniumUI.Dialogs;

namespace SwarmS3MAUI.Pages;

public partial class OrderPage : ContentPage
{
    private IDialogService DialogService { get; }

    private UserHandler UserHandler { get; }

    public OrderPage(IDialogService dialogService,
        UserHandler userHandler,
        ProductViewModel viewModel)
    {
        InitializeComponent();

        DialogService = dialogService;
        UserHandler = userHandler;
        BindingContext = viewModel;

        // The dropdown gets a separate binding context, so its bindings resolve against the
        // language view model instead of the product one.
        DropDown.BindingContext = new LanguageViewModel();

        Version.Text = CommonConstant.Version;
    }

    private async void OnBackToHomeClicked(object? sender,
        EventArgs e)
    {
        await Shell.Current.GoToAsync("MainPage");
    }

    private void OnSelectedIndexChanged(object sender,
        EventArgs e)
    {
        // Each title is reassigned from AppResource, so the labels show whatever resource culture
        // is current when the selection changes.
        ProductName.Title = AppResource.ProductName;
        ProductType.Title = AppResource.ProductType;
        ProductPrice.Title = AppResource.ProductPrice;
        ProductStorage.Title = AppResource.ProductStorage;
        ProductDescription.Title = AppResource.ProductDescription;
        ProductAction.Title = AppResource.ProductAction;
        Vat.Text = AppResource.Vat;
    }
}
