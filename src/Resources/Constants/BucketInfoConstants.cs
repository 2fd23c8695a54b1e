namespace SwarmS3MAUI.Resources.Constants;

/// <summary>
/// Status values written to setting.ini.
/// </summary>
public static class BucketInfoConstants
{
    public const string StatusRunning = "Running";
}
