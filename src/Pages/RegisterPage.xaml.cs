/*
 * Registers a new user from a form: the register handler checks the required fields, sends a
 * CreateUser built from the inputs through UserHandler, and on success confirms, calls
 * MountBucketForUserAsync and navigates to MainPage. Choosing a country refills the city picker
 * with that country's state names, and a selection change re-reads the localized labels.
 */
using SwarmS3MAUI.Common.Models;
using SwarmS3MAUI.User.Models;
using SwarmS3MAUI.User.Handlers;
using UraniumUI.Dialogs;
using SwarmS3MAUI.Resources.Strings;
using SwarmS3MAUI.ViewModels;
using SwarmS3MAUI.Common.Services;

namespace SwarmS3MAUI.Pages;

public partial class RegisterPage : ContentPage
{
    IDialogService DialogService{get;}
    UserHandler UserHandler{get;}
    

	public RegisterPage(IDialogService dialogService, UserHandler userHandler)
	{
		InitializeComponent();
        DialogService = dialogService;
        UserHandler = userHandler;

        DropDown.BindingContext = new LanguageViewModel();

        Version.Text = CommonConstant.Version;

        Country.BindingContext = new CountryViewModel();

    }

    async void OnLoginClicked(object sender, EventArgs e)
    {
        await Shell.Current.GoToAsync("LoginPage");
    }

    async void OnRegisterClicked(object sender, EventArgs e)
    {

        // Disabled first so another tap cannot start a second registration while this one awaits;
        // it is re-enabled only on the blank-field and failure paths, since success leaves the
        // page.
        Register.IsEnabled = false;

        // Email, password and both names are required; address and zip code may be blank. Missing
        // input returns without any dialog.
        if (string.IsNullOrWhiteSpace(Email.Text) || string.IsNullOrWhiteSpace(Password.Text) || string.IsNullOrWhiteSpace(LastName.Text) || string.IsNullOrWhiteSpace(FirstName.Text))
        {
            Register.IsEnabled = true;
            return;
        }

        // With no picker selection, city and country fall back to Stockholm and Sweden.
        var response = await UserHandler.RegisterAsync(new CreateUser()
        {
            Email = Email.Text,
            FirstName = FirstName.Text,
            LastName = LastName.Text,
            Password = Password.Text,
            Address = Address.Text,
            ZipCode = ZipCode.Text,
            City = City.SelectedItem?.ToString() ?? "Stockholm",
            Country = Country.SelectedItem?.ToString() ?? "Sweden"
        },
        
        CancellationToken.None);

        if (response.Success)
        {
            await DialogService.ConfirmAsync("Register user", AppResource.MountSuccess, "OK", string.Empty);
            await UserHandler.MountBucketForUserAsync(CancellationToken.None);
            await Shell.Current.GoToAsync("MainPage");
        }
        else
        {
            // Only the first error message in the response is shown.
            await DialogService.ConfirmAsync("Register user", response.Error.FirstOrDefault(), "OK", string.Empty);
            Register.IsEnabled = true;
        }

       
    }

    void OnSelectedIndexChanged(object sender, EventArgs e)
    {
        FirstName.Title = AppResource.FirstName;
        LastName.Title = AppResource.LastName;
        ZipCode.Title = AppResource.ZipCode;
        City.Title = AppResource.City;
        Country.Title = AppResource.Country;
        HasAccount.Text = AppResource.HasAccount;
        RedirectLogin.Text = AppResource.RedirectLogin;
    }

    async void OnSelectedCountryIndexChanged(object sender, EventArgs e)
    {
        // An unselected country counts as Sweden; the city picker then lists its state names and
        // preselects the first, or Stockholm when the list is empty.
        var cities = (await CountryServices.GetStates(Country.SelectedItem?.ToString() ?? "Sweden")).Select(x => x.StateName).ToList();
        City.ItemsSource = cities;
        City.SelectedItem = cities.FirstOrDefault() ?? "Stockholm";
    }
}
