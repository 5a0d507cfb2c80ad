/*
 * Reads and writes one IIS site and one application pool, both named by WebPortalSiteName, through
 * ServerManager, and shows their state in a WPF control. On load, RefreshPortalStatus copies the
 * site's port and Windows authentication flag into the form and colours the status box red, green
 * or yellow. SaveClicked checks the port, creates or updates the pool and the site, rewrites the
 * binding and the authentication sections, and commits. It then calls RefreshPortalStatus so the
 * form shows what was stored. GetPortalPhysicalPath supplies the expected content folder, which
 * the refresh compares against and the save writes.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Web.Administration;
using Octopus.Shared;

namespace Octopus.Tools.Views.OctopusTabs
{
    public partial class WebPortalTab : UserControl
    {
        /// <summary>
        /// The site and its application pool share this name, and every lookup matches it exactly.
        /// </summary>
        const string WebPortalSiteName = "Octopus Portal";

        public WebPortalTab()
        {
            InitializeComponent();

            // Loaded can fire again when the control is re-shown, so IIS is re-read each time.
            Loaded += (sender, e) => RefreshPortalStatus();
        }

        void RefreshPortalStatus()
        {
            // These defaults stay in place when no site exists. An empty physicalPath then fails
            // the path check below.
            var portNumber = 80;
            var isConfigured = false;
            var physicalPath = string.Empty;
            var windowsAuthEnabled = false;
            var isPortalMisconfigured = false;

            using (var mgr = new ServerManager())
            {
                var site = mgr.Sites.FirstOrDefault(s => s.Name == WebPortalSiteName);

                if (site != null)
                {
                    saveButton.Content = "Update site";

                    isConfigured = true;
                    // Only the first IP/port/host binding is read. Without one, the port stays at
                    // 80.
                    var binding = site.Bindings.FirstOrDefault(b => b.IsIPPortHostBinding);
                    if (binding != null)
                    {
                        portNumber = binding.EndPoint.Port;
                    }

                    // First throws if the site has no application or the application has no
                    // virtual directory.
                    physicalPath = site.Applications.First().VirtualDirectories.First().PhysicalPath;

                    var config = mgr.GetApplicationHostConfiguration();

                    var windowsAuthSection = config.GetSection("system.webServer/security/authentication/windowsAuthentication", site.Name);
                    if (windowsAuthSection != null)
                    {
                        windowsAuthEnabled = (bool)windowsAuthSection["enabled"];
                    }
                }
            }

            // Red is the default and green replaces it when the site exists. Yellow then overrides
            // both, so a missing site still ends yellow because its empty path never matches.
            statusBox.Style = (Style)FindResource("GroupBox.Red");

            if (isConfigured)
            {
                statusBox.Style = (Style)FindResource("GroupBox.Green");

                portNumberTextBox.Text = portNumber.ToString(CultureInfo.InvariantCulture);

                var portalPath = "http://" + Environment.MachineName;
                if (portNumber != 80) portalPath += ":" + portNumber;

                portalLink.Text = portalPath;

                windowsAuth.IsChecked = windowsAuthEnabled;
                formsAuth.IsChecked = !windowsAuthEnabled;
            }

            if (!string.Equals(physicalPath, GetPortalPhysicalPath(), StringComparison.InvariantCultureIgnoreCase))
            {
                isPortalMisconfigured = true;
            }


            // This fails when the pool is missing or does not load the user profile.
            if (!IsLoadProfileEnabled())
            {
                isPortalMisconfigured = true;
            }

            if (isPortalMisconfigured)
            {
                statusBox.Style = (Style)FindResource("GroupBox.Yellow");
            }
        }

        void PortalLinkClicked(object sender, EventArgs e)
        {
            Process.Start(portalLink.Text);
        }

        void SaveClicked(object sender, EventArgs e)
        {
            using (var mgr = new ServerManager())
            {
                // Non-numeric or out-of-range text is refused here, before anything is changed.
                int port;
                if (!int.TryParse(portNumberTextBox.Text, out port) || port < 1 || port > IPEndPoint.MaxPort)
                {
                    MessageBox.Show(Window.GetWindow(this), "Please enter a port number between 1 and 65535.", "Octopus", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }

                // Bindings of the portal site itself are not counted as conflicts. The user may
                // still choose to continue.
                var portConflicts = mgr.Sites.Any(s => s.Name != WebPortalSiteName && s.Bindings.Any(b => b.IsIPPortHostBinding && b.EndPoint.Port == port));

                if (portConflicts)
                {
                    var result = MessageBox.Show(Window.GetWindow(this), string.Format("Port {0} appears to be in use by another IIS web site. If you continue, you will need to stop the existing site before Octopus can run. Continue?", port), "Octopus", MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
                    if (result == MessageBoxResult.No) return;
                }

                // Pool settings are applied on every save, so they are reset even for an existing
                // pool.
                var pool = mgr.ApplicationPools.FirstOrDefault(p => p.Name == WebPortalSiteName) ?? mgr.ApplicationPools.Add(WebPortalSiteName);
                pool.ManagedRuntimeVersion = "v4.0";
                pool.ManagedPipelineMode = ManagedPipelineMode.Integrated;
                pool.ProcessModel.IdentityType = ProcessModelIdentityType.ApplicationPoolIdentity;

                pool.AutoStart = true;
                pool.ProcessModel.LoadUserProfile = true;

                var physicalPath = GetPortalPhysicalPath();

                // The port only takes effect here for a new site. An existing site keeps its
                // bindings until the rewrite below.
                var site = mgr.Sites.FirstOrDefault(s => s.Name == WebPortalSiteName) ?? mgr.Sites.Add(WebPortalSiteName, physicalPath, port);
                site.ApplicationDefaults.ApplicationPoolName = pool.Name;
                site.ServerAutoStart = true;

                site.Applications.First().VirtualDirectories.First().PhysicalPath = physicalPath;

                var binding = site.Bindings.FirstOrDefault(b => b.IsIPPortHostBinding);

                if (binding != null)
                {
                    // Only the port field changes. For example, "*:80:" with port 8080 becomes
                    // "*:8080:" and keeps any host name.
                    var newBindingInfo = binding.BindingInformation.Replace(":" + binding.EndPoint.Port + ":", ":" + port + ":");
                    // For example, take a site bound to "*:80:" and "*:8080:" and save port 8080.
                    // The "*:8080:" binding is removed first, and then "*:80:" is rewritten to it,
                    // so no duplicate binding is left. Single throws if more than one binding
                    // matches.
                    var toDeleteExists = binding.BindingInformation != newBindingInfo && site.Bindings.Any(b => b.IsIPPortHostBinding && b.BindingInformation == newBindingInfo);
                    if (toDeleteExists)
                    {
                        site.Bindings.Remove(site.Bindings.Single(b => b.IsIPPortHostBinding && b.BindingInformation == newBindingInfo));
                    }
                    binding.BindingInformation = newBindingInfo;
                }
                else
                {
                    site.Bindings.Add("*:" + port + ":", "http");
                }

                var config = mgr.GetApplicationHostConfiguration();

                var anonAuth = config.GetSection("system.webServer/security/authentication/anonymousAuthentication", site.Name);
                if (anonAuth != null)
                {
                    // Anonymous access is the opposite of the Windows authentication choice.
                    anonAuth["enabled"] = !windowsAuth.IsChecked;
                }

                var windowsAuthSetting = config.GetSection("system.webServer/security/authentication/windowsAuthentication", site.Name);
                if (windowsAuthSetting != null)
                {
                    windowsAuthSetting["enabled"] = windowsAuth.IsChecked;
                }

                // Nothing reaches IIS before this call, so every early return above leaves the
                // configuration untouched.
                mgr.CommitChanges();
            }

            // The refresh runs after the using block and opens its own ServerManager to read the
            // committed state.
            RefreshPortalStatus();

            MessageBox.Show(Window.GetWindow(this), "The IIS website was configured successfully.", "Octopus", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        bool IsLoadProfileEnabled()
        {
            using (var mgr = new ServerManager())
            {
                var pool = mgr.ApplicationPools.FirstOrDefault(p => p.Name == WebPortalSiteName);
                return pool != null && pool.ProcessModel.LoadUserProfile;
            }
        }

        string GetPortalPhysicalPath()
        {
            // Three folders are tried in order: ..\Portal beside the assembly's folder, then two
            // locations three levels up. If none exists, the last candidate is returned anyway, so
            // the path may not exist.
            var root = Assembly.GetExecutingAssembly().FullLocalPath();
            root = Path.GetDirectoryName(root);
            var dir = Path.Combine(root, @"..\Portal");
            dir = Path.GetFullPath(dir);

            if (!Directory.Exists(dir))
            {
                dir = Path.Combine(root, @"..\..\..\Octopus.Portal");
                dir = Path.GetFullPath(dir);
            }

            if (!Directory.Exists(dir))
            {
                dir = Path.Combine(root, @"..\..\..\source\Octopus.Portal");
                dir = Path.GetFullPath(dir);
            }

            return dir;
        }
    }
}
