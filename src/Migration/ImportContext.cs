/*
 * Holds one ImportBucket per entity kind, all created empty for each import run. The same context
 * is passed to every importer, so later importers can resolve source foreign keys to the documents
 * earlier ones created.
 */
namespace Octopus.Tools.Migration
{
    public class ImportContext
    {
        public ImportContext()
        {
            Environments = new ImportBucket();
            Machines = new ImportBucket();
			Projects = new ImportBucket();
            Feeds = new ImportBucket();
            ProjectSteps = new ImportBucket();
			Releases = new ImportBucket();
            ReleaseSteps = new ImportBucket();
            Tasks = new ImportBucket();
        }

        /// <summary>
        /// The setters are private, so importers can add mappings to a bucket but cannot swap in a
        /// new bucket.
        /// </summary>
        public ImportBucket Feeds { get; private set; }
        public ImportBucket Environments { get; private set; }
        public ImportBucket Machines { get; private set; }
        public ImportBucket Projects { get; private set; }
        public ImportBucket Releases { get; private set; }
        public ImportBucket ProjectSteps { get; private set; }
        public ImportBucket ReleaseSteps { get; private set; }
        public ImportBucket Tasks { get; private set; }
    }
}
