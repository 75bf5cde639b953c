/*
 * Numeric codes for the Berkeley DB format, a magic number and page type identifiers; the values
 * are explicit so raw integers map onto members by cast.
 */
namespace ImageResolver.BusinessLogic.PackageExtractor.Strategies.Rpm.Berkeley.Types
{
    public enum MagicNumberType
    {
        DbHash = 398689
    }

    public enum DatabasePageType
    {
        Overflow = 7,
        HashMeta = 8,
        Hash = 13
    }

    public enum HashPageType
    {
        OffPage = 3
    }
}
