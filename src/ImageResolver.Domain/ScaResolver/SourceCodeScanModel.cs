/*
 * Scan request for a source folder: scan id, tenant, project folder, image references and the
 * input files to scan.
 */
using System;
using System.Collections.Generic;
using ImageResolver.Domain.Models;
using Newtonsoft.Json;

namespace ImageResolver.Domain.ScaResolver;

public class SourceCodeScanModel
{
    public Guid ScanId { get; set; }
    public string TenantId { get; set; }
    public string ProjectFolderPath { get; set; }
    public IEnumerable<string> Images { get; set; }
    public InputFilesToScan InputFilesToScan { get; set; }

    /// <summary>
    /// Serialises the whole model, with every property, to JSON using the Newtonsoft defaults.
    /// </summary>
    public override string ToString() => JsonConvert.SerializeObject(this);
}
