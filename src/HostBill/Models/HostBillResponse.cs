/*
 * Base for the reply models: the success flag and the error messages that the handlers fill in on
 * failure.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace SwarmS3MAUI.HostBill.Models;

public class HostBillResponse
{
    [JsonPropertyName("success")]
    public bool Success { get; set; }
    [JsonPropertyName("error")]
    public IList<string> Error { get; set; } = new List<string>();
}
