namespace SwarmS3MAUI.Common.Models;

/// <summary>
/// The sync status text of one bucket.
/// </summary>
public class BucketStatus
{
    public string BucketName { get; set; } = string.Empty;
    public string Status { get; set; } = string.Empty;
}
