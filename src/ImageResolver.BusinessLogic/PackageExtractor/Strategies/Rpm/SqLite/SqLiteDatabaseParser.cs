/*
 * Reads every value of the blob column from the Packages table of an SQLite file and returns them
 * as byte arrays in read order. Any exception, such as a corrupt file or a missing table, is
 * logged and turned into null.
 */
using System.Data.Common;
using Microsoft.Data.Sqlite;
using Peldera.Logging.Abstractions.Interfaces;

namespace ImageResolver.BusinessLogic.PackageExtractor.Strategies.Rpm.SqLite;

public class SqLiteDatabaseParser(IExtendedLogger logger) : ISqLiteDatabaseParser
{
    private readonly IExtendedLogger _logger = logger;

    public List<byte[]>? GetDbValues(string sqliteDbFilePath)
    {
        try
        {
            var builder = new SqliteConnectionStringBuilder();
            builder.DataSource = sqliteDbFilePath;
            // ReadWriteCreate creates a missing file instead of failing, so a bad path surfaces as
            // a "no such table" error on the SELECT.
            builder.Mode = SqliteOpenMode.ReadWriteCreate;

            using var connection = new SqliteConnection(builder.ToString());

            connection.Open();

            var command = connection.CreateCommand();

            command.CommandText =
                @"SELECT blob FROM Packages";

            using var reader = command.ExecuteReader();

            var values = new List<byte[]>();
            while (reader.Read())
            {
                // The blob comes back as a stream; copying it into a MemoryStream gives each row
                // its own independent array.
                var rowData = reader.GetStream(0);

                using var ms = new MemoryStream();
                
                rowData.CopyTo(ms);

                values.Add(ms.ToArray());
            }
            
            connection.Close();
            return values;
        }
        catch (Exception e)
        {
            _logger.Error("Failed to extract packages for RPM", e);
            // Null marks a failure, while an empty Packages table returns an empty list.
            return null;
        }
    }
}
