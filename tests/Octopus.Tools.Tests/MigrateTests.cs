/*
 * Runs the whole importer chain on a small in-memory source with one row per table. It then checks
 * each kind of imported document and how the documents link to each other by Id. It also holds the
 * shared helpers that ImporterRulesTests uses: CreateMigrator, SmallSource, ReadAttachment and the
 * ListScope log sink. The second test preloads a store with many environments and projects and
 * checks that the import attaches its data to the existing matching ones.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Octopus.Core.Model;
using Octopus.Shared.Diagnostics;
using Octopus.Tools.Migration;
using Raven.Client;
using Xunit;

// LogTapper captures every line logged in the process, so tests that capture run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Octopus.Tools.Tests
{
    public class MigrateTests
    {
        /// <summary>
        /// A fixed timestamp used for queue, completion, assembly and release times, so that stored
        /// values do not depend on when the test runs.
        /// </summary>
        internal static readonly DateTime Day = new DateTime(2012, 5, 1, 10, 0, 0);

        /// <summary>
        /// The importers in MigrateTab's order.
        /// </summary>
        internal static Migrator CreateMigrator(ISourceDataProvider source, IDocumentStore store)
        {
            // Every importer gets the same source and the store's OpenSession method group, so
            // each opens its own sessions rather than sharing one.
            var migrator = new Migrator(Logger.Default);
            // Rows refer to other rows by source Id (Feed_Id, Project_Id, Release_Id, Task_Id and
            // so on). Each table here is added after every table it refers to, for example
            // Deployment after Environment, Release and Task.
            migrator.AddImporter(new FeedImporter(source, store.OpenSession));
            migrator.AddImporter(new EnvironmentImporter(source, store.OpenSession));
            migrator.AddImporter(new MachineImporter(source, store.OpenSession));
            migrator.AddImporter(new ProjectImporter(source, store.OpenSession));
            migrator.AddImporter(new StepImporter(source, store.OpenSession));
            migrator.AddImporter(new VariableImporter(source, store.OpenSession));
            migrator.AddImporter(new ReleaseImporter(source, store.OpenSession));
            migrator.AddImporter(new ReleaseStepImporter(source, store.OpenSession));
            migrator.AddImporter(new ReleaseVariableImporter(source, store.OpenSession));
            migrator.AddImporter(new TaskImporter(source, store.OpenSession));
            migrator.AddImporter(new DeploymentImporter(source, store.OpenSession));
            return migrator;
        }

        internal static SourceTables SmallSource()
        {
            // Every row has Id 1 and every reference points to Id 1, so each foreign key resolves.
            // Each call returns a new instance, so a test can Add rows without affecting other
            // tests.
            return new SourceTables()
                .Add("Feed", 1, "Name", "Main", "FeedUri", "http://feed/", "Username", "me", "Password", "secret")
                .Add("Environment", 1, "Name", "Production", "Description", "Live", "SortOrder", 2)
                .Add("Machine", 1, "Environment_Id", 1, "Name", "web01", "TentacleEndpoint", "https://web01:10933/")
                .Add("Project", 1, "Name", "My Project")
                .Add("Step", 1, "NuGetPackageId", "Web", "ExecutionOrder", 1, "Feed_Id", 1, "Project_Id", 1)
                .Add("StepMachine", 1, "Step_Id", 1, "Machine_Id", 1)
                .Add("Variable", 1, "Name", "Port", "Value", "80", "Project_Id", 1, "Environment_Id", 1, "Machine_Id", 1, "Step_Id", 1)
                .Add("Release", 1, "Version", "1.0", "ReleaseNotes", "First", "Assembled", Day, "Project_Id", 1)
                .Add("ReleaseStep", 1, "NuGetPackageId", "Web", "NuGetPackageVersion", "1.0.0", "ExecutionOrder", 1, "Feed_Id", 1, "Release_Id", 1)
                .Add("ReleaseStepMachine", 1, "ReleaseStep_Id", 1, "Machine_Id", 1)
                .Add("ReleaseVariable", 1, "Name", "Port", "Release_Id", 1, "Machine_Id", 1, "ReleaseStep_Id", 1)
                .Add("Task", 1, "Name", "Deploy", "Description", "Deploy 1.0", "QueueTime", Day, "CompletedTime", Day, "State", "Success",
                    "Output", "<ActivityElement Name=\"Deploy\" Status=\"Success\" />", "ProcessorId", Guid.NewGuid())
                .Add("Deployment", 1, "Released", Day, "Environment_Id", 1, "Release_Id", 1, "Task_Id", 1, "ForceRedeployment", true);
        }

        internal static string ReadAttachment(IDocumentSession session, string key, out string contentType)
        {
            // The attachment bytes are gzip-compressed and are inflated below. TrimEnd removes
            // trailing whitespace, such as a final newline, so exact-equality asserts compare only
            // the logged text.
            var attachment = session.Advanced.DatabaseCommands.GetAttachment(key);
            contentType = (string) attachment.Metadata["ContentType"];
            using (var reader = new StreamReader(new GZipStream(new MemoryStream(attachment.Data), CompressionMode.Decompress)))
                return reader.ReadToEnd().TrimEnd();
        }

        /// <summary>
        /// A log scope that keeps every line in the order logged. Close does nothing, so Lines can
        /// still be read after the capture is disposed.
        /// </summary>
        internal class ListScope : ILogScope
        {
            public readonly List<string> Lines = new List<string>();

            public void Log(string text)
            {
                Lines.Add(text);
            }

            public void Close()
            {
            }
        }

        [Fact]
        public void MigratesEveryKindOfRecordAndCapturesTheLog()
        {
            var store = new DocumentStore();
            var scope = new ListScope();
            using (LogTapper.CaptureTo(scope))
                CreateMigrator(SmallSource(), store).Import();
            // This line is logged after the capture is disposed. The count and Last asserts below
            // prove it was not recorded.
            Logger.Default.Info("after the capture");

            Assert.Equal("Begin import...", scope.Lines.First());
            Assert.Contains("Run importer: VariableImporter", scope.Lines);
            // 13 is the begin line and the complete line plus 11, which is the number of importers
            // CreateMigrator adds.
            Assert.Equal(13, scope.Lines.Count);
            Assert.Equal("Import complete!", scope.Lines.Last());

            using (var session = store.OpenSession())
            {
                var feed = session.Query<Feed>().Single();
                // The stored EncryptedPassword is expected to equal the source password text.
                Assert.Equal(new[] { "Main", "http://feed/", "me", "secret" }, new[] { feed.Name, feed.FeedUri, feed.Username, feed.EncryptedPassword });

                var environment = session.Query<DeploymentEnvironment>().Single();
                Assert.Equal(2, environment.SortOrder);
                var machine = environment.Machines.Single();
                Assert.Equal(new Uri("https://web01:10933/"), machine.TentacleEndpoint);

                var project = session.Query<Project>().Single();
                Assert.Equal("my-project", project.Slug);
                // The source project has no Description column, so it reads as null, yet an empty
                // string is expected.
                Assert.Equal(string.Empty, project.Description);
                var step = (PackageStep) project.Steps.Single();
                Assert.Equal(feed.Id, step.FeedId);
                Assert.Equal(machine.Id, step.DestinationMachines.Single().MachineId);
                var variable = project.Variables.Single();
                // Every source Id here is 1. The variable is expected to hold the environment, the
                // machine together with its environment, and the step, each resolved to its new
                // document Id.
                Assert.Equal(new[] { environment.Id, environment.Id, machine.Id, step.Id },
                    new[] { variable.EnvironmentId, variable.Machine.EnvironmentId, variable.Machine.MachineId, variable.StepId });

                var release = session.Query<Release>().Single();
                Assert.Equal(project.Id, release.ProjectId);
                var releaseStep = (PackageStep) release.Steps.Single();
                Assert.Equal("1.0.0", releaseStep.NuGetPackageVersion);
                // The ReleaseStepMachine row names only Machine_Id, so the environment Id must
                // come from the machine's own environment.
                Assert.Equal(environment.Id, releaseStep.DestinationMachines.Single().EnvironmentId);
                var releaseVariable = release.Variables.Single();
                // The ReleaseVariable row has neither Value nor Environment_Id. Value is expected
                // to become an empty string, while EnvironmentId stays null.
                Assert.Equal(string.Empty, releaseVariable.Value);
                Assert.Null(releaseVariable.EnvironmentId);
                Assert.Equal(releaseStep.Id, releaseVariable.StepId);

                var task = session.Query<Task>().Single();
                Assert.Equal(TaskState.Success, task.State);
                // LastUpdatedTime is expected to be null even though the source task has a
                // CompletedTime.
                Assert.Null(task.LastUpdatedTime);
                string contentType;
                Assert.Contains("Deploy", ReadAttachment(session, task.LogFileAttachmentKey, out contentType));
                Assert.Equal("text/xml", contentType);

                var deployment = session.Query<Deployment>().Single();
                // The deployment's project comes from its release, and its name is built from the
                // environment name as "Deploy to Production".
                Assert.Equal(new[] { release.Id, project.Id, environment.Id, task.Id, "Deploy to Production" },
                    new[] { deployment.ReleaseId, deployment.ProjectId, deployment.EnvironmentId, deployment.TaskId, deployment.Name });
                Assert.True(deployment.ForceRedeployment);
                // The task's Arguments hold the deployment Id, which links the task back to its
                // deployment.
                Assert.Equal(deployment.Id, task.Arguments);
            }
        }

        [Fact]
        public void MigratesIntoAStoreHoldingMoreThanOnePageOfEnvironmentsAndProjects()
        {
            var store = new DocumentStore();
            using (var session = store.OpenSession())
            {
                // 128 unrelated environments and projects are stored before the ones that match
                // the source. The importers therefore have to find "Production" and "My Project"
                // among 129 of each.
                for (var i = 0; i < 128; i++)
                {
                    session.Store(new DeploymentEnvironment("Test " + i, string.Empty));
                    session.Store(new Project("Other " + i, string.Empty) { Slug = "other-" + i });
                }
                session.Store(new DeploymentEnvironment("Production", "Live"));
                session.Store(new Project("My Project", string.Empty) { Slug = "my-project" });
                session.SaveChanges();
            }

            CreateMigrator(SmallSource(), store).Import();

            using (var session = store.OpenSession())
            {
                // Single by name also fails if the import created a second "Production" instead of
                // reusing the stored one.
                Assert.Single(session.Query<DeploymentEnvironment>().Single(e => e.Name == "Production").Machines);
                Assert.Single(session.Query<Project>().Single(p => p.Name == "My Project").Variables);
            }
        }
    }
}
