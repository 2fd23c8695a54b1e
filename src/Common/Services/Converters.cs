namespace SwarmS3MAUI.Common.Services;

using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;

/// <summary>
/// Reads a double sent either as a JSON number or as a numeric string, so 12.5 and "12.5" both give
/// 12.5, whatever the current culture. Always writes it back as a number.
/// </summary>
public class StringToDoubleConverter : JsonConverter<double>
{
    public override double Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        switch (reader.TokenType)
        {
            case JsonTokenType.String:
                if (double.TryParse(reader.GetString(), NumberStyles.Float, CultureInfo.InvariantCulture, out double result))
                {
                    return result;
                }
                else
                {
                    throw new JsonException("The JSON string is not a valid double.");
                }

            case JsonTokenType.Number:
                return reader.GetDouble();

            default:
                // Null, boolean and other token kinds are rejected.
                throw new JsonException("Expected a number or string token.");
        }
    }

    public override void Write(Utf8JsonWriter writer, double value, JsonSerializerOptions options)
    {
        writer.WriteNumberValue(value);
    }
}

/// <summary>
/// Reads an int sent either as a JSON number or as a numeric string, so 12 and "12" both give 12.
/// Always writes it back as a number.
/// </summary>
public class StringToIntConverter : JsonConverter<int>
{
    public override int Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        switch (reader.TokenType)
        {
            case JsonTokenType.String:
                if (int.TryParse(reader.GetString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int result))
                {
                    return result;
                }
                else
                {
                    throw new JsonException("The JSON string is not a valid int.");
                }

            case JsonTokenType.Number:
                return reader.GetInt32();

            default:
                // Null, boolean and other token kinds are rejected.
                throw new JsonException("Expected a number or string token.");
        }
    }

    public override void Write(Utf8JsonWriter writer, int value, JsonSerializerOptions options)
    {
        writer.WriteNumberValue(value);
    }
}

/// <summary>
/// Reads tags given as a JSON object. An array in that position, even a non-empty one, becomes an
/// empty dictionary.
/// </summary>
public class TagsConverter : JsonConverter<Dictionary<string, string>>
{
    public override Dictionary<string, string> Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        if (reader.TokenType == JsonTokenType.StartArray)
        {
            // Any array, with all it holds, is skipped and read as an empty dictionary
            reader.Skip();
            return new Dictionary<string, string>();
        }

        // Any non-array token goes to the default dictionary deserializer with the same options.
        return JsonSerializer.Deserialize<Dictionary<string, string>>(ref reader, options);
    }

    public override void Write(Utf8JsonWriter writer, Dictionary<string, string> value, JsonSerializerOptions options)
    {
        JsonSerializer.Serialize(writer, value, options);
    }
}
