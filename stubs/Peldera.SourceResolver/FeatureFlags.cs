// Stand-in for the source-resolver host (Peldera.SourceResolver.Infrastructure.FeatureFlags and the scan's cancellation
// token): the providers return what they are given.
using Peldera.SourceResolver.Infrastructure.FeatureFlags;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;

namespace Peldera.SourceResolver.Infrastructure.FeatureFlags
{
    public interface IFeatureFlags
    {
        bool LanguageVersionsEnable { get; }
    }

    public sealed class FeatureFlags : IFeatureFlags
    {
        public bool LanguageVersionsEnable { get; init; }
    }

    public interface IFeatureFlagsProvider
    {
        IFeatureFlags GetFeatureFlags();
    }

    public sealed class FeatureFlagsProvider(IFeatureFlags featureFlags) : IFeatureFlagsProvider
    {
        public IFeatureFlags GetFeatureFlags() => featureFlags;
    }
}

namespace Peldera.SourceResolver.Infrastructure.ScanConfiguration
{
    public sealed class CancellationTokenContext(CancellationToken scanCombinedCancellationToken)
    {
        public CancellationToken ScanCombinedCancellationToken { get; } = scanCombinedCancellationToken;
    }

    public interface ICancellationTokenProvider
    {
        CancellationTokenContext GetScanCancellationToken();
    }

    public sealed class CancellationTokenProvider(CancellationToken scanCancellationToken) : ICancellationTokenProvider
    {
        public CancellationTokenContext GetScanCancellationToken() => new(scanCancellationToken);
    }
}
