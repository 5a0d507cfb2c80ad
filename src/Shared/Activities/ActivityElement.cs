using System.Collections.Generic;
using System.Xml.Serialization;
using Octopus.Core.Model;

namespace Octopus.Shared.Activities
{
    /// <summary>
    /// One activity of a task's output and the activities under it, as XML.
    /// </summary>
    public class ActivityElement
    {
        public ActivityElement()
        {
            Children = new List<ActivityElement>();
        }

        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public TaskState Status { get; set; }

        [XmlElement("ActivityElement")]
        public List<ActivityElement> Children { get; set; }
    }
}
