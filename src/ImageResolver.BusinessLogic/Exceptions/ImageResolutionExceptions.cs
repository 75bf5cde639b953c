/*
 * Declares the exceptions of the image resolver. Each is a sealed Exception subclass that carries
 * only a message, so callers can tell failures apart by type alone.
 */
namespace ImageResolver.BusinessLogic.Exceptions;

/// <summary>
/// DockerCommandExecutor throws this when a docker command exits with a nonzero code.
/// </summary>
public sealed class ImageResolutionException(string message) : Exception(message);

public sealed class SyftCommandTimeoutException(string message) : Exception(message);

public sealed class DockerHubRateLimitException(string message) : Exception(message);

public sealed class ManifestUnknownException(string message) : Exception(message);

public sealed class FetchPrivateImageException(string message) : Exception(message);

public sealed class UnauthorizedFetchImageException(string message) : Exception(message);

public sealed class FetchImageTimeoutException(string message) : Exception(message);

public sealed class ImageRegistryHostNotFoundException(string message) : Exception(message);

public sealed class ClientIsNotAllowedAccessException(string message) : Exception(message);

public sealed class UnexpectedStatusCode(string message) : Exception(message);
