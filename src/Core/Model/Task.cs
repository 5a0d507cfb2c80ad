/*
 * Records one task's timing and outcome; QueueTime comes from the constructor, while the nullable
 * times, State, ErrorMessage and ProcessorId are filled in later.
 */
using System;

namespace Octopus.Core.Model
{
    /// <summary>
    /// A queued or run task; its output is kept as an attachment under LogFileAttachmentKey.
    /// </summary>
    public class Task
    {
        public Task(string name, string description, string arguments, DateTime queueTime)
        {
            Name = name;
            Description = description;
            Arguments = arguments;
            QueueTime = queueTime;
        }

        public string Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Arguments { get; set; }
        public DateTime QueueTime { get; set; }
        public DateTime? LastUpdatedTime { get; set; }
        public DateTime? CompletedTime { get; set; }
        /// <summary>
        /// A new task reads Queued, the enum's first value, until State is set.
        /// </summary>
        public TaskState State { get; set; }
        public string ErrorMessage { get; set; }
        public Guid ProcessorId { get; set; }

        public string LogFileAttachmentKey
        {
            // Derived from Id, so it only means something once Id is set: Id "tasks/3" gives
            // "tasks/3/log", and a null Id gives "/log".
            get { return Id + "/log"; }
        }
    }
}
