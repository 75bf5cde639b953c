namespace Peldera.SourceResolver.Sbt.Models;

/// <summary>
/// One row of sbt's text dependency tree, as the sbt service hands it back.
/// </summary>
public sealed class SbtTextTreeRow
{
}
