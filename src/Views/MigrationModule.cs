/*
 * Autofac module that registers the migration tool's views, view models and database helpers and
 * builds the shell window with its Configuration and Migrate tabs.
 */
namespace Octopus.Tools.Views
{
    using Migration.Sql;
    using Autofac;
    using MigrationTabs;
    using Shell;

    public class MigrationModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);

            // A single MigrationSetupViewModel instance is shared by every component that resolves
            // it from this container.
            builder.RegisterType<MigrationSetupViewModel>().SingleInstance();
            builder.RegisterType<MigrationSetupTab>();
            builder.RegisterType<MigrateTab>();
            // Registered both as the concrete type and as every implemented interface, so either
            // can be resolved.
            builder.RegisterType<DatabaseTester>().AsSelf().AsImplementedInterfaces();
            builder.RegisterType<DatabaseInstaller>().AsSelf().AsImplementedInterfaces();

            builder.RegisterType<ShellViewModel>();
            // The shell is built by a factory, which adds the Configuration tab before the Migrate
            // tab.
            builder.Register(CreateShell).As<ShellView>();
        }

        static ShellView CreateShell(IComponentContext container)
        {
            var viewModel = container.Resolve<ShellViewModel>();
            var shell = new ShellView("Octopus Beta Migration Tool", viewModel);
            shell.AddTab("Configuration", container.Resolve<MigrationSetupTab>());
            shell.AddTab("Migrate", container.Resolve<MigrateTab>());

            return shell;
        }
    }
}
