/*
 * Describes one product category from the order pages reply, with its id, name, description and
 * slug.
 */
using SwarmS3MAUI.Common.Services;
using System;
using System.Text.Json.Serialization;

namespace SwarmS3MAUI.HostBill.Models;

public class Category : HostBillResponse
{
    [JsonPropertyName("id")]
    [JsonConverter(typeof(StringToIntConverter))]
    public int Id { get; set; }
    [JsonPropertyName("name")]
    public string Name { get; set; } = String.Empty;
    [JsonPropertyName("description")]
    public string Description { get; set; } = String.Empty;
    /// <summary>
    /// GetProductsAsync picks the category whose Slug exactly equals HostBillData.Slug and sends
    /// its Id to the products call.
    /// </summary>
    [JsonPropertyName("slug")]
    public string Slug { get; set; } = String.Empty;
}
