// Stand-ins for the three outside services the app calls, in one small web program on 127.0.0.1:
// - the billing and sign-in system (a plain stand-in), called with a query or a form: clients and
//   orders in memory; every order stays unpaid and no account is suspended unless a test calls
//   MarkPaid or Suspend;
// - the object store's admin API: tenants, domains, buckets, quotas and tokens in memory;
// - the countries API: countries and their states from servers.json.
// Given a state file (--state PATH), the clients, orders, id sequence and the object store's items
// are read from it at start and written to it after each request.
// Run: dotnet run --project stubs/Servers -- --urls http://127.0.0.1:5080 [--state PATH]
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

StandInServers.Build(args).Run();

public static class StandInServers
{
    public static WebApplication Build(params string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        var data = JsonNode.Parse(File.ReadAllText(Path.Join(AppContext.BaseDirectory, "servers.json")))!;
        var billing = new Billing(data);
        var store = new ObjectStore();
        var statePath = builder.Configuration["state"];
        if (File.Exists(statePath))
        {
            var saved = JsonSerializer.Deserialize<SavedState>(File.ReadAllText(statePath))!;
            billing.Clients.AddRange(saved.Clients);
            billing.Orders.AddRange(saved.Orders);
            billing.LastId = saved.LastId;
            foreach (var (path, quota) in saved.Items) store.Items[path] = quota;
        }
        builder.Services.AddSingleton(billing);
        builder.Services.AddSingleton(store);
        var app = builder.Build();
        if (statePath is not null)
            app.Use(async (context, next) =>
            {
                await next(context);
                lock (billing.Orders) lock (store.Items)
                    File.WriteAllText(statePath, JsonSerializer.Serialize(new SavedState(billing.Clients, billing.Orders, billing.LastId, store.Items)));
            });

        app.MapGet("/s3api.php", (HttpRequest request, Billing billing) => Results.Json(billing.Call(request.Query)));
        app.MapPost("/s3api.php", async (HttpRequest request, Billing billing) =>
            Results.Json(billing.Call(new QueryCollection((await request.ReadFormAsync()).ToDictionary()))));

        var admin = app.MapGroup("/").AddEndpointFilter(async (context, next) =>
            context.HttpContext.Request.Headers.Authorization == ObjectStore.AdminAuth
                ? await next(context) : Results.Unauthorized());
        const string tenant = "/_admin/manage/tenants/{tenant}";
        const string domain = tenant + "/domains/{domain}";
        const string bucket = domain + "/buckets/{bucket}";
        admin.MapPut(tenant, (string tenant, ObjectStore store) => store.Create(tenant, ""));
        admin.MapPut(domain, (string tenant, string domain, ObjectStore store) => store.Create($"{tenant}/{domain}", tenant));
        admin.MapPut(bucket, (string tenant, string domain, string bucket, ObjectStore store) =>
            store.Create($"{tenant}/{domain}/{bucket}", $"{tenant}/{domain}"));
        admin.MapGet(bucket, (string tenant, string domain, string bucket, ObjectStore store) =>
            store.Exists($"{tenant}/{domain}/{bucket}") ? Results.Ok() : Results.NotFound());
        admin.MapPut(bucket + "/quota/storage/limit", (string tenant, string domain, string bucket, string limit, ObjectStore store) =>
            store.SetQuota($"{tenant}/{domain}/{bucket}", limit) ? Results.Ok() : Results.NotFound());
        admin.MapPost("/.TOKEN/", () => $"Secret {ObjectStore.NewKey()}");
        admin.MapPost(tenant + "/tokens", (string tenant, HttpRequest request, ObjectStore store) =>
            store.Exists(tenant)
                ? Results.Json(new { token = ObjectStore.NewKey(), secret = request.Headers["X-User-Secret-Key-Meta"].ToString() })
                : Results.NotFound());

        var countries = data["countries"]!.AsObject();
        // Each country here carries only its name, while the public countries API also returns its
        // codes, its cities and a msg field.
        app.MapGet("/api/v0.1/countries", () => new
        {
            error = false,
            data = countries.Select(country => new { country = country.Key })
        });
        app.MapPost("/api/v0.1/countries/states", (JsonObject body) =>
            countries[body["country"]?.GetValue<string>() ?? ""] is JsonArray states
                ? Results.Json(new { error = false, data = new { name = body["country"]!.GetValue<string>(), states = states.Select(s => new { name = s!.GetValue<string>() }) } })
                : Results.NotFound(new { error = true, msg = "country not found" }));
        return app;
    }

    private record SavedState(List<Billing.Client> Clients, List<Billing.Order> Orders, int LastId, Dictionary<string, string> Items);
}

/// <summary>The object store's tenants, domains and buckets, each under its path, with quotas.</summary>
public class ObjectStore
{
    public static readonly string AdminAuth = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("admin:YOUR_PASSWORD"));

    public Dictionary<string, string> Items { get; } = new();

    public static string NewKey() => Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();

    public bool Exists(string path)
    {
        lock (Items) return Items.ContainsKey(path);
    }

    /// <summary>201 when made, 200 when it exists, 404 when what it belongs to doesn't.</summary>
    public IResult Create(string path, string parent)
    {
        lock (Items)
        {
            if (parent != "" && !Items.ContainsKey(parent)) return Results.NotFound();
            if (!Items.TryAdd(path, "")) return Results.Ok();
            return Results.Created(path, null);
        }
    }

    public bool SetQuota(string bucketPath, string limit)
    {
        lock (Items)
        {
            if (!Items.ContainsKey(bucketPath)) return false;
            Items[bucketPath] = limit;
            return true;
        }
    }
}

/// <summary>The billing system: its clients, orders (one account each) and plans.</summary>
public class Billing(JsonNode data)
{
    public const string ApiId = "YOUR_API_ID";
    public const string ApiKey = "YOUR_API_KEY";

    public record Client(int Id, string Email, string Password, string FirstName, string LastName);

    public class Order
    {
        public int Id { get; init; }
        public int ClientId { get; init; }
        public string ProductId { get; init; } = "";
        public string Status { get; set; } = "Pending";
        public string InvStatus { get; set; } = "Unpaid";
        public string Balance { get; set; } = "Incomplete";
        public string AccountStatus { get; set; } = "Pending";
    }

    public List<Client> Clients { get; } = [];

    public List<Order> Orders { get; } = [];

    public int LastId { get; set; } = 100;

    /// <summary>For tests only: the order's invoice is paid and its account active.</summary>
    public void MarkPaid(int orderId)
    {
        lock (Orders)
        {
            var order = Orders.Single(o => o.Id == orderId);
            (order.Status, order.InvStatus, order.Balance, order.AccountStatus) = ("Active", "Paid", "Completed", "Active");
        }
    }

    /// <summary>For tests only: the order's account is suspended.</summary>
    public void Suspend(int orderId)
    {
        lock (Orders) Orders.Single(o => o.Id == orderId).AccountStatus = "Suspended";
    }

    public object Call(IQueryCollection query)
    {
        if (query["api_id"] != ApiId || query["api_key"] != ApiKey) return Fail("Invalid API credentials");
        lock (Orders)
        {
            // Clients and orders share one id sequence, so an id names one of them only.
            var client = Clients.FirstOrDefault(c => c.Id.ToString() == query["id"] || c.Id.ToString() == query["client_id"]);
            var clientFilter = query["filter[client_id]"].ToString();
            var order = Orders.FirstOrDefault(o => o.Id.ToString() == query["id"]);
            var products = data["products"]!.AsArray();
            switch (query["call"])
            {
                case "addClient":
                    if (Clients.Any(c => c.Email == query["email"])) return Fail("Email is already registered");
                    client = new Client(++LastId, query["email"]!, query["password"]!, query["firstname"]!, query["lastname"]!);
                    Clients.Add(client);
                    return new { success = true, client_id = client.Id.ToString() };
                case "verifyClientLogin":
                    client = Clients.FirstOrDefault(c => c.Email == query["email"] && c.Password == query["password"]);
                    return client is null ? Fail("Invalid login details") : new { success = true, client_id = client.Id.ToString() };
                case "getClientDetails":
                    return client is null ? Fail("Client not found") : new
                    {
                        success = true,
                        client = new { client_id = client.Id.ToString(), email = client.Email, firstname = client.FirstName, lastname = client.LastName }
                    };
                case "getOrderPages":
                    return new { success = true, categories = new[] { data["category"] } };
                case "getProducts":
                    return query["id"] != data["category"]!["id"]!.GetValue<string>() ? Fail("Category not found") : new
                    {
                        success = true,
                        products = products.ToDictionary(p => p!["id"]!.GetValue<string>(), p => p)
                    };
                case "addOrder":
                    if (client is null || !products.Any(p => p!["id"]!.GetValue<string>() == query["product"])) return Fail("Invalid order");
                    order = new Order { Id = ++LastId, ClientId = client.Id, ProductId = query["product"]! };
                    Orders.Add(order);
                    // The invoice id is only the order id plus 1000 (order 102 gives invoice 1102)
                    // and no invoice is stored, unlike a billing system that keeps invoices of its
                    // own.
                    return new { success = true, order_id = order.Id.ToString(), invoice_id = (order.Id + 1000).ToString() };
                case "getOrderDetails":
                    return order is null ? Fail("Order not found") : new { success = true, details = Details(order) };
                case "getOrders":
                    return new { success = true, orders = Orders.Where(o => o.ClientId.ToString() == clientFilter).Select(Details) };
                case "deleteOrder":
                    return order is not null && Orders.Remove(order) ? new { success = true } : Fail("Order not found");
                case "getAccounts":
                    return new
                    {
                        success = true,
                        accounts = Orders.Where(o => o.ClientId.ToString() == clientFilter && o.AccountStatus == query["filter[status]"])
                            .Select(o => new { id = o.Id.ToString(), status = o.AccountStatus, product_id = o.ProductId })
                    };
                default:
                    return Fail("Unknown call");
            }
        }
    }

    private static object Details(Order order) => new
    {
        id = order.Id.ToString(),
        status = order.Status,
        invstatus = order.InvStatus,
        balance = order.Balance,
        hosting = new[] { new { product_id = order.ProductId } }
    };

    private static object Fail(string error) => new { success = false, error = new[] { error } };
}
