/*
 * Holds the "orders" list, which GetOrdersCompletedAsync replaces with its filtered subset after
 * parsing.
 */
using SwarmS3MAUI.Common.Services;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace SwarmS3MAUI.HostBill.Models;

public class GetOrdersResponse : HostBillResponse
{
    [JsonPropertyName("orders")]
    public IList<OrderDetail> OrderDetails { get; set; } = new List<OrderDetail>();
}
