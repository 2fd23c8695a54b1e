/*
 * Mounts and unmounts bucket drives through helper calls and records each mount's status in an INI
 * file. It also watches each mounted drive, so that any file change launches a background copy of
 * the drive to its bucket, run by an external sync program. StartMount installs the service,
 * mounts the drive and writes the running status, and only then attaches a watcher. StopMount
 * first removes the watcher and cancels any flagged sync, then unmounts and uninstalls. Watcher
 * events arrive on thread-pool threads and call StartSynchronize. It skips a new sync while the
 * bucket's _isSyncing flag is set. Each sync thread reports into _bucketStatuses and the shared
 * view model.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Threading;
using SwarmS3MAUI.Common.Models;
using SwarmS3MAUI.Common.Services;
using SwarmS3MAUI.Resources.Constants;
using SwarmS3MAUI.User.Handlers;
using SwarmS3MAUI.ViewModels;

namespace SwarmS3MAUI.Swarm.Handlers; 

/// <summary>
/// Keeps per-bucket mount, watcher and sync state. The sync state is in concurrent dictionaries,
/// because watcher callbacks and sync threads touch it from other threads.
/// </summary>
public class BucketHandler(SyncStatusViewModel syncStatusViewModel) {
    /// <summary>
    /// Status text per bucket name. An entry is created on its first status and then changed in
    /// place.
    /// </summary>
    private readonly ConcurrentDictionary<string, BucketStatus> _bucketStatuses = new ConcurrentDictionary<string, BucketStatus>();
    /// <summary>
    /// True while a sync for that bucket is flagged as running. The sync thread resets it on every
    /// exit path, and StopAndDisposeWatchers also resets it.
    /// </summary>
    private readonly ConcurrentDictionary<string, bool> _isSyncing = new ConcurrentDictionary<string, bool>();

    /// <summary>
    /// Holds the latest token source per bucket. A newer sync overwrites it, and
    /// StopAndDisposeWatchers cancels and removes it.
    /// </summary>
    private readonly ConcurrentDictionary<string, CancellationTokenSource> _syncCancellationTokens =
        new ConcurrentDictionary<string, CancellationTokenSource>();

    /// <summary>
    /// Keyed by the local drive path, not by bucket name.
    /// </summary>
    private readonly Dictionary<string, FileSystemWatcher> _watchers = new Dictionary<string, FileSystemWatcher>();

    private SyncStatusViewModel _syncStatusViewModel = syncStatusViewModel;

    public bool StartMount(BucketInfo bucketInfo) {
        // Each helper that returns false ends the call, so the status file and the watcher are
        // touched only after both install and mount succeed.
        if (!ProcessingMethods.InstallService(bucketInfo)) return false;

        if (!ProcessingMethods.MountDrive(bucketInfo)) return false;

        UpdateStatusMount(bucketInfo, BucketInfoConstants.StatusRunning);
        // InitializeFileSystemWatcher skips a drive path that does not exist yet, so this
        // three-second block comes before the watcher is attached.
        Thread.Sleep(3000);
        MountHandler.OpenExplorer(bucketInfo);
        InitializeFileSystemWatcher(bucketInfo.Local, bucketInfo.Bucket);
        return true;
    }

    public bool StopMount(BucketInfo cfg) {
        // The watcher and any running sync are stopped before unmounting, so no change event can
        // start a sync against a drive that is being removed.
        StopAndDisposeWatchers(cfg.Bucket, cfg.Local);

        if (!ProcessingMethods.UnmountDrive(cfg)) return false;

        if (!ProcessingMethods.UninstallServiceFromSystem(cfg)) return false;

        UpdateStatusMount(cfg, "Stopped");
        return true;
    }

    public void StartWatchSystemFile(string drive, string bucket, string status) {
        // Only a status equal to the running constant attaches a watcher, so callers can pass
        // every recorded mount and only the running ones get watched.
        if (status == BucketInfoConstants.StatusRunning) InitializeFileSystemWatcher(drive, bucket);
    }

    private static void UpdateStatusMount(BucketInfo cfg, string status) {
        var packageName = $"[{cfg.Bucket}]";
        var filePath = Path.Join(Path.GetDirectoryName(AppContext.BaseDirectory), "bk_dep", "setting.ini");
        var fileContent = File.ReadAllLines(filePath).ToList();
        var statusContent = $"status = {status}";
        var index = -1;

        var indexPackages =
            from id in MountHandler.GetAllIndexes(fileContent, packageName)
            where fileContent[id + 1].Contains(cfg.EndPoint) && fileContent[id + 5].Contains(cfg.Local)
            select id;

        foreach (var id in indexPackages) {
            index = id;
            break;
        }

        if (index == -1) return;

        fileContent.RemoveAt(index + 6);
        fileContent.Insert(index + 6, statusContent);
        File.WriteAllLines(filePath, fileContent);
    }

    private void InitializeFileSystemWatcher(string localDrive, string bucketName) {
        try {
            // The trailing backslash turns a drive such as 'X:' into its root 'X:\', rather than
            // the current directory on that drive.
            var path = $"{localDrive}\\";
            if (!Directory.Exists(path)) return;
            var watcher = new FileSystemWatcher {
                Path = path,
                IncludeSubdirectories = true,
                NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.LastWrite,
                Filter = "*.*"
            };

            // All four event kinds only request a sync, and their arguments are ignored. So any
            // single change leads to a sync of the whole drive.
            watcher.Changed += (_, _) => StartSynchronize(localDrive, bucketName);
            watcher.Created += (_, _) => StartSynchronize(localDrive, bucketName);
            watcher.Deleted += (_, _) => StartSynchronize(localDrive, bucketName);
            watcher.Renamed += (_, _) => StartSynchronize(localDrive, bucketName);
            watcher.EnableRaisingEvents = true;
            _watchers.TryAdd(localDrive, watcher);
        }
        catch (Exception) {
            // ignored
        }
    }

    private void StartSynchronize(string localDrive, string bucketName) {
        // Claims the flag atomically. TryAdd succeeds for a bucket never seen before, and
        // TryUpdate succeeds only when the flag is currently false. If both fail, a sync is
        // already flagged and this event is dropped, not queued.
        if (!_isSyncing.TryAdd(bucketName, true) && !_isSyncing.TryUpdate(bucketName, true, false)) return;

        SetBucketStatus(bucketName, $"Syncing from drive '{localDrive}\\' to bucket {bucketName}...");
        _syncStatusViewModel.SyncStatus = $"Syncing from drive '{localDrive}\\' to bucket {bucketName}...";

        var cts = new CancellationTokenSource();
        // Stored before the thread starts, so that StopAndDisposeWatchers can cancel this sync.
        _syncCancellationTokens[bucketName] = cts;
        var token = cts.Token;
        // A background thread, so a running sync does not keep the process alive on exit.
        var syncThread = new Thread(() => { SyncToS3(localDrive, bucketName, token); }) { IsBackground = true };
        syncThread.Start();
    }

    private void SetBucketStatus(string bucketName, string status) {
        // Changes the existing entry in place when one exists; otherwise inserts a new one.
        if (_bucketStatuses.TryGetValue(bucketName, out var value)) {
            value.Status = status;
            return;
        }

        _bucketStatuses[bucketName] = new BucketStatus {
            BucketName = bucketName,
            Status = status
        };
    }

    private void SyncToS3(string localDrive, string bucketName, CancellationToken token) {
        try {
            // Runs the bundled sync program with the drive as the source and 'bucket:bucket' as
            // the destination.
            using var process = Process.Start(new ProcessStartInfo {
                FileName = Path.Join(Path.GetDirectoryName(AppContext.BaseDirectory), "bk_dep", "bucket.exe"),
                ArgumentList = { "sync", localDrive, $"{bucketName}:{bucketName}", "--stats-one-line", "-P" },
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true
            })!;

            // Both outputs are drained in the background, so the sync never blocks on a full pipe
            // and the loop below can cancel a sync that is still writing.
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();

            // Polls every 100 ms, so a cancellation is noticed within about that interval.
            while (!process.HasExited) {
                if (token.IsCancellationRequested) {
                    // When cancelled, the process is killed and the method returns without the
                    // completion message.
                    process.Kill();
                    SetBucketStatus(bucketName, "Not started");
                    _isSyncing[bucketName] = false;
                    return;
                }
                Thread.Sleep(100);
            }

            process.WaitForExit();
            // A non-zero exit code becomes an exception, so the catch below reports it as an error
            // status.
            if (process.ExitCode != 0) throw new IOException($"the sync tool exited with code {process.ExitCode}");
            SetBucketStatus(bucketName,
                $"Synchronization from drive '{localDrive}\\' to bucket {bucketName} has been completed at {DateTime.Now}");
            _syncStatusViewModel.SyncStatus =
                $"Synchronization from drive '{localDrive}\\' to bucket {bucketName} has been completed at {DateTime.Now}";
            _isSyncing[bucketName] = false;
        }
        catch (Exception ex) {
            SetBucketStatus(bucketName, "Error: " + ex.Message);
            _syncStatusViewModel.SyncStatus = "Error: " + ex.Message;
            _isSyncing[bucketName] = false;
        }
    }

    private void StopAndDisposeWatchers(string bucketName, string localDrive) {
        // Only this mount's drive stops being watched; other running mounts keep their watchers.
        if (_watchers.Remove(localDrive, out var watcher)) {
            watcher.EnableRaisingEvents = false;
            watcher.Dispose();
        }

        // ContainsKey is checked first because the indexer throws for a bucket that has never
        // synced.
        if (_isSyncing.ContainsKey(bucketName) && _isSyncing[bucketName]) {
            if (_syncCancellationTokens.TryGetValue(bucketName, out var tokenSource))
                tokenSource.Cancel();
            SetBucketStatus(bucketName, "Not started.");
            _syncStatusViewModel.SyncStatus = "Not started.";
            _isSyncing[bucketName] = false;
        }

        // Runs even when no sync was flagged, so a later sync always stores a fresh token source.
        _syncCancellationTokens.TryRemove(bucketName, out _);
    }
}
