/*
 * Wraps a single order's "details" object as one OrderDetail, for GetOrderDetailAsync.
 */
using System.Text.Json.Serialization;

namespace SwarmS3MAUI.HostBill.Models;

public class GetOrderDetailsResponse : HostBillResponse
{
    [JsonPropertyName("details")]
    public OrderDetail OrderDetails { get; set; } = new(); 
}
