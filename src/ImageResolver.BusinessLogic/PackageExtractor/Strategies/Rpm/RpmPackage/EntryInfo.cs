/*
 * One RPM header index record: tag, value type, data offset and value count.
 */
namespace ImageResolver.BusinessLogic.PackageExtractor.Strategies.Rpm.RpmPackage;

public class EntryInfo
{
    public int Tag { get; set; }
    public uint Type { get; set; }
    public int Offset { get; set; }
    public uint Count { get; set; }
}
