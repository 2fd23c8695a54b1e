/*
 * Wraps the list of states read from the JSON "states" field; empty when that field is absent.
 */
namespace SwarmS3MAUI.Common.Models;
using System.Text.Json.Serialization;

public class Data
{
    [JsonPropertyName("states")]
    public IList<State> States { get; set; } = [];
}
