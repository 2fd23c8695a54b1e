/*
 * Holds an access key and secret key pair, read from the JSON fields "token" and "secret".
 */
using System.Text.Json.Serialization;

namespace SwarmS3MAUI.Swarm.Models;

public class SwarmToken
{
    [JsonPropertyName("token")] public string AccessKey { get; set; } = string.Empty;
    [JsonPropertyName("secret")] public string SecretKey { get; set; } = string.Empty;
}
