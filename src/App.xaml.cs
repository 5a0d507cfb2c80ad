/*
 * Owns the Autofac container for the whole run: OnStartup builds it and resolves the wizard window
 * from it, and OnExit disposes it, which also disposes the disposable components it created, such
 * as the document store.
 */
using System.Windows;
using Autofac;
using log4net;
using Octopus.Shared.Configuration;
using Octopus.Shared.Diagnostics;
using Octopus.Tools.Views;
using Octopus.Tools.Views.Shell;
using Raven.Client;

namespace Octopus.Tools
{
    /// <summary>
    /// Builds the container from MigrationModule and what its classes need besides, then shows
    /// the wizard.
    /// </summary>
    public partial class App
    {
        IContainer container;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            var builder = new ContainerBuilder();
            builder.RegisterModule<MigrationModule>();
            builder.RegisterType<WindowsRegistry>().As<IWindowsRegistry>();
            builder.RegisterInstance(Logger.Default).As<ILog>();
            // SingleInstance gives every session in the run the one store, so documents saved by
            // one importer can be read by the next.
            builder.Register(c => new DocumentStore()).As<IDocumentStore>().SingleInstance();
            container = builder.Build();

            container.Resolve<ShellView>().Show();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            container.Dispose();
            base.OnExit(e);
        }
    }
}
