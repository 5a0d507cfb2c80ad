/*
 * Imports rows from the source "Variable" table as variables on already-imported projects, mapping
 * each source foreign key through the ImportContext maps. Projects, environments, machines and
 * steps must have been imported first, since every reference is looked up there. All projects and
 * environments are loaded into one session, changed in memory and saved with a single SaveChanges.
 */
namespace Octopus.Tools.Migration
{
    using System;
    using System.Linq;
    using Core.Model;
    using Raven.Client;
    using Octopus.Core;

    public class VariableImporter : IImporter
    {
        readonly ISourceDataProvider sourceDataProvider;
        readonly Func<IDocumentSession> sessionFactory;

        public VariableImporter(ISourceDataProvider sourceDataProvider, Func<IDocumentSession> sessionFactory)
        {
            this.sourceDataProvider = sourceDataProvider;
            this.sessionFactory = sessionFactory;
        }

        public void Import(ImportContext context)
        {
            using (var session = sessionFactory())
            {
                var projects = session.Query<Project>().WaitForAges().Take(int.MaxValue).ToList();
                var environments = session.Query<DeploymentEnvironment>().WaitForAges().Take(int.MaxValue).ToList();

                sourceDataProvider.Read("Variable", reader =>
                {
                    while (reader.Read())
                    {
                        var name = reader.Get<string>("Name");
                        var value = reader.Get<string>("Value");
                        var projectId = reader.Get<int>("Project_Id");
                        // These nullable reads return null for DBNull, so a missing environment,
                        // machine or step leaves that part of the variable's scope unset.
                        var environmentId = reader.Get<int?>("Environment_Id");
                        var machineId = reader.Get<int?>("Machine_Id");
                        var stepId = reader.Get<int?>("Step_Id");

                        var projectRef = context.Projects.GetImportedDocument(projectId);
                        // A null value is stored as an empty string.
                        var variable = new Variable(name, value ?? string.Empty);
                        if (environmentId != null)
                            variable.EnvironmentId = context.Environments.GetImportedDocument(environmentId.Value);
                        if (machineId != null)
                        {
                            var machineRef = context.Machines.GetImportedDocument(machineId.Value);
                            // The machine's environment is found by searching the loaded
                            // environments for the first one that contains the mapped machine id;
                            // First throws if none does.
                            variable.Machine = new MachineReference(
                                environments.First(e => e.Machines.Any(m => m.Id == machineRef)).Id,
                                machineRef);
                        }

                        if (stepId != null)
                            variable.StepId = context.ProjectSteps.GetImportedDocument(stepId.Value);

                        // First throws if the mapped project was not among the loaded projects.
                        var project = projects.First(p => p.Id == projectRef);
                        project.Variables.Add(variable);
                    }
                });

                session.SaveChanges();
            }
        }
    }
}
