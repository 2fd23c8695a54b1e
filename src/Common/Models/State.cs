/*
 * Model for one state, filled from the JSON "name" field; empty string if that field is absent.
 */
using System.Text.Json.Serialization;

namespace SwarmS3MAUI.Common.Models
{
    public class State
    {
        [JsonPropertyName("name")]
        public string StateName { get; set; } = string.Empty;
    }
}
