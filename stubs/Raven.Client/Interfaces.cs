// Stand-in for the document database client's interfaces: only the members that the
// importers and the start call. Implemented in memory by DocumentStore and DocumentSession.
using System;
using System.IO;
using System.Linq;
using Raven.Json.Linq;

namespace Raven.Client
{
    public interface IDocumentStore : IDisposable
    {
        IDocumentSession OpenSession();
    }

    public interface IDocumentSession : IDisposable
    {
        IAdvancedSessionOperations Advanced { get; }
        IRavenQueryable<T> Query<T>();
        void Store(object entity);
        void SaveChanges();
    }

    public interface IAdvancedSessionOperations
    {
        IDatabaseCommands DatabaseCommands { get; }
    }

    public interface IDatabaseCommands
    {
        void PutAttachment(string key, Guid? etag, Stream data, RavenJObject metadata);
        Attachment GetAttachment(string key);
    }

    public interface IRavenQueryable<T> : IOrderedQueryable<T>
    {
        IRavenQueryable<T> Customize(Action<IDocumentQueryCustomization> action);
    }

    public interface IDocumentQueryCustomization
    {
        IDocumentQueryCustomization WaitForNonStaleResults();
    }

    public class Attachment
    {
        public byte[] Data { get; set; }
        public RavenJObject Metadata { get; set; }
    }
}
