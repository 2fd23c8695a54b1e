/*
 * Prepares and keeps the files a drive mount needs in a bk_dep folder beside the executable: empty
 * setting.ini and bucket.conf, a copied bucket.exe, and, for each bucket and drive pair, a copy of
 * an s3_mount program and its XML with the id and arguments lines rewritten. It also appends
 * bucket sections to bucket.conf, parses ini-style files into named key sets and opens Explorer on
 * a mapped drive. The conf and mount-tool writers expect bk_dep to exist, so CreateFolderAndFiles
 * runs first. All state lives on disk; the class holds none.
 */
using System.Diagnostics;
using System.Text.RegularExpressions;
using SwarmS3MAUI.Common.Models;

namespace SwarmS3MAUI.User.Handlers;

public static class MountHandler
{
    #region Methods

    /// <summary>
    ///     This method is used to create necessary files and folders
    /// </summary>
    public static void CreateFolderAndFiles()
    {
        var fileNames = new List<string>
            { "setting.ini", "bucket.conf" };

        var directoryPath = Path.Join(Path.GetDirectoryName(AppContext.BaseDirectory), "bk_dep");
        if (!Directory.Exists(directoryPath)) Directory.CreateDirectory(directoryPath);

        if (!Directory.Exists(directoryPath)) return;

        foreach (var fileName in fileNames)
        {
            var filePath = Path.Join(directoryPath, fileName);
            // Existing files are kept as they are, so calling this again never clears settings
            // that are already written.
            if (File.Exists(filePath)) continue;

            using (File.Create(filePath)) { }
        }

        var target = Path.Join(directoryPath, "bucket.exe");
        var copy = Path.Join(Path.GetDirectoryName(AppContext.BaseDirectory), "bak", "bucket.exe");

        try
        {
            // Unlike the two files above, bucket.exe is overwritten on every call; if the copy
            // fails, for example because the source is absent, the error is dropped and the method
            // still returns normally.
            File.Copy(copy, target, true);
        }
        catch (Exception)
        {
            // ignored
        }
    }

    /// <summary>
    ///     This method is used to open file explorer to show the mapped drive when the drive is created successfully.
    /// </summary>
    public static void OpenExplorer(BucketInfo cfg)
    {
        // Retries until one attempt finishes within five seconds; there is no attempt limit.
        while (true)
        {
            var done = TryOpenExplorerWithinTime(5000, cfg);
            if (done)
            {
                return;
            }
        }
    }

    /// <summary>
    /// Runs the Explorer start on its own thread and waits up to timeout milliseconds for it; true
    /// means the thread ended in time.
    /// </summary>
    private static bool TryOpenExplorerWithinTime(int timeout, BucketInfo cfg)
    {
        try
        {
            var cancellationTokenSource = new CancellationTokenSource();
            var thread = new Thread(() =>
            {
                try
                {
                    // A drive such as "E:" becomes "E:\", so Explorer opens the drive root rather
                    // than its current directory.
                    Process.Start("explorer.exe", cfg.Local + "\\");
                }
                catch (Exception)
                {
                    // Any start error is caught inside the thread, so the thread still ends and
                    // Join reports true; a failed start therefore also stops the retry loop in
                    // OpenExplorer.
                    cancellationTokenSource.Cancel();
                }
                finally
                {
                    cancellationTokenSource.Cancel();
                }
            });

            thread.Start();
            var result = thread.Join(timeout);
            if (result) return true;

            thread.Interrupt();
            cancellationTokenSource.Cancel();
            return false;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    ///     This method is used to get all matched indexes in a list of strings
    /// </summary>
    /// <param name="lines">List of string</param>
    /// <param name="searchString">Content to search</param>
    public static List<int> GetAllIndexes(List<string> lines, string searchString)
    {
        // The match is a case-sensitive ordinal substring test: for lines ["a=1", "b", "xa"] and
        // "a" the result is [0, 2]; an empty search string matches every line.
        var indexes = new List<int>();
        for (var i = 0; i < lines.Count; i++)
        {
            if (lines[i].Contains(searchString))
            {
                indexes.Add(i);
            }
        }

        return indexes;
    }

    /// <summary>
    ///     Reads ini file from the given path
    /// </summary>
    /// <param name="filePath">File path</param>
    /// <returns>List of key value pair of bucket configurations</returns>
    public static List<(string, Dictionary<string, string>)> ReadIniFile(string filePath)
    {
        // Collects (section name, settings) pairs in file order.
        var instances = new List<(string, Dictionary<string, string>)>();
        var currentInstance = string.Empty;
        var currentSettings = new Dictionary<string, string>();

        foreach (var line in File.ReadLines(filePath))
        {
            var trimmedLine = line.Trim();

            if (string.IsNullOrEmpty(trimmedLine))
                continue;

            // A header sets the current name; every '[' and ']' is stripped, so "[my[b]]" gives
            // "myb".
            if (trimmedLine.StartsWith("[") && trimmedLine.EndsWith("]"))
            {
                currentInstance = trimmedLine.Replace("[", "").Replace("]", "");
            }
            else if (currentInstance != string.Empty)
            {
                // Splits at the first '=' only, so values may contain '='; TryAdd keeps the first
                // value when a key repeats.
                var parts = trimmedLine.Split(['='], 2);
                if (parts.Length == 2)
                {
                    var key = parts[0].Trim();
                    var value = parts[1].Trim();
                    currentSettings.TryAdd(key, value);
                }
            }

            // A section is stored once it has six keys, the count ModifyIniFile writes. A section
            // with fewer keys is not stored on its own: its keys carry into the next section and
            // are stored under that later header's name.
            if (currentSettings.Count != 6) continue;

            instances.Add((currentInstance, currentSettings));
            currentSettings = new Dictionary<string, string>();
            currentInstance = string.Empty;
        }

        // Tuple equality compares each dictionary by reference, and each stored section has its
        // own dictionary.
        return instances.Distinct().ToList();
    }

    /// <summary>
    ///     This method is used to add data to configuration file (.conf)
    /// </summary>
    /// <param name="info">Configuration information</param>
    public static void AddDataToConfFile(BucketInfo info)
    {
        // When bucket.conf is absent it is created with just this section. Otherwise the section
        // is appended only if some of its lines are missing from the file.
        var bucketInfo = CreateBucketSection(info);
        var cfgPath = Path.Join(Path.GetDirectoryName(AppContext.BaseDirectory), "bk_dep", "bucket.conf");
        if (!File.Exists(cfgPath))
        {
            File.WriteAllLines(cfgPath, bucketInfo);
        }
        else
        {
            if (!IsCfgContainSection(bucketInfo))
            {
                File.AppendAllLines(cfgPath, bucketInfo);
            }
        }
    }

    private static List<string> CreateBucketSection(BucketInfo info)
    {
        var lines = new List<string>();

        // Builds an rclone-style S3 remote named after the bucket. The trailing empty line
        // separates it from the next section and is part of the containment check.
        lines.AddRange([
            "[" + info.Bucket + "]",
            "type = s3",
            "endpoint = " + info.EndPoint,
            "access_key_id = " + info.AccessKey,
            "secret_access_key = " + info.SecretKey,
            string.Empty
        ]);
        return lines;
    }

    /// <summary>
    /// Lines are matched one by one anywhere in bucket.conf, not as a contiguous block, so the
    /// shared "type = s3" line and the blank line usually match anywhere. The method reads the file
    /// directly and throws if it does not exist.
    /// </summary>
    private static bool IsCfgContainSection(IEnumerable<string> cfgLines)
    {
        var cfgPath = Path.Join(Path.GetDirectoryName(AppContext.BaseDirectory), "bk_dep", "bucket.conf");
        var lines = File.ReadAllLines(cfgPath).ToList();
        return cfgLines.All(l => lines.Contains(l));
    }

    /// <summary>
    /// Expects the XML template to have the id element on its fourth line and the arguments element
    /// on its twelfth; fewer lines throw, and a line without the tag leaves the groups empty.
    /// </summary>
    private static void UpdateXmlContent(BucketInfo cfg, string xmlPath)
    {
        var lines = File.ReadAllLines(xmlPath).ToList();

        // update id
        var buff = lines[3];
        var regex = new Regex("(.*?<id>)(.*?)(</id>.*?)", RegexOptions.Singleline);
        var match = regex.Match(buff);

        // For bucket "docs" on drive "E:" the id becomes s3_mount_docs_E. The last lazy group
        // matches only the closing tag, so any text after it on that line is dropped.
        var newContent =
            $"{match.Groups[1].Value}s3_mount_{cfg.Bucket}_{cfg.Local.Replace(":", "")}{match.Groups[3].Value}";

        lines.RemoveAt(3);
        lines.Insert(3, newContent);

        // update argument
        buff = lines[11];
        regex = new Regex("(.*?<arguments>)(.*?)(</arguments>.*?)", RegexOptions.Singleline);
        match = regex.Match(buff);

        // For the same example the arguments become "mount docs:docs E: --vfs-cache-mode full
        // --rc-no-auth --network-mode", mounting remote docs at path docs onto drive E:.
        newContent =
            $"{match.Groups[1].Value}mount {cfg.Bucket}:{cfg.Bucket} {cfg.Local} --vfs-cache-mode full --rc-no-auth --network-mode{match.Groups[3].Value}";
        lines.RemoveAt(11);
        lines.Insert(11, newContent);

        File.WriteAllLines(xmlPath, lines);
    }

    /// <summary>
    /// Takes out matching runs of cfgLines from an in-memory copy of the file, then appends
    /// cfgLines to the file only if the file does not already hold every one of those lines.
    /// </summary>
    private static void RemovePreCfgBucket(List<string> cfgLines, string cfgPath)
    {
        var lines = File.ReadAllLines(cfgPath).ToList();
        RemoveSublist(cfgLines, lines);

        if (!IsCfgContainSection(cfgLines))
        {
            File.AppendAllLines(cfgPath, cfgLines);
        }
    }

    /// <summary>
    /// Leaves parList unchanged when either list is empty or subList is longer. Otherwise it slides
    /// a window over parList and removes each exact contiguous run of subList, in place.
    /// </summary>
    private static void RemoveSublist(IReadOnlyCollection<string> subList, List<string> parList)
    {
        if (subList.Count == 0
            || parList.Count == 0
            || subList.Count > parList.Count) return;

        for (var i = 0; i <= parList.Count - subList.Count; i++)
        {
            if (subList.Where((t, j) => parList[i + j] != t).Any()) continue;
            parList.RemoveRange(i, subList.Count);
        }
    }

    /// <summary>
    ///     This method is used to create mount tool if no exists
    /// </summary>
    /// <param name="newBucket">Bucket name</param>
    /// <param name="newDrive">Drive letter</param>
    public static void CreateMountTool(string newBucket, string newDrive)
    {
        var bkPath = Path.Join(Path.GetDirectoryName(AppContext.BaseDirectory), "bk_dep");
        var cfg = new BucketInfo { Bucket = newBucket, Local = newDrive };

        var copyExe = Path.Join(Path.GetDirectoryName(AppContext.BaseDirectory), "bak", "s3_mount.exe");
        var copyXml = Path.Join(Path.GetDirectoryName(AppContext.BaseDirectory), "bak", "s3_mount.xml");

        // For bucket "docs" and drive "E:" both targets are named s3_mount_docs_E, matching the id
        // that UpdateXmlContent writes.
        var targetExe = Path.Join(bkPath, $"s3_mount_{newBucket}_{newDrive.Replace(":", "")}.exe");
        var targetXml = Path.Join(bkPath, $"s3_mount_{newBucket}_{newDrive.Replace(":", "")}.xml");

        try
        {
            // Templates are copied only once per bucket and drive pair. If a copy throws, the
            // method returns before the XML is rewritten.
            if (!File.Exists(targetExe))
                File.Copy(copyExe, targetExe);

            if (!File.Exists(targetXml))
                File.Copy(copyXml, targetXml);
        }
        catch (Exception)
        {
            return;
        }

        // Runs on every call, so an existing XML always gets its id and arguments lines reset to
        // this bucket and drive.
        UpdateXmlContent(cfg, targetXml);
    }

    #endregion
}
