/*
 * Copies source Environment rows into DeploymentEnvironment documents, reusing any environment
 * that already exists with the same name. All rows are read into a list first and only then
 * matched against the store, so the query for existing environments runs once. Every source id
 * ends up tracked in context.Environments, pointing either at the existing document or at the
 * newly stored one, and later importers rely on that mapping.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Octopus.Core.Model;
using Raven.Client;

namespace Octopus.Tools.Migration
{
    public class EnvironmentImporter : IImporter
    {
        readonly ISourceDataProvider source;
        readonly Func<IDocumentSession> sessionFactory;

        public EnvironmentImporter(ISourceDataProvider source, Func<IDocumentSession> sessionFactory)
        {
            this.source = source;
            this.sessionFactory = sessionFactory;
        }

        public void Import(ImportContext context)
        {
            using (var session = sessionFactory())
            {
                // Reading does not touch the session; the session is only used once saving starts.
                var environments = ReadEnvironments(context);
                SaveEnvironments(environments, context, session);

                session.SaveChanges();
            }
        }

        IList<Imported<DeploymentEnvironment>> ReadEnvironments(ImportContext context)
        {
            var environments = new List<Imported<DeploymentEnvironment>>();
            source.Read("Environment", reader =>
            {

                while (reader.Read())
                {
                    var environment = ReadEnvironment(reader);
                    environments.Add(environment);
                }
            });
            return environments;
        }

        /// <summary>
        /// The source row's Id is kept next to the new document so the mapping can be recorded once
        /// the document id is known.
        /// </summary>
        static Imported<DeploymentEnvironment> ReadEnvironment(IRecordReader reader)
        {
            var name = reader.Get<string>("Name");
            var description = reader.Get<string>("Description");
            var sortOrder = reader.Get<int>("SortOrder");

            var environment = new DeploymentEnvironment(name, description);
            environment.SortOrder = sortOrder;

            return new Imported<DeploymentEnvironment>(reader.Id, environment);
        }

        void SaveEnvironments(IList<Imported<DeploymentEnvironment>> environments, ImportContext context, IDocumentSession session)
        {
            // WaitForNonStaleResults makes the query wait until the index is up to date, so
            // recently written environments are included in the name match.
            var existingEnvironments = session.Query<DeploymentEnvironment>().Customize(c => c.WaitForNonStaleResults()).Take(int.MaxValue).ToList();

            foreach (Imported<DeploymentEnvironment> imported in environments)
            {
                // The name comparison is exact, case-sensitive string equality. A matched existing
                // environment is not stored again, so the source description and sort order are
                // not applied to it.
                var existing = existingEnvironments.FirstOrDefault(e => e.Name == imported.Item.Name);
                if (existing != null)
                {
                    context.Environments.TrackImportedDocument(existing.Id, imported.SourceId);
                }
                else
                {
                    // Store comes first so the session has assigned the Id that is then tracked.
                    session.Store(imported.Item);
                    context.Environments.TrackImportedDocument(imported.Item.Id, imported.SourceId);
                }
            }
        }
    }
}
