using System;

namespace Octopus.Core.Model
{
    /// <summary>
    /// A step of a project or release; it gets its id when created, since it is kept inside its
    /// project or release.
    /// </summary>
    public abstract class Step
    {
        protected Step()
        {
            Id = "steps-" + Guid.NewGuid();
        }

        public string Id { get; set; }
    }
}
