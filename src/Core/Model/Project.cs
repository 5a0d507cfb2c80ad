/*
 * A project document whose steps and variables are kept inside it; the constructor starts both
 * lists empty, and their setters are private, so callers add to them rather than replace them.
 */
using System.Collections.Generic;

namespace Octopus.Core.Model
{
    public class Project
    {
        public Project(string name, string description)
        {
            Name = name;
            Description = description;
            Steps = new List<Step>();
            Variables = new List<Variable>();
        }

        public string Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Slug { get; set; }
        public List<Step> Steps { get; private set; }
        public List<Variable> Variables { get; private set; }
    }
}
