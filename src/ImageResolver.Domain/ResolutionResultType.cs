/*
 * Labels a serialised resolution result with a type string stored beside its JSON text.
 */
namespace ImageResolver.Domain;

public class ResolutionResultType
{
    public string Type { get; set; }
    public string ResolutionResultJson { get; set; }
}
