/*
 * Calls an HTTP admin API with Basic authentication to create tenants, domains, buckets and
 * storage quotas, to check whether a bucket exists, and to get a token for a tenant. Each method
 * builds its URL from the configured base and segment names and escapes each caller-supplied part
 * with Uri.EscapeDataString. Each one uses its own HttpClient, disposed when the method returns.
 * Failures during a request are reported through the return value: false, or an empty SwarmToken.
 */
using System.Net.Http.Headers;
using SwarmS3MAUI.Swarm.Models;

namespace SwarmS3MAUI.Swarm.Handlers;

public static class SwarmHandler {
    private static readonly string adminUrl = SwarmData.Url;
    private const string tenants = SwarmData.Tenants;
    private const string domains = SwarmData.Domains;
    private const string buckets = SwarmData.Buckets;
    /// <summary>
    /// Joined at compile time into 'user:password'. Each request UTF-8 encodes and Base64-encodes
    /// this value for the Basic header.
    /// </summary>
    private const string auth = $"{SwarmData.UserName}:{SwarmData.Password}";

    public static async Task<bool> CreateTenantAsync(string tenantName,
        CancellationToken cancellationToken = default) {
        using var httpClient = new HttpClient();
        var path = $"{adminUrl}/{tenants}/{Uri.EscapeDataString(tenantName)}";
        var request = new HttpRequestMessage(HttpMethod.Put, path);
        var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(auth);
        request.Headers.Authorization =
            new AuthenticationHeaderValue("Basic", Convert.ToBase64String(plainTextBytes));
        try {
            var response = await httpClient.SendAsync(request, cancellationToken);
            // EnsureSuccessStatusCode throws on any non-2xx status, and the catch turns that into
            // false.
            response.EnsureSuccessStatusCode();
            // Among successful responses, only 201 Created counts, so a 200 or 204 also returns
            // false.
            return response.StatusCode == System.Net.HttpStatusCode.Created;
        }
        catch (Exception) {
            return false;
        }
    }

    public static async Task<bool> CreateDomainAsync(string tenantName, string domainName,
        CancellationToken cancellationToken = default) {
        using var httpClient = new HttpClient();
        var path = $"{adminUrl}/{tenants}/{Uri.EscapeDataString(tenantName)}/{domains}/{Uri.EscapeDataString(domainName)}";
        var request = new HttpRequestMessage(HttpMethod.Put, path);
        var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(auth);
        request.Headers.Authorization =
            new AuthenticationHeaderValue("Basic", Convert.ToBase64String(plainTextBytes));
        try {
            var response = await httpClient.SendAsync(request, cancellationToken);
            response.EnsureSuccessStatusCode();
            // Uses the same rule as tenant creation: true only on 201 Created, false on any other
            // status or exception.
            return response.StatusCode == System.Net.HttpStatusCode.Created;
        }
        catch (Exception) {
            return false;
        }
    }

    public static async Task<bool> CreateBucketAsync(string tenantName, string domainName, string bucketName,
        CancellationToken cancellationToken = default) {
        using var httpClient = new HttpClient();
        var path =
            $"{adminUrl}/{tenants}/{Uri.EscapeDataString(tenantName)}/{domains}/{Uri.EscapeDataString(domainName)}/{buckets}/{Uri.EscapeDataString(bucketName)}";
        var request = new HttpRequestMessage(HttpMethod.Put, path);
        var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(auth);
        request.Headers.Authorization =
            new AuthenticationHeaderValue("Basic", Convert.ToBase64String(plainTextBytes));
        try {
            var response = await httpClient.SendAsync(request, cancellationToken);
            response.EnsureSuccessStatusCode();
            // The bucket is created under the tenant and domain path, so both must already exist
            // for this to return true.
            return response.StatusCode == System.Net.HttpStatusCode.Created;
        }
        catch (Exception) {
            return false;
        }
    }

    public static async Task<bool> CreateQuotaAsync(string tenantName, string domainName, string bucketName,
        string tag,
        CancellationToken cancellationToken = default) {
        // A null or blank tag falls back to a 10240MB limit. The value is escaped into the query
        // string, and state=notify is sent with it.
        if (string.IsNullOrWhiteSpace(tag)) tag = "10240MB";
        using var httpClient = new HttpClient();
        var path =
            $"{adminUrl}/{tenants}/{Uri.EscapeDataString(tenantName)}/{domains}/{Uri.EscapeDataString(domainName)}/{buckets}/{Uri.EscapeDataString(bucketName)}/" +
            $"quota/storage/limit?limit={Uri.EscapeDataString(tag)}&state=notify";
        var request = new HttpRequestMessage(HttpMethod.Put, path);
        var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(auth);
        request.Headers.Authorization =
            new AuthenticationHeaderValue("Basic", Convert.ToBase64String(plainTextBytes));
        try {
            var response = await httpClient.SendAsync(request, cancellationToken);
            response.EnsureSuccessStatusCode();
            // Unlike the create calls, success here means 200 OK.
            return response.StatusCode == System.Net.HttpStatusCode.OK;
        }
        catch (Exception) {
            return false;
        }
    }

    public static async Task<bool> ExistBucketAsync(string tenantName, string domainName, string bucketName,
        CancellationToken cancellationToken = default) {
        using var httpClient = new HttpClient();
        var path =
            $"{adminUrl}/{tenants}/{Uri.EscapeDataString(tenantName)}/{domains}/{Uri.EscapeDataString(domainName)}/{buckets}/{Uri.EscapeDataString(bucketName)}";
        var request = new HttpRequestMessage(HttpMethod.Get, path);
        var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(auth);
        request.Headers.Authorization =
            new AuthenticationHeaderValue("Basic", Convert.ToBase64String(plainTextBytes));
        try {
            var response = await httpClient.SendAsync(request, cancellationToken);
            response.EnsureSuccessStatusCode();
            // Any non-2xx status, such as 404 for a missing bucket, ends in the catch. So false
            // covers a missing bucket as well as network errors and cancellation.
            return response.StatusCode == System.Net.HttpStatusCode.OK;
        }
        catch (Exception) {
            return false;
        }
    }

    /// <summary>
    /// Makes two requests on one client. The first POST asks the token endpoint for a secret key.
    /// The second POST sends that key and an expiry value in custom headers to the tenant's token
    /// collection and deserializes its JSON reply.
    /// </summary>
    public static async Task<SwarmToken> CreateTokenForTenantAsync(string tenantName,
        CancellationToken cancellationToken = default) {
        using var httpClient = new HttpClient();
        var path = $"{SwarmData.DomainUrl}/.TOKEN/";
        var request = new HttpRequestMessage(HttpMethod.Post, path);
        var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(auth);
        request.Headers.Authorization =
            new AuthenticationHeaderValue("Basic", Convert.ToBase64String(plainTextBytes));

        try {
            // Get secret key from swarm.
            var response = await httpClient.SendAsync(request, cancellationToken);
            response.EnsureSuccessStatusCode();
            var data = await response.Content.ReadAsStringAsync(cancellationToken);
            // The reply is split on single spaces and the second word is taken, so 'x y z' gives
            // 'y'. A reply without a space throws, and the catch turns that into an empty token.
            var secretKey = data.Split(" ")[1];
            // Make request and add header information into header.
            path = $"{adminUrl}/{tenants}/{Uri.EscapeDataString(tenantName)}/{SwarmData.Tokens}";
            // A new request message is needed because an HttpRequestMessage cannot be sent twice,
            // which is also why the Authorization header is set again.
            request = new HttpRequestMessage(HttpMethod.Post, path);
            request.Headers.Add("X-User-Secret-Key-Meta", secretKey);
            request.Headers.Add("X-User-Token-Expires-Meta", "2099");
            request.Headers.Authorization =
                new AuthenticationHeaderValue("Basic", Convert.ToBase64String(plainTextBytes));

            response = await httpClient.SendAsync(request, cancellationToken);
            response.EnsureSuccessStatusCode();
            var dataToken = await response.Content.ReadAsStringAsync(cancellationToken);
            // A JSON body of null deserializes to null and is replaced by an empty token, the same
            // value returned on any failure.
            return System.Text.Json.JsonSerializer.Deserialize<SwarmToken>(dataToken) ?? new SwarmToken();
        }
        catch (Exception) {
            return new SwarmToken();
        }
    }
}
