/*
 * Wraps calls to the remote API at HostBillData.Url as static async methods: each one builds a
 * request from the base address plus the api_id, api_key and call parameters in HostBillData,
 * sends it, and deserializes the JSON reply into a model from HostBill.Models. Nothing is shared
 * between calls, because every method creates and disposes its own HttpClientHandler and
 * HttpClient. Client creation and login are sent as form posts, and the other calls are GET
 * requests with their parameters in the query string. Errors raised while sending, checking or
 * parsing a request are caught and returned as a response with Success false, an empty list, false
 * or a plain return; only building the address runs outside the try blocks. GetFreeProductsAsync
 * and GetProductByIdAsync reuse GetProductsAsync, which chains two requests.
 */
using SwarmS3MAUI.Common.Services;
using SwarmS3MAUI.HostBill.Models;
using SwarmS3MAUI.Resources.Strings;
using SwarmS3MAUI.User.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

namespace SwarmS3MAUI.HostBill.Handlers;

public static class HostBillHandler
{
    /// <summary>
    /// Registers a client by posting the user's fields as a form body. The password fills both
    /// password and password2, and Address fills both address1 and address2. The request address
    /// keeps only whatever query HostBillData.Url already had, because builder.Query is never
    /// reassigned here; the form body carries that query plus every added field.
    /// </summary>
    public static async Task<Models.Client> AddClientAsync(CreateUser user, CancellationToken cancellationToken = default)
    {
        using (var httpClientHandler = new HttpClientHandler())
        {
            using (var httpClient = new HttpClient(httpClientHandler))
            {
                // UriBuilder runs outside the try, so an invalid HostBillData.Url throws to the
                // caller instead of becoming a failed Client; the same holds in every method
                // below.
                var builder = new UriBuilder(HostBillData.Url);
                // Starts from the query already on HostBillData.Url, so its parameters are kept
                // alongside the ones added below.
                var query = HttpUtility.ParseQueryString(builder.Query);
                query["api_id"] = HostBillData.ApiId;
                query["api_key"] = HostBillData.ApiKey;
                query["call"] = HostBillData.AddClient;
                query["email"] = user.Email;
                query["firstname"] = user.FirstName;
                query["lastname"] = user.LastName;
                query["password"] = user.Password;
                query["password2"] = user.Password;
                query["address1"] = user.Address;
                query["address2"] = user.Address;
                query["city"] = user.City;
                query["postcode"] = user.ZipCode;
                query["country"] = user.Country;
                var url = builder.ToString();
                // Any throw from here on lands in the catch below and becomes a failed Client
                // rather than an exception: a non-success status from EnsureSuccessStatusCode,
                // malformed JSON, or a cancelled token.
                try
                {
                    // Sent as a form, so the password is never part of the address.
                    var form = new StringContent(query.ToString()!, Encoding.UTF8, "application/x-www-form-urlencoded");
                    var response = await httpClient.PostAsync(url, form, cancellationToken);
                    response.EnsureSuccessStatusCode();
                    var stringResult = await response.Content.ReadAsStringAsync(cancellationToken);
                    var result = JsonSerializer.Deserialize<Models.Client>(stringResult);
                    // Deserialize returns null only when the body is the JSON literal null. An
                    // empty or malformed body throws instead and is handled by the catch.
                    if (result == null)
                    {
                        result = new Models.Client();
                        result.Success = false;
                        result.Error = new List<string>{ AppResource.SupportContact }; 
                    }
                    return result;
                }
                catch (Exception ex)
                {
                    // The exception's message becomes the only error, ClientId stays 0, and User
                    // is a new default instance.
                    return new Models.Client()
                    {
                        Success = false,
                        Error = new List<string>{ex.Message}
                    };
                }
            }
        }
    }

    /// <summary>
    /// Checks a login by posting email and password as a form, the same way AddClientAsync does. It
    /// returns the Client with User rebuilt from the given credentials and the returned id.
    /// </summary>
    public static async Task<Models.Client> VerifyClientAsync(string email, string password, CancellationToken cancellationToken = default)
    {
        using (var httpClientHandler = new HttpClientHandler())
        {
            using (var httpClient = new HttpClient(httpClientHandler))
            {
                var builder = new UriBuilder(HostBillData.Url);
                var query = HttpUtility.ParseQueryString(builder.Query);
                query["api_id"] = HostBillData.ApiId;
                query["api_key"] = HostBillData.ApiKey;
                query["call"] = HostBillData.VerifyClientLogin;
                query["email"] = email;
                query["password"] = password;
                var url = builder.ToString();
                try
                {
                    // Sent as a form, so the password is never part of the address.
                    var form = new StringContent(query.ToString()!, Encoding.UTF8, "application/x-www-form-urlencoded");
                    var response = await httpClient.PostAsync(url, form, cancellationToken);
                    response.EnsureSuccessStatusCode();
                    var stringResult = await response.Content.ReadAsStringAsync(cancellationToken);
                    // Registers StringToIntConverter in the options, rather than relying only on
                    // property attributes as the other calls in this class do.
                    var options = new JsonSerializerOptions();
                    options.Converters.Add(new StringToIntConverter());
                    var result = JsonSerializer.Deserialize<Models.Client>(stringResult, options);
                    if (result == null)
                    {
                        result = new Models.Client();
                        result.Success = false;
                        result.Error = new List<string> { AppResource.SupportContact };
                    }
                    // Runs on both the parsed and the null-fallback paths, so any client object
                    // from the reply is discarded. Id takes ClientId, which is 0 when the reply
                    // gave none, and the given password is kept in the returned User.
                    result.User = new() { Email = email, Password = password, Id = result.ClientId };
                    return result;
                }
                catch (Exception ex)
                {
                    return new Models.Client()
                    {
                        Success = false,
                        Error = new List<string> { ex.Message }
                    };
                }
            }
        }
    }

    /// <summary>
    /// Fetches one client by id with a GET, so the credentials and the id travel in the request
    /// address.
    /// </summary>
    public static async Task<Models.Client> GetClientDetailsAsync(int clientId, CancellationToken cancellationToken = default)
    {
        using (var httpClientHandler = new HttpClientHandler())
        {
            using (var httpClient = new HttpClient(httpClientHandler))
            {
                var builder = new UriBuilder(HostBillData.Url);
                var query = HttpUtility.ParseQueryString(builder.Query);
                query["api_id"] = HostBillData.ApiId;
                query["api_key"] = HostBillData.ApiKey;
                query["call"] = HostBillData.GetClientDetails;
                query["id"] = clientId.ToString();
                // Writing the query back into builder is what puts the parameters into url;
                // without it the request would go to the bare base address.
                builder.Query = query.ToString();
                var url = builder.ToString();
                try
                {
                    var response = await httpClient.GetAsync(url, cancellationToken);
                    response.EnsureSuccessStatusCode();
                    var stringResult = await response.Content.ReadAsStringAsync(cancellationToken);
                    var result = JsonSerializer.Deserialize<Models.Client>(stringResult);
                    if (result == null)
                    {
                        result = new Models.Client();
                        result.Success = false;
                        result.Error = new List<string> { AppResource.SupportContact };
                    }
                    return result;
                }
                catch (Exception ex)
                {
                    return new Models.Client()
                    {
                        Success = false,
                        Error = new List<string> { ex.Message }
                    };
                }
            }
        }
    }

    /// <summary>
    /// Lists products in two requests on one HttpClient. The order pages call yields categories,
    /// the one whose Slug equals HostBillData.Slug is picked, and its Id is sent with the products
    /// call. Every failure ends in an empty list: no matching category, a null reply, or a
    /// non-success status.
    /// </summary>
    public static async Task<IList<Product>> GetProductsAsync(CancellationToken cancellationToken = default)
    {
        using (var httpClientHandler = new HttpClientHandler())
        {
            using (var httpClient = new HttpClient(httpClientHandler))
            {
                // get order pages and find the category by its slug
                var builder = new UriBuilder(HostBillData.Url);
                var query = HttpUtility.ParseQueryString(builder.Query);
                query["api_id"] = HostBillData.ApiId;
                query["api_key"] = HostBillData.ApiKey;
                query["call"] = HostBillData.GetOrderPages;
                builder.Query = query.ToString();
                var url = builder.ToString();
                try
                {
                    var response = await httpClient.GetAsync(url, cancellationToken);
                    response.EnsureSuccessStatusCode();
                    var stringResult = await response.Content.ReadAsStringAsync(cancellationToken);
                    var result = JsonSerializer.Deserialize<OrderPage>(stringResult);
                    if (result == null)
                    {
                        result = new OrderPage();
                        result.Success = false;
                        result.Error = new List<string> { AppResource.SupportContact };
                    }
                    // First throws when no category matches. The null fallback above has no
                    // categories, so a null reply also ends in the catch and returns an empty
                    // list.
                    var category = result.Categories.First(x => x.Slug == HostBillData.Slug);

                    // get products for the category
                    query["call"] = HostBillData.GetProducts;
                    query["id"] = category.Id.ToString();
                    builder.Query = query.ToString();
                    url = builder.ToString();
                    var response2 = await httpClient.GetAsync(url, cancellationToken);
                    response2.EnsureSuccessStatusCode();
                    var stringResult2 = await response2.Content.ReadAsStringAsync(cancellationToken);
                    var result2 = JsonSerializer.Deserialize<ProductCollection>(stringResult2);
                    // Only the dictionary's values are returned and its keys are dropped. A null
                    // reply leaves result2 null, so this member access throws, and the catch turns
                    // that into an empty list.
                    return result2.Products.Values.ToList();
                }
                catch (Exception)
                {
                    return new List<Product>();
                }
            }
        }
    }

    /// <summary>
    /// Returns the first product whose Price is exactly 0. When none is free, or the list came back
    /// empty after a failure, it returns a new default Product with Id 0 and empty strings.
    /// </summary>
    public static async Task<Product> GetFreeProductsAsync(CancellationToken cancellationToken = default)
    {
        var products = await GetProductsAsync(cancellationToken);
        return products.FirstOrDefault(x => x.Price == 0) ?? new Product();
    }

    /// <summary>
    /// Unlike the other methods, this one can throw. First raises InvalidOperationException when no
    /// product has the id, which also happens whenever GetProductsAsync returned an empty list
    /// after a failure.
    /// </summary>
    public static async Task<Product> GetProductByIdAsync(int productId, CancellationToken cancellationToken = default)
    {
        var products = await GetProductsAsync(cancellationToken);
        return products.First(x => x.Id == productId);
    }

    /// <summary>
    /// Fetches the client's orders through the client_id filter and keeps only those that the
    /// condition below counts as completed.
    /// </summary>
    public static async Task<GetOrdersResponse> GetOrdersCompletedAsync(int clientId, CancellationToken cancellationToken = default)
    {
        using (var httpClientHandler = new HttpClientHandler())
        {
            using (var httpClient = new HttpClient(httpClientHandler))
            {
                var builder = new UriBuilder(HostBillData.Url);
                var query = HttpUtility.ParseQueryString(builder.Query);
                query["api_id"] = HostBillData.ApiId;
                query["api_key"] = HostBillData.ApiKey;
                query["call"] = HostBillData.GetOrders;
                query["filter[client_id]"] = clientId.ToString();
                builder.Query = query.ToString();
                var url = builder.ToString();
                try
                {
                    var response = await httpClient.GetAsync(url, cancellationToken);
                    response.EnsureSuccessStatusCode();
                    var stringResult = await response.Content.ReadAsStringAsync(cancellationToken);
                    var result = JsonSerializer.Deserialize<GetOrdersResponse>(stringResult);
                    if (result == null)
                    {
                        result = new GetOrdersResponse();
                        result.Success = false;
                        result.Error = new List<string> { AppResource.SupportContact };
                    }
                    // Because && binds tighter than ||, an order is kept when it is Active with a
                    // Paid invoice, or when its balance is Completed whatever its status. For
                    // example, Status Pending, InvStatus Paid and an empty Balance is dropped,
                    // while Status Pending with Balance Completed is kept. Comparisons are exact
                    // and case-sensitive, and null entries are skipped.
                    result.OrderDetails = result.OrderDetails.Where(x => x != null && (x.Status == "Active" && x.InvStatus == "Paid" || x.Balance == "Completed")).ToList();
                    return result;
                }
                catch (Exception ex)
                {
                    // OrderDetails stays the empty default list on this path.
                    return new GetOrdersResponse()
                    {
                        Success = false,
                        Error = new List<string> { ex.Message }
                    };
                }
            }
        }
    }

    /// <summary>
    /// Sends a delete for the order id as a GET and ignores the reply body. Every failure, from a
    /// non-success status to a cancelled token, ends in a plain return, so the caller cannot tell
    /// whether the order was removed.
    /// </summary>
    public static async Task DeleteOrderAsync(int orderId, CancellationToken cancellationToken = default)
    {
        using (var httpClientHandler = new HttpClientHandler())
        {
            using (var httpClient = new HttpClient(httpClientHandler))
            {
                var builder = new UriBuilder(HostBillData.Url);
                var query = HttpUtility.ParseQueryString(builder.Query);
                query["api_id"] = HostBillData.ApiId;
                query["api_key"] = HostBillData.ApiKey;
                query["call"] = HostBillData.DeleteOrder;
                query["id"] = orderId.ToString();
                builder.Query = query.ToString();
                var url = builder.ToString();
                try
                {
                    var response = await httpClient.GetAsync(url, cancellationToken);
                    response.EnsureSuccessStatusCode();
                }
                catch (Exception)
                {
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Places an order for one product on behalf of a client. The reply's order_id is exposed as
    /// the response's Id, which stays 0 on the failure paths.
    /// </summary>
    public static async Task<AddOrderResponse> AddOrderAsync(int clientId,int productId, CancellationToken cancellationToken = default)
    {
        using (var httpClientHandler = new HttpClientHandler())
        {
            using (var httpClient = new HttpClient(httpClientHandler))
            {
                var builder = new UriBuilder(HostBillData.Url);
                var query = HttpUtility.ParseQueryString(builder.Query);
                query["api_id"] = HostBillData.ApiId;
                query["api_key"] = HostBillData.ApiKey;
                query["call"] = HostBillData.AddOrder;
                query["client_id"] = clientId.ToString();
                query["product"] = productId.ToString();
                // The cycle is "m", the same key under which Product reads its Price. The three
                // flags below are each sent as "1".
                query["cycle"] = "m";
                query["confirm"] = "1";
                query["invoice_generate"] = "1";
                query["invoice_info"] = "1";
                builder.Query = query.ToString();
                var url = builder.ToString();
                try
                {
                    var response = await httpClient.GetAsync(url, cancellationToken);
                    response.EnsureSuccessStatusCode();
                    var stringResult = await response.Content.ReadAsStringAsync(cancellationToken);
                    var result = JsonSerializer.Deserialize<AddOrderResponse>(stringResult);
                    if (result == null)
                    {
                        result = new AddOrderResponse();
                        result.Success = false;
                        result.Error = new List<string> { AppResource.SupportContact };
                    }
                    return result;
                }
                catch (Exception ex)
                {
                    return new AddOrderResponse()
                    {
                        Success = false,
                        Error = new List<string> { ex.Message }
                    };
                }
            }
        }
    }

    /// <summary>
    /// Fetches one order by id. The reply's details object becomes OrderDetails, a single
    /// OrderDetail rather than a list.
    /// </summary>
    public static async Task<GetOrderDetailsResponse> GetOrderDetailAsync(int orderId, CancellationToken cancellationToken = default)
    {
        using (var httpClientHandler = new HttpClientHandler())
        {
            using (var httpClient = new HttpClient(httpClientHandler))
            {
                var builder = new UriBuilder(HostBillData.Url);
                var query = HttpUtility.ParseQueryString(builder.Query);
                query["api_id"] = HostBillData.ApiId;
                query["api_key"] = HostBillData.ApiKey;
                query["call"] = HostBillData.GetOrderDetails;
                query["id"] = orderId.ToString();
                builder.Query = query.ToString();
                var url = builder.ToString();
                try
                {
                    var response = await httpClient.GetAsync(url, cancellationToken);
                    response.EnsureSuccessStatusCode();
                    var stringResult = await response.Content.ReadAsStringAsync(cancellationToken);
                    var result = JsonSerializer.Deserialize<GetOrderDetailsResponse>(stringResult);
                    if (result == null)
                    {
                        result = new GetOrderDetailsResponse();
                        result.Success = false;
                        result.Error = new List<string> { AppResource.SupportContact };
                    }
                    return result;
                }
                catch (Exception ex)
                {
                    return new GetOrderDetailsResponse()
                    {
                        Success = false,
                        Error = new List<string> { ex.Message }
                    };
                }
            }
        }
    }

    /// <summary>
    /// Asks for the client's accounts filtered to status Suspended and reports whether any came
    /// back; userId is sent as the client_id filter.
    /// </summary>
    public static async Task<bool> HasAccountsSuspendedAsync(int userId, CancellationToken cancellationToken = default)
    {
        using (var httpClientHandler = new HttpClientHandler())
        {
            using (var httpClient = new HttpClient(httpClientHandler))
            {
                var builder = new UriBuilder(HostBillData.Url);
                var query = HttpUtility.ParseQueryString(builder.Query);
                query["api_id"] = HostBillData.ApiId;
                query["api_key"] = HostBillData.ApiKey;
                query["call"] = HostBillData.GetAccounts;
                query["filter[client_id]"] = userId.ToString();
                query["filter[status]"] = "Suspended";
                builder.Query = query.ToString();
                var url = builder.ToString();
                try
                {
                    var response = await httpClient.GetAsync(url, cancellationToken);
                    response.EnsureSuccessStatusCode();
                    var stringResult = await response.Content.ReadAsStringAsync(cancellationToken);
                    var result = JsonSerializer.Deserialize<GetAccountResponse>(stringResult);
                    if (result == null)
                    {
                        result = new GetAccountResponse();
                        result.Success = false;
                        result.Error = new List<string> { AppResource.SupportContact };
                    }
                    // A null reply falls back to an empty Accounts list and yields false. Caught
                    // failures also yield false, so an unreachable API looks the same as a client
                    // with no suspended accounts.
                    return result.Accounts.Any();
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }
    }
}
