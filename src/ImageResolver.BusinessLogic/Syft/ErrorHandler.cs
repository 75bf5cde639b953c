/*
 * Turns a failed Syft run's exit code and error text into a specific exception type, checking
 * patterns in a fixed order so callers can catch by type; ThrowError throws on every path.
 */
using System.Text.RegularExpressions;
using ImageResolver.BusinessLogic.Exceptions;
using Peldera.CommandLineExecution.Abstractions;

namespace ImageResolver.BusinessLogic.Syft;

public static class ErrorHandler
{
    public static void ThrowError(ProcessOutput output, string args)
    {
        // Exit code 124 is checked first and wins over any error text; its message carries the
        // Syft arguments.
        if (output.ExitCode == 124)
        {
            throw new SyftCommandTimeoutException("Syft Command timed out. Args: " + args);
        }

        // Extracted once and used in most messages below; Error must not be null, because
        // Regex.Match throws on null input.
        var registryFromError = ExtractRegistryFromError(output.Error);

        // The first matching substring decides the type, so order matters: text with both
        // "Unauthorized" and "timeout" gives UnauthorizedFetchImageException. Matching ignores
        // case, so "TooManyRequests" also matches. This message omits the registry.
        if (ErrorContains(output.Error, "TOOMANYREQUESTS"))
        {
            throw new DockerHubRateLimitException("Reached Dockerhub rate limit");
        }
        
        if (ErrorContains(output.Error, "manifest_unknown"))
        {
            throw new ManifestUnknownException("manifest is Unknown. Registry: " + registryFromError);
        }

        if (ErrorContains(output.Error, "Authentication is required"))
        {
            throw new FetchPrivateImageException("Failed to fetch image from private registry. Registry: " + registryFromError);
        }
        
        if (ErrorContains(output.Error, "Unauthorized"))
        {
            throw new UnauthorizedFetchImageException("User is not authorized to fetch image from private registry. Registry: " + registryFromError);
        }
        
        if (ErrorContains(output.Error, "timeout"))
        {
            throw new FetchImageTimeoutException("Reached timeout when trying to fetch image. Registry: " + registryFromError);
        }
        
        if (ErrorContains(output.Error, "unable to determine image source to select platform"))
        {
            throw new ImageResolutionException("Could not determine image source. Registry: " + registryFromError);
        }
        
        if (ErrorContains(output.Error, "no such host"))
        {
            throw new ImageRegistryHostNotFoundException("Could not resolve image registry host. Registry: " + registryFromError);
        }

        if (ErrorContains(output.Error, "is not allowed access"))
        {
            throw new ClientIsNotAllowedAccessException("client is not allowed access to resource. Registry: " + registryFromError);
        }
        
        if (ErrorContains(output.Error, "No such file or directory"))
        {
            throw new FileNotFoundException("client is not allowed access to resource. Registry: " + registryFromError);
        }
        
        if (ErrorContains(output.Error, "404 Not Found"))
        {
            throw new UnexpectedStatusCode("Unexpected 404 status from registry. Registry: " + registryFromError);
        }
        
        // With no match, the message carries the arguments and both Syft output streams.
        throw new ImageResolutionException($"Failed running Syft {args}. Output: {output.Output}, Error Output: {output.Error}");
    }

    private static bool ErrorContains(string error, string matchErrorString)
    {
        return error.Contains(matchErrorString, StringComparison.InvariantCultureIgnoreCase);
    }
    
    private static string ExtractRegistryFromError(string outputError)
    {
        var match = Regex.Match(outputError, @"https?://([^/]+(?:/[^/]+)?)");

        if (!match.Success)
            return "Not Found";
        
        return match.Groups[1].Value;
    }
}
