namespace SwarmS3MAUI.Resources.Constants;

/// <summary>
/// The billing portal users are sent to.
/// </summary>
public static class HostBillConstants
{
    public const string HostUrl = "https://billing-portal.example";
}
