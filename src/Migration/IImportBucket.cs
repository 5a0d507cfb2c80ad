/*
 * Contract for recording imported document ids against integer source ids and looking either one
 * up.
 */
namespace Octopus.Tools.Migration
{
    public interface IImportBucket
    {
        void TrackImportedDocument(string documentId, int sourceId);
        string GetImportedDocument(int sourceId);
        int GetSourceId(string documentId);
    }
}
