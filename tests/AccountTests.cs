/*
 * Drives the app through a text-driven desktop host and through direct handler calls to check
 * registration, login, the country and city pickers, completed-order filtering and how
 * object-store calls report success. Each test starts from the cleared state the base class sets
 * up. Commands such as "set", "pick" and "click" go through host.Run, which returns the printed
 * screen that the assertions search. The checks then read the billing service's client and order
 * lists, the object store's quota items, the config files under bk_dep and the recorded request
 * queries.
 */
using SwarmS3MAUI.HostBill.Handlers;
using SwarmS3MAUI.Pages;
using SwarmS3MAUI.Swarm.Handlers;
using SwarmS3MAUI.User.Handlers;

namespace Tests;

public class AccountTests : AppTest
{
    [Fact]
    public void RegisterPageSendsOnlyAFilledFormThenSetsUpTheUsersBucketClientAndConfig()
    {
        var host = StartHost();
        host.Run("click Register");
        var user = NewUser();
        // Every field except LastName and Country is filled, so the Register button must stay
        // disabled.
        foreach (var field in new[] { $"Email {user.Email}", "FirstName Anna", "Password secret1", "Address Storgatan 1", "ZipCode 11122" })
            host.Run("set " + field);
        // The printed button still carries "(disabled)", so the click did nothing, and the next
        // line confirms that no billing client with this email exists.
        Assert.Contains("button Register \"Register\" (disabled)", host.Run("click Register"));
        Assert.DoesNotContain(Billing.Clients, client => client.Email == user.Email);

        host.Run("set LastName Berg");
        host.Run("pick Country 1");
        // Only after LastName and a country are set does the click register, and the success
        // message appears in the output.
        Assert.Contains("Register user: Mount successfully", host.Run("click Register"));

        Assert.IsType<MainPage>(host.Page);
        var stored = Wait(() => UserHandler.GetCurrentUserAsync());
        Assert.Equal(Billing.Clients.Single(client => client.Email == user.Email).Id, stored.Id);
        // Object-store items are keyed "tenant/domain/bucket", so registration must have created
        // this user's bucket with this quota.
        Assert.Equal("10240MB", Store.Items[$"{stored.TenantName}/{stored.DomainName}/{stored.BucketName}"]);
        // The regex captures the word characters after "access_key_id = " in setting.ini, and the
        // loop then requires that same key in both config files.
        var token = System.Text.RegularExpressions.Regex.Match(Read("bk_dep", "setting.ini"), "access_key_id = (\\w+)").Groups[1].Value;
        Assert.NotEmpty(token);
        foreach (var config in new[] { Read("bk_dep", "setting.ini"), Read("bk_dep", "bucket.conf") })
        {
            Assert.Contains($"[{stored.BucketName}]", config);
            // Both files must point at the user's domain on port 8090 inside a section named after
            // the bucket.
            Assert.Contains($"endpoint = https://{stored.DomainName}:8090", config);
            Assert.Contains($"access_key_id = {token}", config);
        }
    }

    [Fact]
    public void LoginPageSendsOnlyAFilledFormRefusesAWrongPasswordAndSignsInAndMountsWithTheRightOne()
    {
        var user = Register();
        // Register stores the user in data.json, and deleting it makes the host start signed out
        // on LoginPage.
        File.Delete(Path.Join(AppDir, "data.json"));
        var host = StartHost();
        host.Run($"set Email {user.Email}");
        host.Run("click Login");
        Assert.IsType<LoginPage>(host.Page);
        // With only Email filled, clicking Login must neither leave the page nor write data.json.
        Assert.False(File.Exists(Path.Join(AppDir, "data.json")));

        host.Run("set Password wrong");
        var output = host.Run("click Login");
        Assert.Contains("Login: Incorrect email or password", output);
        // Line endings are normalised so the check can require the button line to end right after
        // its title, with no "(disabled)" after a failed login.
        Assert.Contains("button Login \"Login\"\n", output.ReplaceLineEndings("\n"));

        host.Run("set Password secret1");
        host.Run("click Login");
        Assert.IsType<MainPage>(host.Page);
        Assert.Contains(user.Email, Read("data.json"));
        Assert.DoesNotContain("secret1", Read("data.json"));
        // The password must not reach data.json or any recorded query string, and Queries is
        // locked because the request middleware adds to it from server threads.
        lock (Queries) Assert.DoesNotContain(Queries, query => query.Contains("secret1"));
        // A successful login also mounts the bucket: setting.ini reads Running, the service file
        // reads Running and the drive folder exists.
        Assert.Contains("status = Running", Read("bk_dep", "setting.ini"));
        Assert.Equal("Running", ServiceState(user));
        Assert.True(Directory.Exists(Drive));
    }

    [Fact]
    public void CountryPickerFillsFromTheServiceAndAChosenCountryFillsTheCityPicker()
    {
        var host = StartHost();
        host.Run("click Register");
        var country = (Picker)host.Find("Country");
        // Countries arrive asynchronously, so RunUntil keeps the host running until the picker has
        // items.
        host.RunUntil(() => country.Items.Count > 0);
        Assert.Equal(["Sweden", "Norway", "Finland"], country.Items);
        host.Run("pick Country 2");
        var city = (Picker)host.Find("City");
        // Picking index 2 fills the City picker and preselects its first entry.
        Assert.Equal(["Uusimaa", "Pirkanmaa"], city.ItemsSource.Cast<string>());
        Assert.Equal("Uusimaa", city.SelectedItem);
    }

    [Fact]
    public void CompletedOrdersAreThePaidActiveOnesAndThoseWithACompletedBalance()
    {
        // Three orders are made: one paid, one whose Balance reads "Completed" and one whose
        // Status is "Active" but is unpaid.
        var user = Register();
        var paid = Wait(() => UserHandler.AddOrderAsync(2)).Id;
        Billing.MarkPaid(paid);
        var settled = Wait(() => UserHandler.AddOrderAsync(3)).Id;
        Billing.Orders.Single(order => order.Id == settled).Balance = "Completed";
        var activeUnpaid = Wait(() => UserHandler.AddOrderAsync(3)).Id;
        Billing.Orders.Single(order => order.Id == activeUnpaid).Status = "Active";

        var completed = Wait(() => HostBillHandler.GetOrdersCompletedAsync(user.Id)).OrderDetails;
        // Only the paid and the settled orders count, in the order they were created, and the
        // active unpaid one is left out.
        Assert.Equal([paid, settled], completed.Select(order => order.Id));
    }

    [Fact]
    public void ObjectStoreCallsCountOnlyTheAnswersTheyExpect()
    {
        Assert.True(Wait(() => SwarmHandler.CreateTenantAsync("rules")));
        // Creating the same tenant a second time reports false.
        Assert.False(Wait(() => SwarmHandler.CreateTenantAsync("rules")));
        Assert.True(Wait(() => SwarmHandler.CreateDomainAsync("rules", "rules.example")));
        Assert.True(Wait(() => SwarmHandler.CreateBucketAsync("rules", "rules.example", "rules")));
        Assert.False(Wait(() => SwarmHandler.CreateQuotaAsync("rules", "rules.example", "missing", "1MB")));
        // A quota call for a missing bucket fails, a blank size succeeds, and afterwards the item
        // still reads 10240MB.
        Assert.True(Wait(() => SwarmHandler.CreateQuotaAsync("rules", "rules.example", "rules", " ")));
        Assert.Equal("10240MB", Store.Items["rules/rules.example/rules"]);

        Assert.NotEmpty(Wait(() => SwarmHandler.CreateTokenForTenantAsync("rules")).SecretKey);
        // TokenReply makes the base-class middleware answer the /.TOKEN/ path with this text,
        // which has no space, and the handler then returns empty access and secret keys.
        TokenReply = "nospace";
        try
        {
            var token = Wait(() => SwarmHandler.CreateTokenForTenantAsync("rules"));
            Assert.Equal(("", ""), (token.AccessKey, token.SecretKey));
        }
        finally
        {
            // Reset in finally so later tests get the normal token endpoint even if an assertion
            // fails.
            TokenReply = null;
        }
    }
}
