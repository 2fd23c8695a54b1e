using System.Globalization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Quartz.Impl;
using SwarmS3MAUI.User.Handlers;
using SwarmS3MAUI.User.Models;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests;

/// <summary>
/// Runs each test against the stand-in services, hosted once in this process, with the app's
/// files, drive, buckets, services and scheduled jobs cleared and the culture English.
/// </summary>
public abstract class AppTest
{
    private static readonly WebApplication Servers = StartServers();
    private static int _users;

    protected static readonly string AppDir = AppContext.BaseDirectory;
    protected static readonly string Drive = "Z:\\";
    protected static readonly string ServiceManager = Path.Join(Path.GetTempPath(), "service-manager");

    protected static Billing Billing => Servers.Services.GetRequiredService<Billing>();
    protected static ObjectStore Store => Servers.Services.GetRequiredService<ObjectStore>();

    protected AppTest()
    {
        foreach (var dir in new[] { Path.Join(AppDir, "bk_dep"), Drive, ServiceManager })
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
        File.Delete(Path.Join(AppDir, "data.json"));
        Wait(async () =>
        {
            var scheduler = await new StdSchedulerFactory().GetScheduler();
            await scheduler.Clear();
            while ((await scheduler.GetCurrentlyExecutingJobs()).Count > 0) await Task.Delay(10);
            return 0;
        });
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture =
            CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = new CultureInfo("en-US");
    }

    /// <summary>When set, the object store's token endpoint answers this text instead.</summary>
    protected static string? TokenReply;

    /// <summary>The query of every request the stand-in services got.</summary>
    protected static readonly List<string> Queries = [];

    private static WebApplication StartServers()
    {
        var servers = StandInServers.Build("--urls", "http://127.0.0.1:0");
        servers.Use(async (context, next) =>
        {
            lock (Queries) Queries.Add(context.Request.QueryString.ToString());
            if (TokenReply is { } reply && context.Request.Path == "/.TOKEN/") await context.Response.WriteAsync(reply);
            else await next();
        });
        servers.Start();
        var url = servers.Urls.First();
        Environment.SetEnvironmentVariable("HOSTBILL_URL", url + "/s3api.php");
        Environment.SetEnvironmentVariable("SWARM_URL", url);
        Environment.SetEnvironmentVariable("COUNTRIES_URL", url + "/api/v0.1");
        return servers;
    }

    /// <summary>Runs app code off the host's UI thread, whose work only the host runs.</summary>
    protected static T Wait<T>(Func<Task<T>> work) => Task.Run(work).GetAwaiter().GetResult();

    protected static CreateUser NewUser() => new()
    {
        Email = $"user{Interlocked.Increment(ref _users)}.{Environment.ProcessId}@example.se", FirstName = "Anna",
        LastName = "Berg", Password = "secret1", Address = "Storgatan 1", ZipCode = "11122", City = "Stockholm", Country = "Sweden"
    };

    /// <summary>A user registered and stored, with the bucket's config, but not mounted.</summary>
    protected static SwarmS3MAUI.User.Models.User Register()
    {
        Assert.True(Wait(() => UserHandler.RegisterAsync(NewUser())).Success);
        return Wait(() => UserHandler.GetCurrentUserAsync());
    }

    protected static DesktopHost StartHost()
    {
        var host = new DesktopHost();
        host.Start();
        return host;
    }

    /// <summary>Runs a program of the app's, as the app does, and gives its exit code.</summary>
    protected static int Run(string program, string arguments)
    {
        using var process = System.Diagnostics.Process.Start(Path.Join(AppDir, program), arguments);
        process.WaitForExit();
        return process.ExitCode;
    }

    protected static string Read(params string[] path) => File.ReadAllText(Path.Join([AppDir, .. path]));

    protected static string ServiceState(SwarmS3MAUI.User.Models.User user) =>
        File.Exists(Path.Join(ServiceManager, $"s3_mount_{user.BucketName}_Z"))
            ? File.ReadAllText(Path.Join(ServiceManager, $"s3_mount_{user.BucketName}_Z")).Trim()
            : "not installed";
}
