/*
 * Adds machines from source Machine rows to the Machines lists of environment documents and maps
 * each source machine id in context.Machines. Machines are not stored separately here: they live
 * inside the environments loaded at the start, and the session saves those modified environments
 * on SaveChanges. context.Environments must already be filled, so the environment importer has to
 * run first.
 */
using System;
using System.Linq;
using Octopus.Core.Model;
using Raven.Client;

namespace Octopus.Tools.Migration
{
    public class MachineImporter : IImporter
    {
        readonly ISourceDataProvider sourceDataProvider;
        readonly Func<IDocumentSession> sessionFactory;

        public MachineImporter(ISourceDataProvider sourceDataProvider, Func<IDocumentSession> sessionFactory)
        {
            this.sourceDataProvider = sourceDataProvider;
            this.sessionFactory = sessionFactory;
        }

        public void Import(ImportContext context)
        {
            using (var session = sessionFactory())
            {
                var environments = session.Query<DeploymentEnvironment>().WaitForAges().Take(int.MaxValue).ToList();

                ReadMachines(environments, context);

                session.SaveChanges();
            }
        }

        void ReadMachines(System.Collections.Generic.IList<DeploymentEnvironment> environments, ImportContext context)
        {
            sourceDataProvider.Read("Machine", reader =>
            {
                while (reader.Read())
                {
                    var machineId = reader.Id;
                    var environmentId = reader.Get<int>("Environment_Id");
                    var name = reader.Get<string>("Name");
                    var tentacleEndpoint = reader.Get<string>("TentacleEndpoint");

                    // Both lookups throw when the row's environment was not imported or not
                    // loaded.
                    var environmentKey = context.Environments.GetImportedDocument(environmentId);
                    var environment = environments.First(e => e.Id == environmentKey);
                    // Matching is by name within the row's own environment only. A second row with
                    // the same name in that environment maps to the same machine, and its endpoint
                    // is ignored.
                    var machine = environment.Machines.FirstOrDefault(m => m.Name == name);
                    if (machine == null)
                    {
                        // new Uri throws UriFormatException when the endpoint is not an absolute
                        // URI, which aborts the whole import before SaveChanges.
                        machine = new Machine(name, new Uri(tentacleEndpoint), string.Empty);
                        environment.Machines.Add(machine);
                    }

                    // Existing and new machines are tracked alike, so every source machine id can
                    // be resolved later.
                    context.Machines.TrackImportedDocument(machine.Id, machineId);
                }
            });
        }
    }
}
