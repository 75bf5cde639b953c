/*
 * Groups file paths to analyse by kind. The compose and Helm lists start empty; the Dockerfile and
 * settings lists start null.
 */
using System.Collections.Generic;

namespace ImageResolver.Domain.Models;

public class InputFilesToScan
{
    public IEnumerable<string> AnalyzedDockerfiles { get; set; }
    public IEnumerable<string> AnalyzedSettingsFiles { get; set; }
    public IEnumerable<string> AnalyzeDockerComposeFiles { get; set; } = new List<string>();
    public IEnumerable<string> AnalyzeHelmFiles { get; set; } = new List<string>();

}
