/*
 * Holds a client reply: the id from "client_id" and a User from "client". VerifyClientAsync
 * overwrites User after parsing.
 */
using SwarmS3MAUI.Common.Services;
using System.Text.Json.Serialization;

namespace SwarmS3MAUI.HostBill.Models;

public class Client : HostBillResponse
{
    [JsonPropertyName("client_id")]
    [JsonConverter(typeof(StringToIntConverter))]
    public int ClientId { get; set; }
    [JsonPropertyName("client")]
    public User.Models.User User { get; set; } = new ();
}
