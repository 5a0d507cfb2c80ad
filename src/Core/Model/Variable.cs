namespace Octopus.Core.Model
{
    /// <summary>
    /// A named value, optionally scoped to an environment, a machine or a step.
    /// </summary>
    public class Variable
    {
        public Variable(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; set; }
        public string Value { get; set; }
        public string EnvironmentId { get; set; }
        public MachineReference Machine { get; set; }
        public string StepId { get; set; }
    }
}
