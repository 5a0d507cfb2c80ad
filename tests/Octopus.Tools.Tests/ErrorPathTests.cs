/*
 * Covers migration's failure paths: ImportBucket must throw for ids it never tracked and for an
 * empty document id, and Migrator must log a failing importer's exception, rethrow the same object
 * and run no importer after it.
 */
using System;
using System.Collections.Generic;
using Octopus.Shared.Diagnostics;
using Octopus.Tools.Migration;
using Xunit;

namespace Octopus.Tools.Tests
{
    public class ErrorPathTests
    {
        [Fact]
        public void ImportBucketRejectsUntrackedIdsAndEmptyDocumentIds()
        {
            var bucket = new ImportBucket();
            // Only this pair is known, so 8 and "projects/2" below are lookups of ids never
            // tracked.
            bucket.TrackImportedDocument("projects/1", 7);

            Assert.Throws<KeyNotFoundException>(() => bucket.GetImportedDocument(8));
            Assert.Throws<KeyNotFoundException>(() => bucket.GetSourceId("projects/2"));
            Assert.Throws<ArgumentException>(() => bucket.TrackImportedDocument("", 9));
        }

        /// <summary>
        /// Records that it ran, and throws Failure when one is set.
        /// </summary>
        class Importer : IImporter
        {
            public bool Ran;
            public Exception Failure;

            public void Import(ImportContext context)
            {
                Ran = true;
                if (Failure != null)
                    throw Failure;
            }
        }

        [Fact]
        public void MigratorLogsAndRethrowsTheFirstFailureAndRunsNoFurtherImporter()
        {
            var failing = new Importer { Failure = new InvalidOperationException("source broken") };
            var next = new Importer();
            var migrator = new Migrator(Logger.Default);
            migrator.AddImporter(failing);
            migrator.AddImporter(next);
            var scope = new MigrateTests.ListScope();

            // The capture stays open across the throw, so the migrator's log lines are in
            // scope.Lines before the asserts read them.
            using (LogTapper.CaptureTo(scope))
                Assert.Same(failing.Failure, Assert.Throws<InvalidOperationException>(() => migrator.Import()));

            Assert.False(next.Ran);
            Assert.Contains(scope.Lines, l => l.Contains("source broken"));
            Assert.DoesNotContain("Import complete!", scope.Lines);
        }
    }
}
