/*
 * Checks single rules of the importers. Each test builds the small source, sometimes with extra
 * rows, runs the whole importer chain into a fresh store and queries the stored documents. Migrate
 * wraps store creation and one import. The first test instead runs two imports against one store.
 */
using System;
using System.Linq;
using Octopus.Core.Model;
using Octopus.Tools.Migration;
using Raven.Client;
using Xunit;

namespace Octopus.Tools.Tests
{
    public class ImporterRulesTests
    {
        /// <summary>
        /// Each call starts from an empty store, so every document a test finds came from this one
        /// import.
        /// </summary>
        static DocumentStore Migrate(SourceTables source)
        {
            var store = new DocumentStore();
            MigrateTests.CreateMigrator(source, store).Import();
            return store;
        }

        [Fact]
        public void ASecondRunReusesEnvironmentsMachinesAndProjectsByName()
        {
            var store = new DocumentStore();
            // Two imports of identical sources go into the same store. The asserts expect one
            // environment holding one machine and one project, so the second run must match
            // existing records by name rather than add copies.
            MigrateTests.CreateMigrator(MigrateTests.SmallSource(), store).Import();
            MigrateTests.CreateMigrator(MigrateTests.SmallSource(), store).Import();

            using (var session = store.OpenSession())
            {
                Assert.Single(Assert.Single(session.Query<DeploymentEnvironment>()).Machines);
                Assert.Single(session.Query<Project>());
            }
        }

        [Fact]
        public void ProjectsWhoseNamesGiveOneSlugGetDistinctSlugs()
        {
            // The second project's name has a double space and punctuation, yet it yields the same
            // base slug as "My Project". The test expects "my-project" and then "my-project-1", so
            // the clash is settled with a numeric suffix.
            var store = Migrate(MigrateTests.SmallSource().Add("Project", 2, "Name", "My  project!"));

            using (var session = store.OpenSession())
                Assert.Equal(new[] { "my-project", "my-project-1" }, session.Query<Project>().Select(p => p.Slug));
        }

        [Fact]
        public void AFeedKeepsCredentialsOnlyWhereAUsernameIsGiven()
        {
            // The username is a single space. Both the username and the password are expected to
            // be null, so a whitespace-only username counts as none and the password is dropped
            // with it.
            var store = Migrate(MigrateTests.SmallSource().Add("Feed", 2, "Name", "Other", "FeedUri", "http://other/", "Username", " ", "Password", "secret"));

            using (var session = store.OpenSession())
            {
                var feed = session.Query<Feed>().Single(f => f.Name == "Other");
                Assert.Null(feed.Username);
                Assert.Null(feed.EncryptedPassword);
            }
        }

        [Fact]
        public void StepsEndInExecutionOrderAndReleaseStepsWithoutAFeedAreSkipped()
        {
            // The Database step has ExecutionOrder 0 and the Web step has 1, so Database is
            // expected first although it was added later. Release step 3 has Feed_Id 0, which
            // matches no feed, so it is expected to be absent from the release.
            var store = Migrate(MigrateTests.SmallSource()
                .Add("Step", 2, "NuGetPackageId", "Database", "ExecutionOrder", 0, "Feed_Id", 1, "Project_Id", 1)
                .Add("ReleaseStep", 2, "NuGetPackageId", "Database", "NuGetPackageVersion", "1.0.0", "ExecutionOrder", 0, "Feed_Id", 1, "Release_Id", 1)
                .Add("ReleaseStep", 3, "NuGetPackageId", "Skipped", "NuGetPackageVersion", "1.0.0", "ExecutionOrder", 2, "Feed_Id", 0, "Release_Id", 1));

            using (var session = store.OpenSession())
            {
                var project = session.Query<Project>().Single();
                // Cast throws if any stored step is not a PackageStep, so this also checks the
                // step type.
                Assert.Equal(new[] { "Database", "Web" }, project.Steps.Cast<PackageStep>().Select(s => s.NuGetPackageId));
                var release = session.Query<Release>().Single();
                Assert.Equal(new[] { "Database", "Web" }, release.Steps.Cast<PackageStep>().Select(s => s.NuGetPackageId));
            }
        }

        [Fact]
        public void TasksSkipHealthChecksMapCancelledAndAttachTheirOutput()
        {
            // Three extra tasks: a health check that should not be imported, a cancelled task
            // whose XML output names its status, and a failed task whose output is plain text.
            var store = Migrate(MigrateTests.SmallSource()
                .Add("Task", 2, "Name", "Health", "Description", "Check", "QueueTime", MigrateTests.Day, "State", "Success", "Output", "ok")
                .Add("Task", 3, "Name", "Backup", "Description", "Stopped", "QueueTime", MigrateTests.Day, "State", "Cancelled",
                    "Output", "<ActivityElement Name=\"Backup\" Status=\"Cancelled\" />")
                .Add("Task", 4, "Name", "Backup", "Description", "Plain", "QueueTime", MigrateTests.Day, "State", "Failed", "Output", "Plain <log>"));

            using (var session = store.OpenSession())
            {
                var tasks = session.Query<Task>().ToList();
                Assert.DoesNotContain(tasks, t => t.Name == "Health");

                string contentType;
                var canceled = tasks.Single(t => t.Description == "Stopped");
                Assert.Equal(TaskState.Canceled, canceled.State);
                // The source output said "Cancelled", but the attachment is expected to say
                // "Canceled", so the status inside the XML is rewritten to match TaskState.
                Assert.Contains("Status=\"Canceled\"", MigrateTests.ReadAttachment(session, canceled.LogFileAttachmentKey, out contentType));
                Assert.Equal("text/xml", contentType);

                var plain = tasks.Single(t => t.Description == "Plain");
                // The output contains an angle-bracket fragment, but because it does not open as
                // an activity element it is still expected to be stored as text/plain.
                Assert.Equal("Plain <log>", MigrateTests.ReadAttachment(session, plain.LogFileAttachmentKey, out contentType));
                Assert.Equal("text/plain", contentType);
            }
        }
    }
}
