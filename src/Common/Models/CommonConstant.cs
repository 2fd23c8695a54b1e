/*
 * Holds one shared constant, the application's version text.
 */
namespace SwarmS3MAUI.Common.Models;

public static class CommonConstant
{
    public const string Version = "Version 1.0 Melvirex www.melvirex.example";
}
