namespace Octopus.Tools.Migration
{
    /// <summary>
    /// Row cursor where Read advances to the next row, Get reads a typed column, and Id identifies
    /// the row.
    /// </summary>
    public interface IRecordReader
    {
        int Id { get; }
        TValue Get<TValue>(string columnName);

        bool Read();
    }
}
