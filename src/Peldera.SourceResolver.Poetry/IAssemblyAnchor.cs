namespace Peldera.SourceResolver.Poetry;

/// <summary>
/// Marks this plug-in's assembly, whose types the registrar module registers.
/// </summary>
public interface IAssemblyAnchor
{
}
