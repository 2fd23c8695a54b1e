/*
 * Client record read from JSON whose tenant, domain and bucket names are computed from the email
 * on every read instead of being stored.
 */
using SwarmS3MAUI.Common.Services;
using SwarmS3MAUI.Swarm.Models;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;

namespace SwarmS3MAUI.User.Models
{
	public class User
	{
        [JsonConverter(typeof(StringToIntConverter))]
        [JsonPropertyName("client_id")]
		public int Id { get; set; }

		[JsonPropertyName("email")]
        public string Email { get; set; } = string.Empty;

		[JsonPropertyName("tenantName")]
		public string TenantName 
		{ 
			get
			{ 
				// Strips every match of SwarmData.Pattern from the email; the result is also the
				// bucket name and fills the domain format.
				return Regex.Replace(Email, SwarmData.Pattern, string.Empty);
			} 
		}

        [JsonPropertyName("domainName")]
        public string DomainName
        {
            get
            {
                // The tenant name is inserted at placeholder {0} of the SwarmData.DomainName
                // format.
                return string.Format(SwarmData.DomainName, TenantName);
            }
        }

		[JsonPropertyName("bucketName")]
		public string BucketName { get { return TenantName; } }

		[JsonPropertyName("firstname")]
		public string FirstName { get; set; } = string.Empty;

		[JsonPropertyName("lastname")]
		public string LastName { get; set; } = string.Empty;

        [JsonPropertyName("password")]
        public string Password { get; set; } = string.Empty;
    }
}
