/*
 * Token reply model that turns the relative expires_in seconds into an absolute UTC expiry when
 * set. Reading ExpiresIn gives the seconds left, which turn negative once that time passes, so
 * IsActive becomes false at expiry.
 */
using System;
using Newtonsoft.Json;


namespace Peldera.ScaAppClient
{
    public sealed class AccessControlToken
    {
        private DateTime _expirationDate;


        [JsonProperty("access_token")]
        public string AccessToken { get; set; }

        [JsonProperty("token_type")]
        public string TokenType { get; set; }

        [JsonProperty("expires_in")]
        public double ExpiresIn
        {
            get => (_expirationDate - DateTime.UtcNow).TotalSeconds;
            set => _expirationDate = DateTime.UtcNow + TimeSpan.FromSeconds(value);
        }

        public bool IsActive()
            => ExpiresIn > 0;
    }
}
