/*
 * Regex patterns for template if, else and end directives, and the separator between YAML
 * documents in one file.
 */
namespace ImageResolver.Domain.Consts;

public class YamlPatterns
{
    public static readonly string IfConditionPattern = @"{{-\s*if\s*.*?}}";
    public static readonly string EndConditionPattern = @"{{-\s*end\s*.*?}}";
    public static readonly string ElseConditionPattern = @"{{-\s* else\s*.*?}";
    public static readonly string SectionSeparator = "---";
}
