// Stand-in for the document database server and the client's DocumentStore: keeps every saved
// document as JSON, and every attachment, in memory for the store's lifetime.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Raven.Client
{
    public class DocumentStore : IDocumentStore
    {
        internal static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto };

        readonly object sync = new object();
        readonly List<StoredDocument> documents = new List<StoredDocument>();
        readonly Dictionary<string, int> positions = new Dictionary<string, int>();
        readonly Dictionary<string, int> lastIds = new Dictionary<string, int>();
        readonly Dictionary<string, Attachment> attachments = new Dictionary<string, Attachment>();

        public IDocumentSession OpenSession()
        {
            return new DocumentSession(this);
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Ids are "kind/number", the kind being the plural of the type name in lower case.
        /// </summary>
        internal string NextId(Type type)
        {
            // Only "s" is added here, while the client's default conventions pluralize by English
            // rules, so type names ending in "s" or "y" can get other ids.
            var kind = type.Name.ToLowerInvariant() + "s";
            lock (sync)
            {
                int last;
                lastIds.TryGetValue(kind, out last);
                lastIds[kind] = ++last;
                return kind + "/" + last;
            }
        }

        internal List<StoredDocument> Documents()
        {
            // Queries here see every saved document at once, while the server's indexes can lag,
            // which is what WaitForAges waits out.
            lock (sync)
                return new List<StoredDocument>(documents);
        }

        internal void Save(IEnumerable<StoredDocument> changes)
        {
            lock (sync)
            {
                foreach (var document in changes)
                {
                    int position;
                    if (positions.TryGetValue(document.Id, out position))
                    {
                        documents[position] = document;
                    }
                    else
                    {
                        positions[document.Id] = documents.Count;
                        documents.Add(document);
                    }
                }
            }
        }

        internal void PutAttachment(string key, Attachment attachment)
        {
            lock (sync)
                attachments[key] = attachment;
        }

        internal Attachment GetAttachment(string key)
        {
            Attachment attachment;
            lock (sync)
                attachments.TryGetValue(key, out attachment);
            return attachment;
        }
    }

    class StoredDocument
    {
        public string Id;
        public Type Type;
        public string Json;
    }
}
