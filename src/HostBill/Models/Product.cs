/*
 * Describes one product from the products reply. Id and price are read through custom converters
 * and tags through TagsConverter.
 */
using SwarmS3MAUI.Common.Services;
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace SwarmS3MAUI.HostBill.Models;

public class Product
{
    [JsonPropertyName("id")]
    [JsonConverter(typeof(StringToIntConverter))]
    public int Id {get;set;}
    [JsonPropertyName("name")]
    public string Name {get;set;} = String.Empty;
    [JsonPropertyName("code")]
    public string Code { get; set; } = String.Empty;
    /// <summary>
    /// The price is the value under the "m" key. GetFreeProductsAsync treats a Price of exactly 0
    /// as free, which also covers a reply that lacks the key.
    /// </summary>
    [JsonPropertyName("m")]
    [JsonConverter(typeof(StringToDoubleConverter))]
    public double Price { get; set; }
    [JsonPropertyName("description")]
    public string Description { get; set; } = String.Empty;
    [JsonPropertyName("tags")]
    [JsonConverter(typeof(TagsConverter))]
    public Dictionary<string,string> Tags { get; set; } = new ();
}
