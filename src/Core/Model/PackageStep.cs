/*
 * Names the NuGet package and feed that a step deploys, and its target machines as
 * environment-and-machine references, starting with none.
 */
using System.Collections.Generic;

namespace Octopus.Core.Model
{
    /// <summary>
    /// Deploys one package from a feed to the destination machines.
    /// </summary>
    public class PackageStep : Step
    {
        public PackageStep(string nuGetPackageId, string feedId)
        {
            NuGetPackageId = nuGetPackageId;
            FeedId = feedId;
            DestinationMachines = new List<MachineReference>();
        }

        public string NuGetPackageId { get; set; }
        /// <summary>
        /// The constructor leaves this unset, so a new step has no version until one is assigned.
        /// </summary>
        public string NuGetPackageVersion { get; set; }
        public string FeedId { get; set; }
        public List<MachineReference> DestinationMachines { get; private set; }
    }
}
