/*
 * Collects settings for a billing API. These are the API ID and key constants, the endpoint URL,
 * and the names of API actions for client login, client details, orders, products and accounts.
 * The URL can be overridden through the HOSTBILL_URL environment variable and is read once, when
 * the class is first used.
 */
namespace SwarmS3MAUI.HostBill.Models;

public static class HostBillData
{
    public const string ApiId = "YOUR_API_ID";
    public const string ApiKey = "YOUR_API_KEY";
    /// <summary>
    /// The billing API's address: the HOSTBILL_URL environment variable, else the live endpoint.
    /// </summary>
    public static readonly string Url = Environment.GetEnvironmentVariable("HOSTBILL_URL") ?? "https://apihb.pelvilio.example/s3api.php";
    /// <summary>
    /// Each value from here on is an action name string for the billing API.
    /// </summary>
    public const string VerifyClientLogin = "verifyClientLogin";
    public const string AddClient = "addClient";
    public const string GetClientDetails = "getClientDetails";
    public const string GetOrderPages = "getOrderPages";
    public const string GetProducts = "getProducts";
    public const string AddOrder = "addOrder";
    public const string GetOrderDetails = "getOrderDetails";
    public const string GetOrders = "getOrders";
    public const string DeleteOrder = "deleteOrder";
    public const string GetAccounts = "getAccounts";
    public const string Slug = "pelvilio";
}
