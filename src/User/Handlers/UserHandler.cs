/*
 * Signs users in or registers them with the billing service, and provisions a tenant, domain,
 * bucket and free quota on the storage service. It stores the user in data.json with the password
 * encrypted, and writes setting.ini and bucket.conf describing the bucket mount. Most methods
 * first read the stored user, so StoreUserInformation must run before ExistBucketAsync,
 * AddOrderAsync or GetConfigAsync within a login or registration. Mount, unmount and file watching
 * read the setting.ini section named after the user's bucket and hand it to a BucketHandler owned
 * by the instance.
 */
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.DataProtection;
using SwarmS3MAUI.Common.Models;
using SwarmS3MAUI.HostBill.Handlers;
using SwarmS3MAUI.HostBill.Models;
using SwarmS3MAUI.Resources.Strings;
using SwarmS3MAUI.Swarm.Handlers;
using SwarmS3MAUI.User.Models;
using SwarmS3MAUI.ViewModels;

namespace SwarmS3MAUI.User.Handlers;

using User = SwarmS3MAUI.User.Models.User;

public class UserHandler
{
    #region Fields & Properties

    /// <summary>
    /// Every mount, unmount and watch call of an instance goes through this handler, which shares
    /// the view model passed to the constructor.
    /// </summary>
    private readonly BucketHandler _bucketHandler;

    /// <summary>
    /// Holds the signed-in user as JSON. A missing file means nobody is signed in, and LogoutAsync
    /// deletes it.
    /// </summary>
    private static readonly string UserInfoFile = Path.Join(Path.GetDirectoryName(AppContext.BaseDirectory), "data.json");
    /// <summary>
    /// Written by ModifyIniFile and parsed by GetConfigSections, the only source of the mount
    /// configuration read here.
    /// </summary>
    private static readonly string SettingPath =
        Path.Join(Path.GetDirectoryName(AppContext.BaseDirectory), "bk_dep",
            "setting.ini");

    // The stored password is kept encrypted, with a key kept in the user's own profile.
    private static readonly IDataProtector PasswordProtector =
        DataProtectionProvider.Create("SwarmS3MAUI").CreateProtector("password");

    #endregion

    #region Constructors

    public UserHandler(SyncStatusViewModel syncStatusViewModel)
    {
        _bucketHandler = new BucketHandler(syncStatusViewModel);
    }

    #endregion

    #region Methods

    /// <summary>
    ///     To authenticate user based on email and password
    /// </summary>
    /// <param name="email">Email address</param>
    /// <param name="password">Password</param>
    /// <param name="cancellationToken">
    ///     <see cref="CancellationToken" />
    /// </param>
    public static async Task<Client> LoginAsync(string email, string password,
        CancellationToken cancellationToken = default)
    {
        var response = await HostBillHandler.VerifyClientAsync(email, password, cancellationToken);
        // Any verification failure is reported with one fixed message, replacing whatever errors
        // the service returned.
        if (!response.Success)
        {
            response.Error = ["Incorrect email or password"];
            return response;
        }

        response = await HostBillHandler.GetClientDetailsAsync(response.ClientId, cancellationToken);
        if (!response.Success)
            return response;

        // StoreUserInformation replaces this with the protected form, so the returned response
        // carries the encrypted password, not the typed one.
        response.User.Password = password;
        await StoreUserInformation(response.User, cancellationToken);

        // Must follow the store above, because ExistBucketAsync and AddOrderAsync read the user
        // from data.json.
        if (!await ExistBucketAsync(cancellationToken))
        {
            await CreateBucketForNewUserAsync(response.User, cancellationToken);
            var productResult = await HostBillHandler.GetFreeProductsAsync(cancellationToken);
            await AddOrderAsync(productResult.Id, cancellationToken);
        }

        var config = await GetConfigAsync(cancellationToken);
        // With no matching section GetConfigAsync yields an empty BucketInfo, whose bucket
        // differs, so the configuration is rewritten with a fresh token and drive letter.
        if (response.User.BucketName != config.Bucket)
        {
            await CreateConfigAsync(response.User, cancellationToken);
        }

        return response;
    }

    /// <summary>
    ///     To check if the user is authenticated and logged in
    /// </summary>
    /// <param name="cancellationToken">
    ///     <see cref="CancellationToken" />
    /// </param>
    public static async Task<bool> IsAuthenticatedAsync(CancellationToken cancellationToken = default)
    {
        var user = await GetCurrentUserAsync(cancellationToken);
        // Id 0 marks the empty User returned when no data file exists.
        if (user.Id == 0) return false;
        string password;
        try
        {
            password = PasswordProtector.Unprotect(user.Password);
        }
        catch (CryptographicException)
        {
            // A data file written before passwords were stored encrypted holds it as it is.
            password = user.Password;
        }
        // Runs a full login, so a successful check also re-stores the user and may provision a
        // bucket or rewrite the configuration.
        var result = await LoginAsync(user.Email, password, cancellationToken);
        return result.Success;
    }

    /// <summary>
    ///   To check if the bucket of the current user exists
    /// </summary>
    public static async Task<bool> ExistBucketAsync(CancellationToken cancellationToken = default)
    {
        var user = await GetCurrentUserAsync(cancellationToken);
        // With no stored user, the empty User's names are passed to the storage service.
        return await SwarmHandler.ExistBucketAsync(user.TenantName, user.DomainName, user.BucketName, cancellationToken);
    }

    /// <summary>
    ///   To register a new user
    /// </summary>
    /// <param name="newUser">New user's information</param>
    /// <param name="cancellationToken">
    ///     <see cref="CancellationToken" />
    /// </param>
    public static async Task<Client> RegisterAsync(CreateUser newUser, CancellationToken cancellationToken = default)
    {
        var user = new User { Email = newUser.Email, FirstName = newUser.FirstName, LastName = newUser.LastName, Password = newUser.Password };
        // Storage-side resources are created before the billing client. Only the quota step's
        // result decides success, and on failure no billing client is made.
        var response = await CreateBucketForNewUserAsync(user, cancellationToken);
        var result = new Client();
        if (!response)
        {
            result.Success = false;
            result.Error = [AppResource.SupportContact];
            return result;
        }

        result = await HostBillHandler.AddClientAsync(newUser, cancellationToken);
        if (!result.Success)
            return result;

        // retrieve user information to save
        result = await HostBillHandler.GetClientDetailsAsync(result.ClientId, cancellationToken);
        result.User.Password = newUser.Password;
        // Storing comes before AddOrderAsync, which takes the client id from the stored user.
        await StoreUserInformation(result.User, cancellationToken);

        var productResult = await HostBillHandler.GetFreeProductsAsync(cancellationToken);
        await AddOrderAsync(productResult.Id, cancellationToken);

        await CreateConfigAsync(result.User, cancellationToken);
        return result;
    }

    /// <summary>
    ///     To mount a bucket
    /// </summary>
    /// <param name="cancellationToken">
    ///     <see cref="CancellationToken" />
    /// </param>
    public async Task<bool> MountBucketForUserAsync(CancellationToken cancellationToken = default)
    {
        var info = await GetConfigAsync(cancellationToken);
        // Makes sure the per-bucket mount program and XML exist and match the drive before the
        // mount starts.
        MountHandler.CreateMountTool(info.Bucket, info.Local);
        return _bucketHandler.StartMount(info);
    }

    /// <summary>
    ///     To unmount a bucket
    /// </summary>
    /// <param name="cancellationToken">
    ///     <see cref="CancellationToken" />
    /// </param>
    public async Task<bool> UnMountBucketAsync(CancellationToken cancellationToken = default)
    {
        var info = await GetConfigAsync(cancellationToken);
        return _bucketHandler.StopMount(info);
    }

    /// <summary>
    ///     To Logout the application and unmounted the bucket
    /// </summary>
    /// <param name="cancellationToken">
    ///     <see cref="CancellationToken" />
    /// </param>
    public async Task<bool> LogoutAsync(CancellationToken cancellationToken = default)
    {
        var info = await GetConfigAsync(cancellationToken);
        // The configuration is read and the mount stopped before bk_dep is deleted, since
        // setting.ini lives there. File errors are ignored, so the result reflects only the
        // unmount.
        var result = _bucketHandler.StopMount(info);
        try
        {
            File.Delete(UserInfoFile);
            Directory.Delete(Path.Join(Path.GetDirectoryName(AppContext.BaseDirectory), "bk_dep"), true);
        }
        catch (Exception)
        {
            // ignored
        }

        return result;
    }

    /// <summary>
    ///     To start sync file between local storage and remote storage
    /// </summary>
    /// <param name="cancellationToken">
    ///     <see cref="CancellationToken" />
    /// </param>
    public async Task StartWatchSystemFileAsync(CancellationToken cancellationToken = default)
    {
        var config = await GetConfigAsync(cancellationToken);
        _bucketHandler.StartWatchSystemFile(config.Local, config.Bucket, config.Status);
    }

    /// <summary>
    ///     To add order for selected product
    /// </summary>
    /// <param name="productId">Product ID</param>
    /// <param name="cancellationToken">
    ///     <see cref="CancellationToken" />
    /// </param>
    public static async Task<AddOrderResponse> AddOrderAsync(int productId, CancellationToken cancellationToken = default)
    {
        var user = await GetCurrentUserAsync(cancellationToken);
        return await HostBillHandler.AddOrderAsync(user.Id, productId, cancellationToken);
    }

    /// <summary>
    ///     To Get configuration information for bucket
    /// </summary>
    /// <param name="cancellationToken">
    ///     <see cref="CancellationToken" />
    /// </param>
    public static async Task<BucketInfo> GetConfigAsync(CancellationToken cancellationToken = default)
    {
        var user = await GetCurrentUserAsync(cancellationToken);
        var section = GetConfigSections();
        // Takes the first section whose name equals the stored user's bucket, or an empty
        // BucketInfo when none matches or setting.ini is missing.
        return section.FirstOrDefault(x => x.Bucket == user.BucketName) ?? new BucketInfo();
    }

    private static async Task CreateConfigAsync(User user, CancellationToken cancellationToken = default)
    {
        // A new token is requested on each call, so rewriting the configuration also replaces the
        // stored keys.
        var token = await SwarmHandler.CreateTokenForTenantAsync(user.TenantName, cancellationToken);

        var cfg = new BucketInfo
        {
            Bucket = user.BucketName,
            EndPoint = "https://" + user.DomainName + ":8090",
            Local = GetFreeDriveLetter(),
            AccessKey = token.AccessKey,
            SecretKey = token.SecretKey
        };

        // Creating bk_dep first is required, because the ini and conf writers that follow throw if
        // the folder is missing. The ini file is overwritten, while bucket.conf only gains a
        // missing section.
        MountHandler.CreateFolderAndFiles();
        ModifyIniFile(cfg);
        MountHandler.AddDataToConfFile(cfg);
    }

    /// <summary>
    ///     To create free quota for new user
    /// </summary>
    /// <param name="user">User information</param>
    /// <param name="cancellationToken">
    ///     <see cref="CancellationToken" />
    /// </param>
    public static async Task<bool> CreateFreeQuotaAsync(User user, CancellationToken cancellationToken = default)
    {
        var freeProducts = await HostBillHandler.GetFreeProductsAsync(cancellationToken);
        // The first tag value of the free product is used as the quota, or "" when the product has
        // no tags.
        return await SwarmHandler.CreateQuotaAsync(user.TenantName, user.DomainName, user.BucketName,
            freeProducts.Tags.Values.FirstOrDefault() ?? "", cancellationToken);
    }

    private static async Task<bool> CreateBucketForNewUserAsync(User user,
        CancellationToken cancellationToken = default)
    {
        // The tenant, domain and bucket steps are awaited in this order, but their results are not
        // checked.
        await SwarmHandler.CreateTenantAsync(user.TenantName, cancellationToken);
        await SwarmHandler.CreateDomainAsync(user.TenantName, user.DomainName, cancellationToken);
        await SwarmHandler.CreateBucketAsync(user.TenantName, user.DomainName, user.BucketName, cancellationToken);
        return await CreateFreeQuotaAsync(user, cancellationToken);
    }

    /// <summary>
    ///     To Get current user information stored in the user data file
    /// </summary>
    /// <param name="cancellationToken">
    ///     <see cref="CancellationToken" />
    /// </param>
    public static async Task<User> GetCurrentUserAsync(CancellationToken cancellationToken = default)
    {
        if (!File.Exists(UserInfoFile))
            return new User();

        // A JSON "null" gives an empty User; malformed JSON throws.
        return  JsonSerializer.Deserialize<User>(await File.ReadAllTextAsync(UserInfoFile, cancellationToken)) ?? new User();
    }

    private static async Task StoreUserInformation(User user, CancellationToken cancellationToken = default)
    {
        // This changes the caller's object. Write errors are ignored, so a later read may see the
        // old file or none.
        user.Password = PasswordProtector.Protect(user.Password);
        var userJson = JsonSerializer.Serialize(user);
        try
        {
            await File.WriteAllTextAsync(UserInfoFile, userJson, cancellationToken);
        }
        catch (Exception)
        {
            // ignored
        }
    }

    private static string GetFreeDriveLetter()
    {
        var procStartInfo = new ProcessStartInfo
        {
            FileName = "powershell.exe",
            Arguments = @"-Command ls function:[d-z]: -n | ?{ !(test-path $_) } | random",
            RedirectStandardOutput = true,
            UseShellExecute = false,
            CreateNoWindow = true
        };

        try
        {
            using var proc = Process.Start(procStartInfo);
            using var reader = proc!.StandardOutput;
            // Line breaks and tabs are stripped. If every letter is taken, the output is empty and
            // so is the result.
            return Regex.Replace(reader.ReadToEnd(), @"\t|\n|\r", "");
        }
        catch (Exception)
        {
            // Falls back to Z: when PowerShell cannot be started.
            return "Z:";
        }
    }

    private static void ModifyIniFile(BucketInfo bucketInfo)
    {
        // Writes exactly six key lines, the count ReadIniFile waits for, with the status always
        // starting as Stopped. The whole file is replaced, so only one bucket section is kept.
        var setting = new List<string>
        {
            "[" + bucketInfo.Bucket + "]",
            "endpoint = " + bucketInfo.EndPoint,
            "access_key_id = " + bucketInfo.AccessKey,
            "secret_access_key = " + bucketInfo.SecretKey,
            "remotepath = " + bucketInfo.Bucket,
            "localpath = " + bucketInfo.Local,
            "status = Stopped",
            string.Empty
        };

        File.WriteAllLines(SettingPath, setting);
    }

    private static IList<BucketInfo> GetConfigSections()
    {
        var section = new List<BucketInfo>();
        if (!File.Exists(SettingPath)) return section;

        var lines = File.ReadAllLines(SettingPath);

        var remote = string.Empty;
        var local = string.Empty;
        var endpoint = string.Empty;
        var status = string.Empty;

        foreach (var line in lines)
        {
            if (string.IsNullOrWhiteSpace(line))
                continue;

            // Lines are not trimmed here, so an indented header is not recognised; only the outer
            // brackets are removed.
            if (line.StartsWith('[') && line.EndsWith(']'))
            {
                remote = line.Trim('[', ']');
            }
            else if (line.Contains('='))
            {
                var parts = line.Split(['='], 2);
                if (parts.Length == 2)
                {
                    var key = parts[0].Trim();
                    var value = parts[1].Trim();

                    // Only localpath, endpoint and status are tracked. The access keys are not
                    // read back, so returned entries carry no keys.
                    switch (key)
                    {
                        case "localpath":
                            local = value;
                            break;
                        case "endpoint":
                            endpoint = value;
                            break;
                        case "status":
                            status = value;
                            break;
                    }
                }
            }

            // An entry is emitted as soon as all three tracked values are set, and then they
            // reset. For a file from ModifyIniFile this happens on the "status = Stopped" line.
            if (local == string.Empty
                || endpoint == string.Empty
                || status == string.Empty) continue;

            section.Add(new BucketInfo { Bucket = remote, Local = local, EndPoint = endpoint, Status = status });

            remote = string.Empty;
            local = string.Empty;
            endpoint = string.Empty;
            status = string.Empty;
        }

        return section;
    }

    #endregion
}
