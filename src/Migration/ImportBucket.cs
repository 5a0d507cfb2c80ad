/*
 * Two-way map between integer source ids and string document ids for one kind of imported entity.
 * TrackImportedDocument fills it, and later importers read it to turn source foreign keys into
 * document references.
 */
using System.Collections.Generic;

namespace Octopus.Tools.Migration
{
    public class ImportBucket : IImportBucket
    {
        /// <summary>
        /// Both dictionaries are written together with overwriting assignment. Tracking document
        /// "A" for source 1 and then again for source 2 leaves both source ids pointing at "A",
        /// while "A" maps back only to 2.
        /// </summary>
        readonly Dictionary<string, int> documentsToSourceIds = new Dictionary<string, int>();
        readonly Dictionary<int, string> sourceIdsToDocuments = new Dictionary<int, string>();

        public void TrackImportedDocument(string documentId, int sourceId)
        {
            Guard.ArgumentNotNullOrEmpty(documentId, "documentId");
            documentsToSourceIds[documentId] = sourceId;
            sourceIdsToDocuments[sourceId] = documentId;
        }

        public string GetImportedDocument(int sourceId)
        {
            string id;
            // Lookups throw KeyNotFoundException with the id in the message instead of returning
            // null, so a missing mapping stops the import.
            if (!sourceIdsToDocuments.TryGetValue(sourceId, out id))
            {
                throw new KeyNotFoundException(
                    string.Format("There was no document with source ID '{0}' imported.", sourceId));
            }
            return id;
        }

        public int GetSourceId(string documentId)
        {
            int sourceId;
            if (!documentsToSourceIds.TryGetValue(documentId, out sourceId))
            {
                throw new KeyNotFoundException(string.Format("Could not find an ID for the document '{0}'", documentId));
            }
            return sourceId;
        }
    }
}
