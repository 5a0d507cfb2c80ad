// Stand-in for IIS's applicationHost configuration: sections by path and location, each a set
// of attribute values kept in memory.
using System;
using System.Collections.Generic;

namespace Microsoft.Web.Administration
{
    [Serializable]
    public class Configuration
    {
        readonly Dictionary<string, ConfigurationSection> sections = new Dictionary<string, ConfigurationSection>();

        public ConfigurationSection GetSection(string sectionPath, string locationPath)
        {
            var key = sectionPath + "|" + locationPath;
            ConfigurationSection section;
            if (!sections.TryGetValue(key, out section))
            {
                section = new ConfigurationSection();
                sections[key] = section;
            }
            return section;
        }
    }

    /// <summary>
    /// An attribute never set reads false, as the authentication sections' "enabled" does.
    /// </summary>
    [Serializable]
    public class ConfigurationSection
    {
        readonly Dictionary<string, object> attributes = new Dictionary<string, object>();

        public object this[string attributeName]
        {
            get
            {
                object value;
                return attributes.TryGetValue(attributeName, out value) ? value : false;
            }
            set { attributes[attributeName] = value; }
        }
    }
}
