/*
 * Fetches the country list, and the states of one country, from a countries web API, creating a
 * new HttpClient for each call. GetCountries sends a GET, while GetStates posts the country name
 * as a JSON body. Any failure returns an empty list instead of an exception, whether it is a
 * network error, a non-success status, unreadable JSON or cancellation.
 */
namespace SwarmS3MAUI.Common.Services;

using System.Net.Http.Json;
using System.Text.Json;
using SwarmS3MAUI.Common.Models;

public static class CountryServices
{
    /// <summary>
    /// The countries API's address: the COUNTRIES_URL environment variable, else the public API.
    /// </summary>
    private static readonly string BaseUrl = Environment.GetEnvironmentVariable("COUNTRIES_URL") ?? "https://countriesnow.space/api/v0.1";

    public static async Task<IList<Country>> GetCountries(CancellationToken cancellationToken = default)
    {
        using var httpClient = new HttpClient();

        var getCountries = $"{BaseUrl}/countries";

        try
        {
            var request = new HttpRequestMessage(HttpMethod.Get, getCountries);
            var response = await httpClient.SendAsync(request, cancellationToken);
            // Throws on a non-2xx status, so the catch below turns it into an empty list.
            response.EnsureSuccessStatusCode();

            var json = await response.Content.ReadAsStringAsync(cancellationToken);

            // A literal JSON null body gives a default response instead of null.
            var result = JsonSerializer.Deserialize<CountryResponse>(json) ?? new CountryResponse();

            return result.Data;
        }
        catch
        {
            return [];
        }
    }

    public static async Task<IList<State>> GetStates(string countryName, CancellationToken cancellationToken = default)
    {
        using var httpClient = new HttpClient();

        var getStates = $"{BaseUrl}/countries/states";

        // Serialized as {"country": countryName}, the body posted to the states endpoint.
        var req = new { country = countryName };

        try
        {
            var response = await httpClient.PostAsJsonAsync(getStates, req, cancellationToken);
            response.EnsureSuccessStatusCode();

            var json = await response.Content.ReadAsStringAsync(cancellationToken);

            var result = JsonSerializer.Deserialize<StateResponse>(json) ?? new StateResponse();

            return result.Data.States;
        }
        catch
        {
            // Errors are swallowed, so callers cannot tell a failed request from a country with no
            // states.
            return [];
        }
    }
}
