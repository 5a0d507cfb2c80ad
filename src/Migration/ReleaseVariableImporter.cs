/*
 * Attaches variables from source ReleaseVariable rows to release documents loaded at the start.
 * Each optional environment, machine and step scope is resolved through the mappings that earlier
 * importers recorded. The releases are edited in place and written by the single SaveChanges. The
 * release, environment, machine and release-step importers have to run first, since any missing
 * mapping throws and aborts the import.
 */
using System;
using System.Linq;
using Octopus.Core.Model;
using Raven.Client;

namespace Octopus.Tools.Migration
{
    public class ReleaseVariableImporter : IImporter
    {
        readonly ISourceDataProvider sourceDataProvider;
        readonly Func<IDocumentSession> sessionFactory;

        public ReleaseVariableImporter(ISourceDataProvider sourceDataProvider, Func<IDocumentSession> sessionFactory)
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

                sourceDataProvider.Read("ReleaseVariable", reader =>
                {
                    while (reader.Read())
                    {
                        var name = reader.Get<string>("Name");
                        var value = reader.Get<string>("Value");
                        var releaseId = reader.Get<int>("Release_Id");
                        // These three foreign keys are nullable. A null leaves that scope unset,
                        // while any non-null value must have a mapping.
                        var environmentId = reader.Get<int?>("Environment_Id");
                        var machineId = reader.Get<int?>("Machine_Id");
                        var stepId = reader.Get<int?>("ReleaseStep_Id");

                        var releaseRef = context.Releases.GetImportedDocument(releaseId);

                        // A null value becomes an empty string; the name is passed on as read.
                        var variable = new Variable(name, value ?? string.Empty);

                        if (environmentId != null)
                        {
                            variable.EnvironmentId = context.Environments.GetImportedDocument(environmentId.Value);
                        }

                        if (machineId != null)
                        {
                            var machineRef = context.Machines.GetImportedDocument(machineId.Value);
                            // The machine's environment comes from the first loaded environment
                            // whose Machines contain the machine id, not from Environment_Id.
                            // First throws if no environment contains it.
                            variable.Machine = new MachineReference(
                                environments.First(e => e.Machines.Any(m => m.Id == machineRef)).Id,
                                machineRef);
                        }

                        if (stepId != null)
                        {
                            variable.StepId = context.ReleaseSteps.GetImportedDocument(stepId.Value);
                        }

                        // The release is looked up only after the variable is fully built, so a
                        // failing scope lookup throws before any release is changed.
                        var release = releases.First(p => p.Id == releaseRef);
                        release.Variables.Add(variable);
                    }
                });

                session.SaveChanges();
            }
        }
    }
}
