/*
 * Checks the JSON converters on the billing models. Order ids and prices accept numbers and
 * numeric strings, while other text and null throw JsonException. Tags accept an object, and an
 * array reads as an empty map. The class does not derive from the app-test base, so no services or
 * files are involved.
 */
using System.Globalization;
using System.Text.Json;
using SwarmS3MAUI.HostBill.Models;

namespace Tests;

public class ConverterTests
{
    [Fact]
    public void IdsReadFromNumbersAndNumericStringsOnly()
    {
        Assert.Equal(12, JsonSerializer.Deserialize<AddOrderResponse>("""{"order_id":12}""")!.Id);
        Assert.Equal(12, JsonSerializer.Deserialize<AddOrderResponse>("""{"order_id":"12"}""")!.Id);
        Assert.Throws<JsonException>(() => JsonSerializer.Deserialize<AddOrderResponse>("""{"order_id":"twelve"}"""));
        Assert.Throws<JsonException>(() => JsonSerializer.Deserialize<AddOrderResponse>("""{"order_id":null}"""));
    }

    [Fact]
    public void PricesReadFromNumbersAndNumericStringsInAnyCulture()
    {
        var culture = CultureInfo.CurrentCulture;
        // Swedish uses a comma as its decimal separator, so "12.5" reads as 12.5 only if the
        // converter does not parse with the current culture.
        CultureInfo.CurrentCulture = new CultureInfo("sv-SE");
        try
        {
            Assert.Equal(12.5, JsonSerializer.Deserialize<Product>("""{"m":"12.5"}""")!.Price);
            Assert.Equal(12.5, JsonSerializer.Deserialize<Product>("""{"m":12.5}""")!.Price);
            Assert.Throws<JsonException>(() => JsonSerializer.Deserialize<Product>("""{"m":"free"}"""));
            Assert.Throws<JsonException>(() => JsonSerializer.Deserialize<Product>("""{"m":null}"""));
        }
        finally
        {
            // Restored in finally because this class does not get the base class's culture reset.
            CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact]
    public void TagsReadFromAnObjectAndAnArrayReadsEmpty()
    {
        var product = JsonSerializer.Deserialize<Product>("""{"tags":{"1":"102400MB"},"name":"Basic"}""")!;
        Assert.Equal("102400MB", product.Tags["1"]);
        product = JsonSerializer.Deserialize<Product>("""{"tags":["102400MB"],"name":"Free"}""")!;
        // An array gives empty tags while the name after it still reads, so the converter must
        // consume the whole array.
        Assert.Empty(product.Tags);
        Assert.Equal("Free", product.Name);
    }
}
