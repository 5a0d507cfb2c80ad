/*
 * Builds package steps for releases from source ReleaseStep rows, then adds destination machines
 * from ReleaseStepMachine rows, and finally reorders the steps of each affected release by their
 * source execution order. Steps are added to release documents loaded at the start, so the session
 * saves them as part of those releases at SaveChanges. The two reads must run in this order
 * because the machine rows look steps up through context.ReleaseSteps, which the first read fills.
 * Feeds, releases and machines must already have been mapped by earlier importers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Octopus.Core.Model;
using Raven.Client;

namespace Octopus.Tools.Migration
{
    public class ReleaseStepImporter : IImporter
    {
        readonly ISourceDataProvider sourceDataProvider;
        readonly Func<IDocumentSession> sessionFactory;

        public ReleaseStepImporter(ISourceDataProvider sourceDataProvider, Func<IDocumentSession> sessionFactory)
        {
            this.sourceDataProvider = sourceDataProvider;
            this.sessionFactory = sessionFactory;
        }

        public void Import(ImportContext context)
        {
            using (var session = sessionFactory())
            {
                var releases = session.Query<Release>().WaitForAges().Take(int.MaxValue).ToList();
                var environments = session.Query<DeploymentEnvironment>().WaitForAges().Take(int.MaxValue).ToList();

                // Records each new step's ExecutionOrder, keyed by the step object, for sorting
                // after all rows are read. Steps that were already on a release have no entry.
                var stepOrders = new Dictionary<Octopus.Core.Model.Step, int>();

                sourceDataProvider.Read("ReleaseStep", reader =>
                {
                    while (reader.Read())
                    {
                        var package = reader.Get<string>("NuGetPackageId");
                        var version = reader.Get<string>("NuGetPackageVersion");
                        var order = reader.Get<int>("ExecutionOrder");
                        var feedId = reader.Get<int>("Feed_Id");
                        var releaseId = reader.Get<int>("Release_Id");

                        // Rows with Feed_Id 0 are skipped entirely: no step is created or tracked.
                        // A ReleaseStepMachine row pointing at such a step therefore makes
                        // GetImportedDocument throw.
                        if (feedId != 0)
                        {
                            var feedKey = context.Feeds.GetImportedDocument(feedId);

                            var step = new PackageStep(package, feedKey);
                            step.NuGetPackageVersion = version;

                            stepOrders[step] = order;

                            // Steps are appended in source row order; the execution order is
                            // applied later by SortReleaseStepsByExecutionOrder.
                            var release = releases.First(p => p.Id == context.Releases.GetImportedDocument(releaseId));
                            release.Steps.Add(step);

                            context.ReleaseSteps.TrackImportedDocument(step.Id, reader.Id);
                        }
                    }
                });

                sourceDataProvider.Read("ReleaseStepMachine", reader =>
                {
                    while (reader.Read())
                    {
                        var releaseStepId = reader.Get<int>("ReleaseStep_Id");
                        var machineId = reader.Get<int>("Machine_Id");

                        // For each machine row, every release's package steps are searched for the
                        // mapped step id, and then every environment is searched for the machine.
                        var stepKey = context.ReleaseSteps.GetImportedDocument(releaseStepId);
                        var machineKey = context.Machines.GetImportedDocument(machineId);

                        foreach (var release in releases)
                        {
                            foreach (var step in release.Steps.OfType<PackageStep>())
                            {
                                if (step.Id == stepKey)
                                {
                                    foreach (var environment in environments)
                                    {
                                        // The break stops after the first matching machine in each
                                        // environment, so each environment adds at most one
                                        // reference per row. The reference pairs the machine with
                                        // the environment it was found in.
                                        foreach (var machine in environment.Machines.Where(machine => machine.Id == machineKey))
                                        {
                                            step.DestinationMachines.Add(new MachineReference(environment.Id, machine.Id));
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                });

                SortReleaseStepsByExecutionOrder(releases, stepOrders);

                session.SaveChanges();
            }
        }

        /// <summary>
        /// Only releases holding at least one step from stepOrders are rebuilt. Steps without an
        /// order sort last through int.MaxValue, and OrderBy is stable, so equal keys keep their
        /// current order. For example, steps with orders 3, none and 1 end up as 1, 3, none.
        /// </summary>
        static void SortReleaseStepsByExecutionOrder(IEnumerable<Release> releases, Dictionary<Octopus.Core.Model.Step, int> stepOrders)
        {
            foreach (var release in releases)
            {
                if (release.Steps.Any(stepOrders.ContainsKey))
                {
                    var orderedSteps =
                        release.Steps.OrderBy(s => stepOrders.ContainsKey(s) ? stepOrders[s] : int.MaxValue).
                            ToList();

                    // The list is cleared and refilled rather than replaced, so the release keeps
                    // the same Steps collection.
                    release.Steps.Clear();

                    foreach (var step in orderedSteps)
                    {
                        release.Steps.Add(step);
                    }
                }
            }
        }
    }
}
