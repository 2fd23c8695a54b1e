/*
 * Holds the accounts list untyped, since the handler only checks whether any entry exists.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace SwarmS3MAUI.HostBill.Models;

public class GetAccountResponse : HostBillResponse
{
    [JsonPropertyName("accounts")]
    public IList<object> Accounts { get; set; } = new List<object>();
}
