namespace SwarmS3MAUI.Common.Models;

using System.Text.Json.Serialization;

/// <summary>
/// The countries response: its "data" list.
/// </summary>
public class CountryResponse
{
    [JsonPropertyName("data")]
    public IList<Country> Data { get; set; } = [];
}
