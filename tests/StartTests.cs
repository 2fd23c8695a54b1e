/*
 * Checks the start-up route from LoadingPage to LoginPage, the Swedish and English switch on
 * RegisterPage, and MainPage's tray icon and Upgrade button, all through the desktop host.
 */
using SwarmS3MAUI.Pages;
using UraniumUI.Material.Controls;

namespace Tests;

public class StartTests : AppTest
{
    [Fact]
    public void WithNoStoredUserTheWindowOpensOnLoadingPageAndLandsOnLoginPage()
    {
        var host = StartHost();
        var shell = (Shell)host.Window.Page!;
        // The shell's first content is LoadingPage, and with no stored user the host ends on
        // LoginPage.
        Assert.IsType<LoadingPage>(((IShellContentController)shell.CurrentItem.CurrentItem.CurrentItem).Page);
        Assert.IsType<LoginPage>(host.Page);
    }

    [Fact]
    public void SwedishTurnsRegisterPageTitlesSwedishAndEnglishTurnsThemBack()
    {
        var host = StartHost();
        host.Run("click Register");
        // Picking index 1 in DropDown switches the field titles to Swedish, and index 0 switches
        // them back.
        Assert.Contains("field FirstName \"Förnamn\"", host.Run("pick DropDown 1"));
        Assert.Equal("Har redan ett konto", ((Label)host.Find("HasAccount")).Text);
        Assert.Contains("field FirstName \"First name\"", host.Run("pick DropDown 0"));
        Assert.Equal("Country", ((Picker)host.Find("Country")).Title);
    }

    [Fact]
    public void MainPageUpgradesAndItsTrayIconHidesAndShowsTheWindow()
    {
        Register();
        var host = StartHost();
        Assert.IsType<MainPage>(host.Page);
        // The registered user is not mounted yet, and Start is disabled.
        Assert.False(((Button)host.Find("Start")).IsEnabled);
        // Each TrayIcon click toggles the window, hiding it on the first click and showing it on
        // the second.
        Assert.Contains("(window hidden)", host.Run("click TrayIcon"));
        Assert.DoesNotContain("(window hidden)", host.Run("click TrayIcon"));
        host.Run("click Upgrade");
        Assert.IsType<OrderPage>(host.Page);
    }
}
