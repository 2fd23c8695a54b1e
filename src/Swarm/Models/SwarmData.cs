/*
 * Holds settings for the object store: admin credentials, a base address that SWARM_URL can
 * override, the admin management URL built from it, resource kind names, and a name-filtering
 * pattern.
 */
namespace SwarmS3MAUI.Swarm.Models;

public static class SwarmData
{
    public const string UserName = "admin";
    public const string Password = "YOUR_PASSWORD";
    /// <summary>
    /// The object store's address: the SWARM_URL environment variable, else the live endpoint.
    /// </summary>
    public static readonly string DomainUrl = Environment.GetEnvironmentVariable("SWARM_URL") ?? "https://s3.pelvilio.example";
    /// <summary>
    /// Built once from DomainUrl, so changing SWARM_URL later has no effect.
    /// </summary>
    public static readonly string Url = DomainUrl + "/_admin/manage";
    /// <summary>
    /// Matches any character that is not a lowercase letter, digit or hyphen; in "My_Bucket", M, _
    /// and B match.
    /// </summary>
    public const string Pattern = "[^a-z0-9\\-]";
    public const string Tenants = "tenants";
    public const string Domains = "domains";
    public const string Buckets = "buckets";
    public const string Tokens = "tokens";
    /// <summary>
    /// The {0} slot takes a name that becomes the first label of the domain.
    /// </summary>
    public const string DomainName = "{0}.pelvilio.example";
}
