// Stand-in for the Windows service manager (System.ServiceProcess.ServiceController), which
// throws off Windows. It lists the services that the mount service stand-in (s3_mount.exe) has
// installed: one file each, named by the service, in the service-manager folder under the temp
// folder.
namespace System.ServiceProcess;

public class ServiceController
{
    private static readonly string Registry = Path.Join(Path.GetTempPath(), "service-manager");

    public string ServiceName { get; private init; } = string.Empty;

    public static ServiceController[] GetServices() =>
        Directory.Exists(Registry)
            ? Directory.GetFiles(Registry).Select(f => new ServiceController { ServiceName = Path.GetFileName(f) }).ToArray()
            : [];
}
