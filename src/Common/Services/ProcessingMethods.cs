/*
 * Installs, starts, stops and uninstalls a Windows service for each bucket mount. Each action runs
 * an executable from the bk_dep folder beside the application, passing it install, start, stop or
 * uninstall. Every public method rebuilds the same name, s3_mount_{Bucket}_{Local without colons},
 * so one mount's lifecycle works only while its BucketInfo values stay the same between calls.
 * Results come back as a bool that is true only for exit code 0, except that InstallService also
 * returns true when a service of that name is already registered.
 */
namespace SwarmS3MAUI.Common.Services;

using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using SwarmS3MAUI.Common.Models;

public static class ProcessingMethods
{
	private static int RunCommand(string fileName, string arguments)
	{
		using var process = new Process();

		process.StartInfo.UseShellExecute = false;
		process.StartInfo.FileName = fileName;
		process.StartInfo.Arguments = arguments;
		process.StartInfo.RedirectStandardOutput = true;
		process.StartInfo.CreateNoWindow = true;

		process.StartInfo.Verb = "runas";

		try
		{
			process.Start();
			// Draining redirected output before WaitForExit keeps the child from blocking on a
			// full output buffer.
			process.StandardOutput.ReadToEnd();
			process.WaitForExit();
		}
		catch (Exception)
		{
			// Start failures, such as a missing executable, become -1, which each caller treats as
			// failure.
			return -1;
		}

		return process.ExitCode;
	}

	private static bool IsServiceInstalled(string serviceName)
	{
		// Compares names case-insensitively against every service registered on the machine.
		return ServiceController.GetServices().Any(s => string.Equals(s.ServiceName, serviceName, StringComparison.CurrentCultureIgnoreCase));
	}

	public static bool InstallService(BucketInfo cfg)
	{
		// When BaseDirectory ends with a separator, this yields that folder itself.
		var appDir = Path.GetDirectoryName(AppContext.BaseDirectory);

		// Example: Bucket "photos" with Local "Z:" gives s3_mount_photos_Z, and the file run is
		// bk_dep\s3_mount_photos_Z.exe.
		var serviceName = $"s3_mount_{cfg.Bucket}_{cfg.Local.Replace(":", "")}";

		if (IsServiceInstalled(serviceName))
		{
			return true;
		}

		return RunCommand(Path.Join(appDir, "bk_dep", $"{serviceName}.exe"), "install") == 0;
	}

	public static bool MountDrive(BucketInfo cfg)
	{
		var appDir = Path.GetDirectoryName(AppContext.BaseDirectory);

		var serviceName = $"s3_mount_{cfg.Bucket}_{cfg.Local.Replace(":", "")}";

		return RunCommand(Path.Join(appDir, "bk_dep", $"{serviceName}.exe"), "start") == 0;
	}

	public static bool UnmountDrive(BucketInfo cfg)
	{
		var appDir = Path.GetDirectoryName(AppContext.BaseDirectory);

		var serviceName = $"s3_mount_{cfg.Bucket}_{cfg.Local.Replace(":", "")}";

		return RunCommand(Path.Join(appDir, "bk_dep", $"{serviceName}.exe"), "stop") == 0;
	}

	public static bool UninstallServiceFromSystem(BucketInfo cfg)
	{
		var appDir = Path.GetDirectoryName(AppContext.BaseDirectory);

		var serviceName = $"s3_mount_{cfg.Bucket}_{cfg.Local.Replace(":", "")}";

		return RunCommand(Path.Join(appDir, "bk_dep", $"{serviceName}.exe"), "uninstall") == 0;
	}
}
