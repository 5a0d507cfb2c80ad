/*
 * Imports rows from the source "Step" and "StepMachine" tables as package steps on
 * already-imported projects. In one session it loads all projects and environments, creates a
 * PackageStep for each Step row, adds it to its project and records the old-to-new id mapping in
 * context.ProjectSteps. The second pass uses that mapping and context.Machines to attach
 * destination machines, so feeds, projects and machines must have been imported first. Steps are
 * then reordered by their source ExecutionOrder and everything is saved with one SaveChanges.
 */
namespace Octopus.Tools.Migration
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Core.Model;
    using Raven.Client;
    using Octopus.Core;

    public class StepImporter : IImporter
    {
        readonly ISourceDataProvider sourceDataProvider;
        readonly Func<IDocumentSession> sessionFactory;

        public StepImporter(ISourceDataProvider sourceDataProvider, Func<IDocumentSession> sessionFactory)
        {
            this.sourceDataProvider = sourceDataProvider;
            this.sessionFactory = sessionFactory;
        }

        public void Import(ImportContext context)
        {
            using (var session = sessionFactory())
            {
                // Take(int.MaxValue) sets no limit on the number of results; both lists are
                // changed in memory and saved at the end.
                var projects = session.Query<Project>().WaitForAges().Take(int.MaxValue).ToList();
                var environments = session.Query<DeploymentEnvironment>().WaitForAges().Take(int.MaxValue).ToList();

                // Holds each imported step's source ExecutionOrder for the final sort.
                var stepOrders = new Dictionary<Step, int>();

                sourceDataProvider.Read("Step", reader =>
                {
                    while (reader.Read())
                    {
                        var nugetPackageId = reader.Get<string>("NuGetPackageId");
                        var executionOrder = reader.Get<int>("ExecutionOrder");
                        var feedId = reader.Get<int>("Feed_Id");
                        var projectId = reader.Get<int>("Project_Id");

                        var feedRef = context.Feeds.GetImportedDocument(feedId);
                        var packageStep = new PackageStep(nugetPackageId, feedRef);
                        stepOrders[packageStep] = executionOrder;

                        string projectRef = context.Projects.GetImportedDocument(projectId);
                        // First throws if the mapped project was not among the loaded projects.
                        Project project = projects.First(p => p.Id == projectRef);
                        project.Steps.Add(packageStep);

                        // Maps the source step id (reader.Id) to the new step id, which the
                        // StepMachine pass and the variable import look up.
                        context.ProjectSteps.TrackImportedDocument(packageStep.Id, reader.Id);
                    }
                });

                sourceDataProvider.Read("StepMachine", reader =>
                {
                    while (reader.Read())
                    {
                        var stepId = reader.Get<int>("Step_Id");
                        var machineId = reader.Get<int>("Machine_Id");

                        string stepRef = context.ProjectSteps.GetImportedDocument(stepId);
                        string machineRef = context.Machines.GetImportedDocument(machineId);

                        // Every package step of every project is scanned for the mapped id; for
                        // each environment, the break adds at most one reference, built from that
                        // environment's id and the first machine with the matching id.
                        foreach (var project in projects)
                        {
                            foreach (var step in project.Steps.OfType<PackageStep>())
                            {
                                if (step.Id != stepRef)
                                    continue;

                                foreach (var environment in environments)
                                {
                                    foreach (var machine in environment.Machines.Where(machine => machine.Id == machineRef))
                                    {
                                        step.DestinationMachines.Add(new MachineReference(environment.Id, machine.Id));
                                        break;
                                    }
                                }
                            }
                        }
                    }
                });

                // Sorting runs after both passes so it sees every step imported here.
                SortProjectStepsByExecutionOrder(projects, stepOrders);

                session.SaveChanges();
            }
        }

        /// <summary>
        /// Only projects holding at least one imported step are rebuilt; steps without a recorded
        /// order sort as Int32.MaxValue, so with orders 3 and 1 plus one such step the result is 1,
        /// 3, then that step, and OrderBy keeps ties in their original order.
        /// </summary>
        static void SortProjectStepsByExecutionOrder(IEnumerable<Project> projects, Dictionary<Step, int> stepOrders)
        {
            foreach (var project in projects)
            {
                if(project.Steps.Any(stepOrders.ContainsKey))
                {
                    var orderedSteps = project.Steps.OrderBy(s => stepOrders.ContainsKey(s) ? stepOrders[s] : Int32.MaxValue).ToList();
                    // The existing Steps collection is cleared and refilled rather than replaced.
                    project.Steps.Clear();
                    foreach (var orderedStep in orderedSteps)
                    {
                        project.Steps.Add(orderedStep);
                    }
                }
            }
        }
    }
}
