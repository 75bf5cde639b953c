/*
 * Parses raw Berkeley DB bytes into a list of stored values, each one a byte array; Consts keeps
 * the two fixed sizes, 2 and 26, that the parsing code uses.
 */
using System.Collections.Generic;
using ImageResolver.BusinessLogic.PackageExtractor.Strategies.Rpm.Berkeley.Types;

namespace ImageResolver.BusinessLogic.PackageExtractor.Strategies.Rpm.Berkeley
{
    public interface IBerkeleyDatabaseParser
    {
        List<byte[]> GetHashDbValues(byte[] dbData);
    }

    public static class Consts
    {
        public const int HashIndexEntrySize = 2;
        public const int DatabasePageHeaderSize = 26;
    }
}
