/*
 * Imports source Project rows as Project documents, reusing an existing project with the same name
 * and mapping each source id in context.Projects. Existing projects are loaded once, and the same
 * list grows with each newly stored project. That way both the name match and the slug uniqueness
 * check see projects created earlier in the same run.
 */
using System.Collections.Generic;
using System.Linq;
using Octopus.Core.Model;
using Octopus.Portal.Models.Shared;
using Raven.Client;

namespace Octopus.Tools.Migration
{
    public class ProjectImporter : IImporter
    {
        readonly ISourceDataProvider sourceDataProvider;
        readonly System.Func<IDocumentSession> sessionFactory;

        public ProjectImporter(ISourceDataProvider sourceDataProvider, System.Func<IDocumentSession> sessionFactory)
        {
            this.sourceDataProvider = sourceDataProvider;
            this.sessionFactory = sessionFactory;
        }

        public void Import(ImportContext context)
        {
            // Migrate Project
            using (var session = sessionFactory())
            {
                var existingProjects = session.Query<Project>().WaitForAges().Take(int.MaxValue).ToList();

                ReadProjects(session, existingProjects, context);

                session.SaveChanges();
            }
        }

        void ReadProjects(
            IDocumentSession session,
            List<Project> existingProjects,
            ImportContext context)
        {

            sourceDataProvider.Read("Project", reader =>
            {
                while (reader.Read())
                {
                    var sourceId = reader.Id;
                    var name = reader.Get<string>("Name");
                    var description = reader.Get<string>("Description");

                    // The slug predicate reports a slug as taken when any known project already
                    // has it, which lets SlugGenerator pick one that is not in use. A null
                    // description becomes an empty string.
                    var project = new Project(name, description ?? string.Empty)
                    {
                        Slug = SlugGenerator.GenerateSlug(name, s => existingProjects.Any(p => p.Slug == s))
                    };
                    
                    // A name match tracks the existing document and discards the new project,
                    // including its generated slug.
                    var existing = existingProjects.FirstOrDefault(p => p.Name == project.Name);
                    if (existing != null)
                    {
                        context.Projects.TrackImportedDocument(existing.Id, sourceId);
                    }
                    else
                    {
                        session.Store(project);
                        // Adding the project to the list makes a later row with the same name
                        // reuse this project instead of creating a second one.
                        existingProjects.Add(project);
                        context.Projects.TrackImportedDocument(project.Id, sourceId);
                    }
                }
            });
        }
    }
}
