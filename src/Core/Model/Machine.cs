using System;

namespace Octopus.Core.Model
{
    /// <summary>
    /// A machine inside an environment; it gets its id when created, since it is never stored
    /// as a document of its own.
    /// </summary>
    public class Machine
    {
        public Machine(string name, Uri tentacleEndpoint, string thumbprint)
        {
            Id = "machines-" + Guid.NewGuid();
            Name = name;
            TentacleEndpoint = tentacleEndpoint;
            Thumbprint = thumbprint;
        }

        public string Id { get; set; }
        public string Name { get; set; }
        public Uri TentacleEndpoint { get; set; }
        public string Thumbprint { get; set; }
    }
}
