/*
 * Model for one country, filled from the JSON "country" field; empty string if that field is
 * absent.
 */
namespace SwarmS3MAUI.Common.Models;

using System.Text.Json.Serialization;

public class Country
{
    [JsonPropertyName("country")]
    public string CountryName { get; set; } = string.Empty;
}
