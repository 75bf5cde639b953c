/*
 * Maps the access_token field of the Docker Hub token response with Newtonsoft.Json and compares
 * instances by that token alone.
 */
using System;
using Newtonsoft.Json;

namespace ImageResolver.BusinessLogic.AuthorizationToken.DockerHub;

public sealed class BearerTokenDto : IEquatable<BearerTokenDto>
{
    private string _accessToken;

    [JsonProperty("access_token")]
    public string AccessToken
    {
        get => _accessToken;
        set => _accessToken = value;
    }
    /// <summary>
    /// Starts with an empty token. Deserialization builds the object through this constructor and
    /// then overwrites AccessToken only when the JSON has access_token.
    /// </summary>
    public BearerTokenDto() : this(string.Empty)
    {
    }

    public BearerTokenDto(string token)
    {
        AccessToken = token;
    }

    public bool Equals(BearerTokenDto other)
    {
        if (other is null)
        {
            return false;
        }

        if (ReferenceEquals(this, other))
        {
            return true;
        }

        return AccessToken == other.AccessToken;
    }

    // ReSharper disable once BaseObjectEqualsIsObjectEquals
    public override bool Equals(object obj)
    {
        return ReferenceEquals(this, obj) || obj is BearerTokenDto other && Equals(other);
    }

    public override int GetHashCode()
    {
        // Consistent with Equals: equal tokens give equal hash codes, and a null token hashes to
        // 0.
        return AccessToken is null ? 0 : AccessToken.GetHashCode();
    }
}
