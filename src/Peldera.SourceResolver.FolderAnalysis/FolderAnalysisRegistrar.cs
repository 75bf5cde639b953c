/*
 * Autofac module that wires up folder analysis: archive extraction, fingerprinting and the folder
 * analyzer. Most services are single instances shared for the container's lifetime.
 */
using Autofac;
using CxSca.FileHashing.FileHashesCalculator;
using Peldera.SourceResolver.FolderAnalysis.FileExtract;
using Peldera.SourceResolver.FolderAnalysis.FileExtract.Extractors;
using Peldera.SourceResolver.FolderAnalysis.FingerprintCollectors;

namespace Peldera.SourceResolver.FolderAnalysis;

/// <summary>
/// Registrar class for folder analysis methods.
/// </summary>
public sealed class FolderAnalysisRegistrar : Module
{
    /// <summary>
    /// Load method.
    /// </summary>
    /// <param name="builder">The container builder.</param>
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<FileExtractorFactory>()
            .As<IFileExtractorFactory>()
            .SingleInstance();
        // Gz, Rpm and Zip extractors are all registered as IFileExtractor, so the factory receives
        // them as a collection. The Zip registration also serves as its fallback.
        builder.RegisterType<GzFileExtractor>()
            .As<IFileExtractor>()
            .SingleInstance();
        builder.RegisterType<RpmFileExtractor>()
            .As<IFileExtractor>()
            .SingleInstance();
        builder.RegisterType<ZipFileExtractor>()
            .As<IFileExtractor>()
            .SingleInstance();
        builder.RegisterType<CompressedFileExtractorService>()
            .As<ICompressedFileExtractor>()
            .SingleInstance();
        builder.RegisterType<FingerprintService>()
            .As<IFingerprintService>()
            .SingleInstance();
        builder.RegisterType<FolderAnalyzer>()
            .As<IFolderAnalyzer>()
            .SingleInstance();
        // Both collectors are registered as IFingerprintCollector, which FingerprintService takes
        // as a collection.
        builder.RegisterType<Sha1Collector>()
            .As<IFingerprintCollector>()
            .SingleInstance();
        builder.RegisterType<JavascriptSha1Collector>()
            .As<IFingerprintCollector>()
            .SingleInstance();
        // Per lifetime scope, so each scope gets its own metadata dictionary instead of sharing
        // one.
        builder.RegisterType<ConfigurationFileMetadataProvider>()
            .As<IConfigurationFileMetadataProvider>()
            .InstancePerLifetimeScope();
        // Supplies the IFileHashesCalculator that JavascriptSha1Collector needs.
        builder.RegisterFileHashesCalculator();
    }
}
