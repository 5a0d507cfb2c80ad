// Stand-in for IIS's sites, bindings, applications and virtual directories, kept in memory.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net;

namespace Microsoft.Web.Administration
{
    [Serializable]
    public class SiteCollection : Collection<Site>
    {
        /// <summary>
        /// A new site gets an http binding on all addresses at the port, and a root application
        /// whose root virtual directory is the physical path.
        /// </summary>
        public Site Add(string name, string physicalPath, int port)
        {
            var site = new Site { Name = name };
            site.Bindings.Add("*:" + port + ":", "http");
            // The application and its virtual directory get no path "/" and the site gets no id,
            // unlike IIS, whose Add sets all three.
            var application = new Application();
            application.VirtualDirectories.Add(new VirtualDirectory { PhysicalPath = physicalPath });
            site.Applications.Add(application);
            Add(site);
            return site;
        }
    }

    [Serializable]
    public class Site
    {
        public Site()
        {
            Bindings = new BindingCollection();
            Applications = new ApplicationCollection();
            ApplicationDefaults = new ApplicationDefaults();
        }

        public string Name { get; set; }
        public bool ServerAutoStart { get; set; }
        public BindingCollection Bindings { get; private set; }
        public ApplicationCollection Applications { get; private set; }
        public ApplicationDefaults ApplicationDefaults { get; private set; }
    }

    [Serializable]
    public class ApplicationDefaults
    {
        public string ApplicationPoolName { get; set; }
    }

    [Serializable]
    public class BindingCollection : Collection<Binding>
    {
        public Binding Add(string bindingInformation, string protocol)
        {
            var binding = new Binding { BindingInformation = bindingInformation, Protocol = protocol };
            Add(binding);
            return binding;
        }
    }

    /// <summary>
    /// An http or https binding's information reads "address:port:host", the address being "*"
    /// for all addresses.
    /// </summary>
    [Serializable]
    public class Binding
    {
        public string BindingInformation { get; set; }
        public string Protocol { get; set; }

        public bool IsIPPortHostBinding
        {
            get { return Protocol == "http" || Protocol == "https"; }
        }

        public IPEndPoint EndPoint
        {
            get
            {
                var parts = BindingInformation.Split(':');
                var address = parts[0] == "*" ? IPAddress.Any : IPAddress.Parse(parts[0]);
                return new IPEndPoint(address, int.Parse(parts[1]));
            }
        }
    }

    [Serializable]
    public class ApplicationCollection : Collection<Application>
    {
        public static char[] InvalidApplicationPathCharacters()
        {
            return new[] { '\\', '?', ';', ':', '@', '&', '=', '+', '$', ',', '|', '"', '<', '>', '*' };
        }
    }

    [Serializable]
    public class Application
    {
        public Application()
        {
            VirtualDirectories = new List<VirtualDirectory>();
        }

        public List<VirtualDirectory> VirtualDirectories { get; private set; }
    }

    [Serializable]
    public class VirtualDirectory
    {
        public string PhysicalPath { get; set; }
    }
}
