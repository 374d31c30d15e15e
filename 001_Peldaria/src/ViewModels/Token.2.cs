/*
 * Partial classes adding System.Text.Json name mappings to Token and JWToken, so the JSON fields
 * token, value and user bind to these properties.
 */
using System;
using System.Security.Claims;
using System.Text.Json.Serialization;

namespace Peldaria.ViewModels
{
    public partial class Token
    {
        [JsonPropertyName("token")]
        public Guid GuidToken { get; set; }

        [JsonPropertyName("user")]
        public User CurrentUser { get; set; }
    }

    public partial class JWToken
    {
        [JsonPropertyName("value")]
        public string JWTValue { get; set; }

        [JsonPropertyName("user")]
        public User CurrentUser { get; set; }
    }
}
