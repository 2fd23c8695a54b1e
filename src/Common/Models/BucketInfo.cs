namespace SwarmS3MAUI.Common.Models;

/// <summary>
/// One bucket mount as setting.ini and bucket.conf hold it: the bucket, the drive it is mounted on,
/// its endpoint and keys, and the mount status.
/// </summary>
public class BucketInfo
{
    public string Bucket { get; set; } = string.Empty;
    public string Local { get; set; } = string.Empty;
    public string EndPoint { get; set; } = string.Empty;
    public string AccessKey { get; set; } = string.Empty;
    public string SecretKey { get; set; } = string.Empty;
    public string Status { get; set; } = string.Empty;
}
