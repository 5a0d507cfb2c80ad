/*
 * Checks that IIS and PowerShell are usable before setup goes on. Each check makes one call that
 * needs the component; if that call throws, it shows a warning box and exits the process.
 */
using System;
using System.Management.Automation;
using System.ServiceProcess;
using System.Windows;
using Microsoft.Web.Administration;

namespace Octopus.Tools
{
    public class PreRequisites
    {
        public static void EnsureIisIsInstalled()
        {
            try
            {
                // The result is ignored; only whether the IIS administration library can be used
                // matters, and any exception counts as IIS missing.
                ApplicationCollection.InvalidApplicationPathCharacters();
            }
            catch (Exception)
            {
                MessageBox.Show("Microsoft Internet Information Services (IIS) 7 or above does not appear to be installed on this machine. Please install IIS and then re-run this setup tool.", "Octopus", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                // Exits the whole process with code 0, not just this method.
                Environment.Exit(0);
                return;
            }
        }

        public static void EnsurePowerShellIsInstalled()
        {
            try
            {
                // The new instance is discarded; only whether creating it throws matters.
                PowerShell.Create();
            }
            catch (Exception)
            {
                MessageBox.Show("Windows PowerShell 2.0 does not appear to be installed on this machine. Please install Windows PowerShell and then re-run this setup tool.", "Octopus", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                Environment.Exit(0);
                return;
            }
        }
    }
}
