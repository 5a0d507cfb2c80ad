/*
 * Holds one deployment as a plain document; the constructor fills only the release, project and
 * environment ids and the name, and Id, Created, TaskId and the rest are set afterwards or keep
 * their defaults.
 */
using System;
using System.Collections.Generic;

namespace Octopus.Core.Model
{
    /// <summary>
    /// A release deployed to an environment, run by a task.
    /// </summary>
    public class Deployment
    {
        public Deployment(string releaseId, string projectId, string environmentId, string name)
        {
            ReleaseId = releaseId;
            ProjectId = projectId;
            EnvironmentId = environmentId;
            Name = name;
        }

        public string Id { get; set; }
        public string ReleaseId { get; set; }
        public string ProjectId { get; set; }
        public string EnvironmentId { get; set; }
        public string Name { get; set; }
        public string Comments { get; set; }
        public DateTime Created { get; set; }
        public string TaskId { get; set; }
        /// <summary>
        /// The constructor does not create this list, so it stays null until assigned.
        /// </summary>
        public List<string> SkipSteps { get; set; }
        public bool ForceRedeployment { get; set; }
    }
}
