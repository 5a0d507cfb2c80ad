namespace Octopus.Core.Model
{
    /// <summary>
    /// Points at a machine through the environment that holds it.
    /// </summary>
    public class MachineReference
    {
        public MachineReference(string environmentId, string machineId)
        {
            EnvironmentId = environmentId;
            MachineId = machineId;
        }

        public string EnvironmentId { get; set; }
        public string MachineId { get; set; }
    }
}
