/*
 * Creates a Release document for every source Release row, links it to the project document mapped
 * in context.Projects, and tracks the source id in context.Releases. No existing release is
 * matched, so each row yields a new document. The project importer must have run first.
 */
using System;
using Octopus.Core.Model;
using Raven.Client;

namespace Octopus.Tools.Migration
{
    public class ReleaseImporter : IImporter
    {
        readonly ISourceDataProvider sourceDataProvider;
        readonly Func<IDocumentSession> sessionFactory;

        public ReleaseImporter(ISourceDataProvider sourceDataProvider, Func<IDocumentSession> sessionFactory)
        {
            this.sourceDataProvider = sourceDataProvider;
            this.sessionFactory = sessionFactory;
        }

        public void Import(ImportContext context)
        {
            using (var session = sessionFactory())
            {
                sourceDataProvider.Read("Release", reader =>
                {
                    while (reader.Read())
                    {
                        var version = reader.Get<string>("Version");
                        var releaseNotes = reader.Get<string>("ReleaseNotes");
                        var assembled = reader.Get<DateTime>("Assembled");
                        var projectId = reader.Get<int>("Project_Id");
                     
                        // Throws KeyNotFoundException when the row's project was not imported,
                        // which stops the import before SaveChanges.
                        var projectKey = context.Projects.GetImportedDocument(projectId);

                        var release = new Release(version, "", projectKey);
                        release.Assembled = assembled;
                        release.ReleaseNotes = releaseNotes;

                        // Store assigns release.Id, which must exist before it is tracked.
                        session.Store(release);
                        context.Releases.TrackImportedDocument(release.Id, reader.Id);
                    }
                });

                session.SaveChanges();
            }
        }
    }
}
