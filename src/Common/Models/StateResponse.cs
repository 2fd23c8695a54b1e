namespace SwarmS3MAUI.Common.Models;

using System.Text.Json.Serialization;

/// <summary>
/// The states response: its "data" object.
/// </summary>
public class StateResponse
{
    [JsonPropertyName("data")]
    public Data Data { get; set; } = new();
}
