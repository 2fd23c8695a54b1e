/*
 * Holds the categories from the order pages reply, which GetProductsAsync searches by slug.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace SwarmS3MAUI.HostBill.Models;

public class OrderPage : HostBillResponse
{
    [JsonPropertyName("categories")]
    public IList<Category> Categories { get; set; } = new List<Category>();
}
