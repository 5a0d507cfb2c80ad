/*
 * Runs the registered importers in the order they were added, all sharing one ImportContext so
 * later importers see the mappings of earlier ones. Each importer saves its own session. When one
 * importer throws, the exception is logged and rethrown, later importers do not run, and the work
 * already saved stays in the store.
 */
using System;
using System.Collections.Generic;
using log4net;

namespace Octopus.Tools.Migration
{
    public class Migrator
    {
        readonly ILog activityLog;
        /// <summary>
        /// The order of AddImporter calls is the run order, so importers that resolve references
        /// must be added after the importers that track them.
        /// </summary>
        readonly List<IImporter> importers = new List<IImporter>();

        public Migrator(ILog activityLog)
        {
            this.activityLog = activityLog;
        }

        public void AddImporter(IImporter importer)
        {
            importers.Add(importer);
        }

        public void Import()
        {
            activityLog.Info("Begin import...");

            var importContext = new ImportContext();
            foreach (IImporter importer in importers)
            {
                activityLog.Info("Run importer: " + importer.GetType().Name);
                try
                {
                    importer.Import(importContext);
                }
                catch (Exception ex)
                {
                    activityLog.Error(ex);
                    throw;
                }
            }

            activityLog.Info("Import complete!");
        }
    }
}
