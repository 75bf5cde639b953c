/*
 * Stores file metadata keyed by destination path and hands it out as a read-only view for later
 * consumers.
 */
using Peldera.SourceResolver.Infrastructure.ScanMetadata;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Peldera.SourceResolver.FolderAnalysis;

/// <summary>
/// ConfigurationFileMetadataProvider.
/// </summary>
public sealed class ConfigurationFileMetadataProvider : IConfigurationFileMetadataProvider
{
    private readonly Dictionary<string, FileMetadata> _metadata = new Dictionary<string, FileMetadata>();

    /// <inheritdoc/>
    public void RegisterMetadata(string destinationPath, FileMetadata metadata)
    {
        ArgumentNullException.ThrowIfNull(destinationPath);
        ArgumentNullException.ThrowIfNull(metadata);

        // TryAdd keeps the first metadata for a path, so a later registration with the same path
        // (case-sensitive) is ignored rather than overwriting it.
        _metadata.TryAdd(destinationPath, metadata);
    }

    /// <inheritdoc/>
    public ReadOnlyDictionary<string, FileMetadata> GetAllMetadata()
    {
        // The wrapper shows the live dictionary, so metadata registered after this call still
        // appears through the returned view.
        return _metadata.AsReadOnly();
    }
}
