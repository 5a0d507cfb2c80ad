/*
 * Reads every row of one table in the "Octopus" schema of a SQL Server database and passes the
 * rows to a caller's callback through a column-access wrapper. Read builds an unfiltered SELECT
 * over a bracket-quoted table name, opens a connection and hands a SourceRecordReader wrapping the
 * live data reader to the callback. SourceRecordReader turns DBNull into default values and
 * converts other values to the requested type.
 */
namespace Octopus.Tools.Migration
{
    using System;
    using System.Data.SqlClient;

    public class SourceDataProvider : ISourceDataProvider
    {
        const string SchemaName = "Octopus";

        readonly string connectionString;

        public SourceDataProvider(string connectionString)
        {
            this.connectionString = connectionString;
        }

        public void Read(string sourceTable, Action<IRecordReader> readerCallback)
        {
            var tableName = FormatTableName(sourceTable);
            var query = BuildQuery(tableName);

            using (var connection = new SqlConnection(connectionString))
            {
                using (var command = new SqlCommand(query, connection))
                {
                    connection.Open();
                    var reader = command.ExecuteReader();
                    var recordReader = new SourceRecordReader(reader);
                    // The wrapped reader is only usable inside the callback, because the command
                    // and connection are disposed as soon as it returns, so the callback must
                    // consume all rows before returning.
                    readerCallback(recordReader);
                }
            }
        }

        static string BuildQuery(string table)
        {
            return "SELECT * FROM " + table;
        }

        static string FormatTableName(string sourceTable)
        {
            // Doubling any ']' keeps the whole name inside one bracket-quoted identifier, and null
            // becomes an empty name; for example "Step" becomes "[Octopus].[Step]".
            return "[" + SchemaName + "].[" + (sourceTable ?? string.Empty).Replace("]", "]]") + "]";
        }
    }

    public class SourceRecordReader : IRecordReader
    {
        readonly SqlDataReader reader;

        public SourceRecordReader(SqlDataReader reader)
        {
            this.reader = reader;
        }

        public int Id
        {
            // A direct unboxing cast, so the Id column must hold an int value; DBNull or another
            // numeric type throws.
            get { return (int) reader["Id"]; }
        }

        /// <summary>
        /// DBNull yields default(TValue), which is null for references and nullables and 0 for int;
        /// values already of the requested type are returned as is, and others go through
        /// Convert.ChangeType, so a long 5 read as int becomes 5.
        /// </summary>
        public TValue Get<TValue>(string columnName)
        {
            var value = reader[columnName];
            if (value == DBNull.Value)
                return default(TValue);

            if (value is TValue)
                return (TValue) value;

            return (TValue) Convert.ChangeType(value, typeof (TValue));
        }

        public bool Read()
        {
            return reader.Read();
        }
    }
}
