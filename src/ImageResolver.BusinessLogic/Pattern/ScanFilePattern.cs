/*
 * Holds comma-separated wildcard file patterns as case-insensitive regexes and tests whether a
 * path matches any of them.
 */
using Peldera.Infra;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.IO;

namespace ImageResolver.BusinessLogic.Pattern;

public class ScanFilePattern
{
    private const string PatternSeparator = ",";
    public List<Regex> Patterns { get; }

    /// <summary>
    /// With no patterns, IsMatchingAnyPattern always returns false.
    /// </summary>
    public ScanFilePattern()
    {
        Patterns = new List<Regex>();
    }

    public ScanFilePattern(string filePatterns)
    {
        Ensure.NotNull(nameof(filePatterns), filePatterns);
        Patterns = ParseInputPatterns(filePatterns);
    }
    
    public bool IsMatchingAnyPattern(string fullFilePath)
    {
        Ensure.NotNullOrWhitespace(nameof(fullFilePath), fullFilePath);

        // A path matches if any pattern fits either the whole path or just its file name. For
        // example, "a.jar" matches "/app/a.jar" only through the file name.
        if (Patterns.Any(r => r.IsMatch(fullFilePath)) || Patterns.Any(r => r.IsMatch(Path.GetFileName(fullFilePath))))
        {
            return true;
        }

        return false;
    }

    private static Regex ConvertFilePatternToRegex(string filePattern)
    {
        const string escape = @"\";
        // Regex.Escape turns "*" and "?" into "\*" and "\?", which are then swapped for ".*" and
        // ".". For example, " *.JS " becomes "^.*\.JS$".
        var asRegex = "^" + Regex.Escape(filePattern.Trim()).Replace(escape + "*", ".*").Replace(escape + "?", ".") + "$";
        return new Regex(asRegex, RegexOptions.Singleline | RegexOptions.IgnoreCase);
    }

    private static List<Regex> ParseInputPatterns(string filePatterns)
    {
        // Null or whitespace-only input yields an empty list. Otherwise each comma-separated entry
        // becomes one regex.
        if (!filePatterns.IsNullOrWhitespace())
        {
            return filePatterns.Split(PatternSeparator).Select(ConvertFilePatternToRegex).ToList();
        }

        return new List<Regex>();
    }
}
