/*
 * Checks mounting, unmounting, syncing and config handling. The per-bucket mount helper in bk_dep
 * is installed as a service whose state the tests read from files in the service-manager folder.
 * setting.ini records each section's status, and a sync tool runs when files change on a watched
 * drive. Several tests replace the helper or the sync tool with shell scripts that write large
 * output, fail or run slowly. Most tests call MountHandler, BucketHandler or UserHandler directly;
 * only the logout test uses the desktop host.
 */
using SwarmS3MAUI.Common.Models;
using SwarmS3MAUI.Common.Services;
using SwarmS3MAUI.Pages;
using SwarmS3MAUI.Swarm.Handlers;
using SwarmS3MAUI.User.Handlers;
using SwarmS3MAUI.ViewModels;

namespace Tests;

public class MountTests : AppTest
{
    /// <summary>
    /// The helper's name carries the bucket and drive letter, matching the service file name that
    /// ServiceState reads.
    /// </summary>
    private static string MountTool(SwarmS3MAUI.User.Models.User user) => Path.Join("bk_dep", $"s3_mount_{user.BucketName}_Z.exe");

    [Fact]
    public void MountStartsAnInstalledStoppedServiceWithoutInstallingItAgain()
    {
        var user = Register();
        MountHandler.CreateMountTool(user.BucketName, "Z:");
        // Installing the helper beforehand leaves the service in place, so the mount has to start
        // it rather than install it.
        Assert.Equal(0, Run(MountTool(user), "install"));

        Assert.True(Wait(() => new UserHandler(new SyncStatusViewModel()).MountBucketForUserAsync()));
        Assert.Equal("Running", ServiceState(user));
        Assert.Contains("status = Running", Read("bk_dep", "setting.ini"));
    }

    [Fact]
    public void UnmountStopsAndUninstallsTheServiceAndAFailingStopKeepsTheStatus()
    {
        var user = Register();
        var handler = new UserHandler(new SyncStatusViewModel());
        Assert.True(Wait(() => handler.MountBucketForUserAsync()));
        // Stopping the service outside the handler makes the unmount fail, and setting.ini keeps
        // Running.
        Assert.Equal(0, Run(MountTool(user), "stop"));
        Assert.False(Wait(() => handler.UnMountBucketAsync()));
        Assert.Contains("status = Running", Read("bk_dep", "setting.ini"));

        Assert.Equal(0, Run(MountTool(user), "start"));
        // After a restart the unmount succeeds, writes Stopped and removes the service.
        Assert.True(Wait(() => handler.UnMountBucketAsync()));
        Assert.Contains("status = Stopped", Read("bk_dep", "setting.ini"));
        Assert.Equal("not installed", ServiceState(user));
    }

    [Fact]
    public void AFileWrittenOnTheMountedDriveIsSyncedToTheBucket()
    {
        var user = Register();
        var status = new SyncStatusViewModel();
        Assert.True(Wait(() => new UserHandler(status).MountBucketForUserAsync()));
        File.WriteAllText(Path.Join(Drive, "notes.txt"), "hello");

        // Waits up to 20 seconds for a status reporting a sync from drive Z, after which the file
        // must exist under buckets/<bucket>.
        Assert.True(SpinWait.SpinUntil(() => status.SyncStatus.StartsWith("Synchronization from drive 'Z:\\'"), 20000));
        Assert.True(File.Exists(Path.Join("buckets", user.BucketName, "notes.txt")));
    }

    [Fact]
    public void SyncGoesOnForOtherDrivesReportsAFailingToolAndStopsARunningSyncOnUnmount()
    {
        MountHandler.CreateFolderAndFiles();
        // Replaces bucket.exe in bk_dep with a shell script, so each step can make the sync tool
        // behave a chosen way.
        void SyncTool(string script) => File.WriteAllText(Path.Join(AppDir, "bk_dep", "bucket.exe"), "#!/bin/sh\n" + script + "\n");
        var status = new SyncStatusViewModel();
        var handler = new BucketHandler(status);
        foreach (var drive in new[] { "Z:", "Y:" }) Directory.CreateDirectory(drive + "\\");
        handler.StartWatchSystemFile("Z:", "rules", "Running");
        handler.StartWatchSystemFile("Y:", "other", "Running");
        // Watching two drives, then stopping Y and deleting its folder, checks that Z's watcher
        // keeps working.
        handler.StopMount(new BucketInfo { Bucket = "other", Local = "Y:" });
        Directory.Delete("Y:\\");

        // The tool writes a megabyte to stderr, and the sync must still finish and report success.
        SyncTool("head -c 1000000 /dev/zero >&2");
        File.WriteAllText(Path.Join(Drive, "a.txt"), "a");
        Assert.True(SpinWait.SpinUntil(() => status.SyncStatus.StartsWith("Synchronization from drive 'Z:\\'"), 20000));

        SyncTool("exit 3");
        File.WriteAllText(Path.Join(Drive, "b.txt"), "b");
        // A nonzero exit must appear as exactly this error status, carrying the code.
        Assert.True(SpinWait.SpinUntil(() => status.SyncStatus == "Error: the sync tool exited with code 3", 20000));

        var finished = Path.Join(AppDir, "finished");
        File.Delete(finished);
        // The script sleeps a second before touching a marker file, so stopping the mount while
        // the status reads Syncing must end the run before the marker is written.
        SyncTool($"sleep 1; touch '{finished}'");
        File.WriteAllText(Path.Join(Drive, "c.txt"), "c");
        Assert.True(SpinWait.SpinUntil(() => status.SyncStatus.StartsWith("Syncing"), 20000));
        handler.StopMount(new BucketInfo { Bucket = "rules", Local = "Z:" });
        // The pause outlasts the script's sleep, so a run that was not ended would have created
        // the marker by the check.
        Thread.Sleep(2000);
        Assert.Equal("Not started.", status.SyncStatus);
        Assert.False(File.Exists(finished));
    }

    [Fact]
    public void AMountHelperThatWritesMuchOutputStillFinishes()
    {
        MountHandler.CreateFolderAndFiles();
        // A helper that writes a megabyte to stdout is made executable, and MountDrive must still
        // return true within 20 seconds.
        File.WriteAllText(Path.Join(AppDir, "bk_dep", "s3_mount_rules_Z.exe"), "#!/bin/sh\nhead -c 1000000 /dev/zero\n");
        File.SetUnixFileMode(Path.Join(AppDir, "bk_dep", "s3_mount_rules_Z.exe"), UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        var mount = Task.Run(() => ProcessingMethods.MountDrive(new BucketInfo { Bucket = "rules", Local = "Z:" }));
        Assert.True(mount.Wait(20000) && mount.Result);
    }

    [Fact]
    public void LogoutUnmountsForgetsTheUserAndLandsOnLoginPage()
    {
        var user = Register();
        Assert.True(Wait(() => new UserHandler(new SyncStatusViewModel()).MountBucketForUserAsync()));
        var host = StartHost();
        // Logout must unmount, delete data.json, uninstall the service and remove bk_dep.
        host.Run("click Logout");

        Assert.IsType<LoginPage>(host.Page);
        Assert.False(File.Exists(Path.Join(AppDir, "data.json")));
        Assert.Equal("not installed", ServiceState(user));
        Assert.False(Directory.Exists(Path.Join(AppDir, "bk_dep")));
    }

    [Fact]
    public void StatusChangesOnlyInTheSectionWhoseEndpointAndDriveMatch()
    {
        MountHandler.CreateFolderAndFiles();
        // Both sections share the same name and drive and differ only in endpoint.
        string Section(string endpoint) =>
            $"[rules]\nendpoint = {endpoint}\naccess_key_id = a\nsecret_access_key = s\nremotepath = rules\nlocalpath = Z:\nstatus = Running\n";
        File.WriteAllText(Path.Join(AppDir, "bk_dep", "setting.ini"), Section("https://a:8090") + "\n" + Section("https://b:8090"));
        MountHandler.CreateMountTool("rules", "Z:");
        Assert.Equal(0, Run(Path.Join("bk_dep", "s3_mount_rules_Z.exe"), "install"));
        Assert.Equal(0, Run(Path.Join("bk_dep", "s3_mount_rules_Z.exe"), "start"));

        // Stopping with endpoint b must change only the second section to Stopped and leave the
        // file otherwise unchanged.
        Assert.True(new BucketHandler(new SyncStatusViewModel()).StopMount(new BucketInfo { Bucket = "rules", Local = "Z:", EndPoint = "https://b:8090" }));
        Assert.Equal(Section("https://a:8090") + "\n" + Section("https://b:8090").Replace("Running", "Stopped"),
            Read("bk_dep", "setting.ini").ReplaceLineEndings("\n"));
    }

    [Fact]
    public void ConfigFilesHoldEachSectionOnce()
    {
        MountHandler.CreateFolderAndFiles();
        var info = new BucketInfo { Bucket = "rules", EndPoint = "https://a:8090", AccessKey = "a", SecretKey = "s" };
        MountHandler.AddDataToConfFile(info);
        // Adding the same bucket twice must still leave one [rules] header in bucket.conf.
        MountHandler.AddDataToConfFile(info);
        Assert.Single(File.ReadAllLines(Path.Join(AppDir, "bk_dep", "bucket.conf")), line => line == "[rules]");

        var ini = Path.Join(AppDir, "bk_dep", "setting.ini");
        // Sections a and b have six keys each, with a blank line between them, while c has one key
        // and is left out of the result.
        File.WriteAllText(ini, "[a]\nk1=1\nk2=2\nk3=3\nk4=4\nk5=5\nk6=6\n\n[b]\nk1=1\nk2=2\nk3=3\nk4=4\nk5=5\nk6=6\n[c]\nk1=1\n");
        var sections = MountHandler.ReadIniFile(ini);
        Assert.Equal(["a", "b"], sections.Select(section => section.Item1));
        Assert.Equal("6", sections[1].Item2["k6"]);
    }
}
