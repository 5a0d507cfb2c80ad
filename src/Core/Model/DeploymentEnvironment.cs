using System.Collections.Generic;

namespace Octopus.Core.Model
{
    /// <summary>
    /// An environment document; its machines are kept inside it rather than as documents of their
    /// own.
    /// </summary>
    public class DeploymentEnvironment
    {
        public DeploymentEnvironment(string name, string description)
        {
            Name = name;
            Description = description;
            Machines = new List<Machine>();
        }

        public string Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int SortOrder { get; set; }
        public List<Machine> Machines { get; private set; }
    }
}
