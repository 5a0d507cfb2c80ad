/*
 * Contract that reads a named source table and hands a record reader to the callback.
 */
using System;

namespace Octopus.Tools.Migration
{
    public interface ISourceDataProvider
    {
        void Read(string sourceTable, Action<IRecordReader> readerCallback);
    }
}
