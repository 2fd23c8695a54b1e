/*
 * Describes one order: its id, its status strings and its hosting entries.
 */
using SwarmS3MAUI.Common.Services;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace SwarmS3MAUI.HostBill.Models;

public class OrderDetail
{
    /// <summary>
    /// This nested Product holds only product_id. Inside OrderDetail it hides
    /// HostBill.Models.Product, so Hostings uses this type.
    /// </summary>
    public class Product
    {
        [JsonPropertyName("product_id")]
        [JsonConverter(typeof(StringToIntConverter))]
        public int ProductId { get; set; }
    }

    [JsonPropertyName("id")]
    [JsonConverter(typeof(StringToIntConverter))]
    public int Id { get; set; }
    /// <summary>
    /// GetOrdersCompletedAsync compares Status, InvStatus and Balance as exact strings to decide
    /// which orders count as completed.
    /// </summary>
    [JsonPropertyName("status")]
    public string Status { get; set; } = string.Empty;
    [JsonPropertyName("invstatus")]
    public string InvStatus { get; set; } = string.Empty;
    [JsonPropertyName("balance")]
    public string Balance { get; set; } = string.Empty;
    [JsonPropertyName("hosting")]
    public IList<Product> Hostings { get; set; } = new List<Product>();
}
