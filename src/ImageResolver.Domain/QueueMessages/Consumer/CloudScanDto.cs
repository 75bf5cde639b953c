/*
 * Consumed queue message for a cloud scan: scan id, tenant, project URL and the image references
 * to process.
 */
using System;
using System.Collections.Generic;

namespace ImageResolver.Domain.QueueMessages.Consumer;

public class CloudScanDto
{
    public Guid ScanId { get; set; }
    public string TenantId { get; set; }
    public string ProjectUrl { get; set; }
    public IEnumerable<string> Images { get; set; }
}
