// Stand-in for the document database client's session: works on copies of the stored
// documents, and hands what it stored or loaded back to the store only at SaveChanges.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Raven.Json.Linq;

namespace Raven.Client
{
    class DocumentSession : IDocumentSession, IAdvancedSessionOperations, IDatabaseCommands
    {
        readonly DocumentStore store;
        readonly Dictionary<string, object> entities = new Dictionary<string, object>();

        public DocumentSession(DocumentStore store)
        {
            this.store = store;
        }

        public IAdvancedSessionOperations Advanced
        {
            get { return this; }
        }

        public IDatabaseCommands DatabaseCommands
        {
            get { return this; }
        }

        /// <summary>
        /// Gives the saved documents of type T; one already loaded or stored by this session is
        /// given as the same instance.
        /// </summary>
        public IRavenQueryable<T> Query<T>()
        {
            var results = new List<T>();
            foreach (var document in store.Documents().Where(d => typeof(T).IsAssignableFrom(d.Type)))
            {
                object entity;
                if (!entities.TryGetValue(document.Id, out entity))
                {
                    entity = JsonConvert.DeserializeObject(document.Json, document.Type, DocumentStore.JsonSettings);
                    entities[document.Id] = entity;
                }
                results.Add((T) entity);
            }
            return new RavenQueryable<T>(results.AsQueryable());
        }

        public void Store(object entity)
        {
            var idProperty = entity.GetType().GetProperty("Id");
            var id = (string) idProperty.GetValue(entity, null);
            if (string.IsNullOrEmpty(id))
            {
                id = store.NextId(entity.GetType());
                idProperty.SetValue(entity, id, null);
            }
            entities[id] = entity;
        }

        /// <summary>
        /// Every entity this session loaded or stored is written back, changed or not, whereas
        /// RavenDB's session saves only new and changed entities.
        /// </summary>
        public void SaveChanges()
        {
            store.Save(entities.Select(e => new StoredDocument
            {
                Id = e.Key,
                Type = e.Value.GetType(),
                Json = JsonConvert.SerializeObject(e.Value, DocumentStore.JsonSettings)
            }).ToList());
        }

        /// <summary>
        /// The etag is ignored here, whereas RavenDB uses a non-null one as a concurrency check on
        /// the put.
        /// </summary>
        public void PutAttachment(string key, Guid? etag, Stream data, RavenJObject metadata)
        {
            var buffer = new MemoryStream();
            data.CopyTo(buffer);
            store.PutAttachment(key, new Attachment { Data = buffer.ToArray(), Metadata = metadata });
        }

        public Attachment GetAttachment(string key)
        {
            return store.GetAttachment(key);
        }

        public void Dispose()
        {
        }
    }
}
