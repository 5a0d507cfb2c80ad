/*
 * Supplies source rows from memory. Add builds each row as a column-to-value dictionary under its
 * table name. Read hands the callback a cursor over that table's rows in insertion order. A table
 * that was never added gives an empty cursor instead of an error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Octopus.Tools.Migration;

namespace Octopus.Tools.Tests
{
    /// <summary>
    /// A source database given by a test: rows of named columns per table, read as
    /// SourceRecordReader reads them (a missing or null column reads as NULL).
    /// </summary>
    class SourceTables : ISourceDataProvider
    {
        readonly Dictionary<string, List<Dictionary<string, object>>> tables = new Dictionary<string, List<Dictionary<string, object>>>();

        public SourceTables Add(string table, int id, params object[] columnsAndValues)
        {
            // Id is set first, so a pair in columnsAndValues named "Id" would overwrite it.
            // Arguments alternate name, value. An odd count throws on i + 1, and a repeated column
            // name keeps the last value.
            var row = new Dictionary<string, object> { { "Id", id } };
            for (var i = 0; i < columnsAndValues.Length; i += 2)
                row[(string) columnsAndValues[i]] = columnsAndValues[i + 1];

            List<Dictionary<string, object>> rows;
            if (!tables.TryGetValue(table, out rows))
                tables[table] = rows = new List<Dictionary<string, object>>();
            rows.Add(row);
            return this;
        }

        public void Read(string sourceTable, Action<IRecordReader> readerCallback)
        {
            List<Dictionary<string, object>> rows;
            // The callback runs synchronously, and the reader is valid only inside it.
            readerCallback(new Reader(tables.TryGetValue(sourceTable, out rows) ? rows : Enumerable.Empty<Dictionary<string, object>>()));
        }

        class Reader : IRecordReader
        {
            readonly IEnumerator<Dictionary<string, object>> rows;

            public Reader(IEnumerable<Dictionary<string, object>> rows)
            {
                this.rows = rows.GetEnumerator();
            }

            public int Id
            {
                get { return (int) rows.Current["Id"]; }
            }

            public TValue Get<TValue>(string columnName)
            {
                object value;
                // A missing or null column gives default(TValue). For example, Get<int>("Feed_Id")
                // on a row without that column returns 0, which is the same as an explicit 0. A
                // stored value of another type throws on the cast.
                return rows.Current.TryGetValue(columnName, out value) && value != null ? (TValue) value : default(TValue);
            }

            public bool Read()
            {
                // Advances to the next row and returns false once the rows are exhausted. Id and
                // Get must only be used after a call has returned true.
                return rows.MoveNext();
            }
        }
    }
}
