/*
 * Reads values from a SQLite database file path and returns each one as a byte array.
 */
using System.Collections.Generic;

namespace ImageResolver.BusinessLogic.PackageExtractor.Strategies.Rpm.SqLite
{
    public interface ISqLiteDatabaseParser
    {
        List<byte[]> GetDbValues(string sqliteDbFilePath);
    }
}
