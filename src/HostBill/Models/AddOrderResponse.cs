/*
 * Holds the reply to placing an order: the success and error fields from HostBillResponse plus the
 * new order's id, read from "order_id".
 */
using SwarmS3MAUI.Common.Services;
using System.Text.Json.Serialization;

namespace SwarmS3MAUI.HostBill.Models;

public class AddOrderResponse : HostBillResponse
{
    [JsonPropertyName("order_id")]
    [JsonConverter(typeof(StringToIntConverter))]
    public int Id { get; set; }
}
