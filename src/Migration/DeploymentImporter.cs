/*
 * Turns each source Deployment row into a new Deployment document. Each deployment is linked to
 * the release, project, environment and task documents that earlier importers mapped in the shared
 * ImportContext. Releases, environments and tasks are loaded into memory once and then looked up
 * by their mapped ids, so every referenced source id must already be tracked, or
 * GetImportedDocument throws. Task documents loaded by the session are edited in place, and the
 * single SaveChanges at the end writes the new deployments together with those task edits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Octopus.Core.Model;
using Raven.Client;

namespace Octopus.Tools.Migration
{
    public class DeploymentImporter : IImporter
    {
        readonly ISourceDataProvider sourceDataProvider;
        readonly Func<IDocumentSession> sessionFactory;

        public DeploymentImporter(ISourceDataProvider sourceDataProvider, Func<IDocumentSession> sessionFactory)
        {
            this.sourceDataProvider = sourceDataProvider;
            this.sessionFactory = sessionFactory;
        }

        public void Import(ImportContext context)
        {
            using (var session = sessionFactory())
            {
                // These lists are fetched before any row is read, so each row finds its release,
                // environment and task with an in-memory search. First throws if a mapped id has
                // no loaded document.
                var releases = session.Query<Release>().WaitForAges().Take(int.MaxValue).ToList();
                var environments = session.Query<DeploymentEnvironment>().WaitForAges().Take(int.MaxValue).ToList();
                var tasks = session.Query<Task>().WaitForAges().Take(int.MaxValue).ToList();

                sourceDataProvider.Read("Deployment", reader =>
                {
                    while (reader.Read())
                    {
                        var created = reader.Get<DateTime>("Released");
                        var environmentId = reader.Get<int>("Environment_Id");
                        var releaseId = reader.Get<int>("Release_Id");
                        var taskId = reader.Get<int>("Task_Id");
						var forceRedeployment = reader.Get<bool>("ForceRedeployment");
                        
                        var releaseRef = context.Releases.GetImportedDocument(releaseId);
                        var release = releases.First(r => r.Id == releaseRef);
                        // The project id is taken from the stored release, not from the source
                        // row.
                        var projectRef = release.ProjectId;

                        var environmentRef = context.Environments.GetImportedDocument(environmentId);
                        var taskRef = context.Tasks.GetImportedDocument(taskId);

                        var environment = environments.First(e => e.Id == environmentRef);
                        
                        // The name is built from the environment's name, so an environment named
                        // Production gives "Deploy to Production".
                        var deployment = new Deployment(releaseRef, projectRef, environmentRef, "Deploy to " + environment.Name);
                        deployment.Comments = string.Empty;
                        deployment.Created = created;
                        deployment.TaskId = taskRef;
	                    deployment.SkipSteps = new List<string>();
	                    deployment.ForceRedeployment = forceRedeployment;

                        // Store runs before the task update because the RavenDB session assigns
                        // deployment.Id on Store, and that id is what Arguments receives below.
                        session.Store(deployment);

                        // Only a positive Task_Id leads to a task edit, and that edit points the
                        // task's Arguments at the new deployment.
                        if (taskId > 0)
                        {
                            var task = tasks.First(t => t.Id == taskRef);
                            task.Arguments = deployment.Id;
                        }
                    }
                });

                session.SaveChanges();
            }
        }
    }
}
