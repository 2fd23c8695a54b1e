/*
 * Holds the products reply as a string-keyed dictionary, of which GetProductsAsync keeps only the
 * values.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace SwarmS3MAUI.HostBill.Models;

public class ProductCollection
{
    [JsonPropertyName("products")]
    public Dictionary<string, Product> Products { get; set; } = new ();
}
