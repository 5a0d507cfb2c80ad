/*
 * A release document for one version of a project, holding its own lists of steps and variables,
 * which the constructor starts empty and which callers can only add to.
 */
using System;
using System.Collections.Generic;

namespace Octopus.Core.Model
{
    public class Release
    {
        public Release(string version, string releaseNotes, string projectId)
        {
            Version = version;
            ReleaseNotes = releaseNotes;
            ProjectId = projectId;
            Steps = new List<Step>();
            Variables = new List<Variable>();
        }

        public string Id { get; set; }
        public string Version { get; set; }
        public string ReleaseNotes { get; set; }
        public string ProjectId { get; set; }
        /// <summary>
        /// The constructor leaves this at DateTime.MinValue until it is set.
        /// </summary>
        public DateTime Assembled { get; set; }
        public List<Step> Steps { get; private set; }
        public List<Variable> Variables { get; private set; }
    }
}
