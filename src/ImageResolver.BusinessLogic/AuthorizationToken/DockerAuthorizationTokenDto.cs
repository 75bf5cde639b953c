/*
 * Holds an authorization scheme and a token value with value equality. DockerAuthorizationToken
 * compares against a parameterless instance to tell when a token has not been fetched.
 */
using System;

namespace ImageResolver.BusinessLogic.AuthorizationToken;

public sealed class DockerAuthorizationTokenDto
{
    public string Type { get; }
    public string Token { get; }

    public DockerAuthorizationTokenDto()
    {
    }

    public DockerAuthorizationTokenDto(string type, string token)
    {
        Type = type;
        Token = token;
    }

    public bool Equals(DockerAuthorizationTokenDto other)
    {
        if (other is null)
        {
            return false;
        }

        if (ReferenceEquals(this, other))
        {
            return true;
        }

        return Type == other.Type && Token == other.Token;
    }

    public override bool Equals(object obj)
    {
        return ReferenceEquals(this, obj) || obj is DockerAuthorizationTokenDto other && Equals(other);
    }

    public override int GetHashCode()
    {
        // Returns 0 when either part is null. Equal instances have equal parts, so they still hash
        // alike, and so do two empty instances.
        return Type is null || Token is null ? 0 : HashCode.Combine(Type, Token);
    }
}
