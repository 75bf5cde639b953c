/*
 * Answers Poetry execution-environment info requests by passing the Poetry command executor,
 * logger and environment collector to the shared base handler. The class adds no members, so all
 * handling lives in the base.
 */
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Infrastructure.MetricsCollectors;
using Peldera.SourceResolver.PackageManagersDomain.ExecutionEnvironmentInfo;
using Peldera.SourceResolver.Poetry.Services;
using System.Diagnostics.CodeAnalysis;

namespace Peldera.SourceResolver.Poetry;

[ExcludeFromCodeCoverage]
internal sealed class PoetryExecutionEnvironmentInfoRequestHandler(
    IExtendedLogger logger,
    IPoetryCommandExecutorService commandExecutor,
    IExecutionEnvironmentCollector executionEnvironmentCollector
) : BaseExecutionEnvironmentInfoRequestHandler<PoetryExecutionEnvironmentInfoRequest>(commandExecutor, logger, executionEnvironmentCollector);
