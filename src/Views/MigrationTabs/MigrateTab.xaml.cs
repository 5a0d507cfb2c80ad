/*
 * Wizard tab that runs the whole migration in the background and streams its log into a text box.
 * The constructor binds the tab to the view model and loads the connection string. Clicking start
 * locks the button, then a thread-pool worker opens the document store, runs the installer when it
 * reports an install is needed, and runs a Migrator holding one importer per kind of data. Log
 * output reaches the text box through OutputLogScope, which moves each append onto the UI thread.
 * When the worker ends, the UI thread enables Next after success, or re-enables start otherwise.
 */
using System;
using System.ComponentModel;
using System.Windows;
using Octopus.Shared.Diagnostics;
using Octopus.Tools.Migration;
using Octopus.Tools.Migration.Sql;
using Octopus.Tools.Views.Shell;
using Raven.Client;

namespace Octopus.Tools.Views.MigrationTabs
{
    public partial class MigrateTab : ITab
    {
        /// <summary>
        /// Defaults to false, so Next stays blocked until an import run finishes without error.
        /// </summary>
        public static readonly DependencyProperty IsNextEnabledProperty = DependencyProperty.Register(
            "IsNextEnabled", typeof (bool), typeof (MigrateTab), new PropertyMetadata(false));

        private readonly MigrationSetupViewModel viewModel;
        /// <summary>
        /// Invoked once per run on the worker thread, and any exception it throws is reported as a
        /// connection failure.
        /// </summary>
        private readonly Func<IDocumentStore> storeFactory;
        private readonly IDatabaseInstaller databaseInstaller;

        public MigrateTab(MigrationSetupViewModel viewModel, Func<IDocumentStore> storeFactory, IDatabaseInstaller databaseInstaller)
        {
            this.viewModel = viewModel;
            this.storeFactory = storeFactory;
            this.databaseInstaller = databaseInstaller;
            InitializeComponent();
            DataContext = viewModel;
            // Load replaces ConnectionString with the registry value, so the worker reads whatever
            // the binding holds when start is clicked.
            viewModel.Load();
        }

        public bool IsNextEnabled
        {
            get { return (bool) GetValue(IsNextEnabledProperty); }
            set { SetValue(IsNextEnabledProperty, value); }
        }

        public void OnNext(CancelEventArgs e)
        {
        }

        public void OnBack(CancelEventArgs e)
        {
        }

        void StartImportingClicked(object sender, RoutedEventArgs e)
        {
            // Disabling start stops a second concurrent run, and only the finally block re-enables
            // it, and only after a failure.
            startButton.IsEnabled = false;
            progress.Visibility = Visibility.Visible;
            outputText.Clear();
            outputText.Visibility = Visibility.Visible;

            // Built on the UI thread with its Dispatcher, so the worker can later append text
            // through it.
            var log = new OutputLogScope(Dispatcher, outputText);
            // Captured by the worker closure and read in finally, and set only after Import
            // returns, so every early return or exception leaves it false.
            var success = false;
            System.Threading.ThreadPool.QueueUserWorkItem(param =>
            {
                try
                {
                    using (LogTapper.CaptureTo(log))
                    {
                        IDocumentStore docStore;
                        try
                        {
                            // Any exception here becomes a single friendly message, and the return
                            // skips the import with success still false.
                            docStore = storeFactory();
                        }
                        catch (Exception)
                        {
                            Logger.Default.Error("Unable to connect to the Octopus database. Please ensure the Octopus windows service has been installed and is running.");
                            return;
                        }

                        var connectionString = viewModel.ConnectionString;

                        var source = new SourceDataProvider(connectionString);

                        // When Install returns false the run stops before any importer touches
                        // data, and start is re-enabled.
                        if (databaseInstaller.IsInstallRequired(connectionString))
                            if (!databaseInstaller.Install(connectionString))
                                return;

                        // Every importer shares the same source reader and gets OpenSession as a
                        // session factory, not an open session.
                        var migrator = new Migrator(Logger.Default);
                        migrator.AddImporter(new FeedImporter(source, docStore.OpenSession));
                        migrator.AddImporter(new EnvironmentImporter(source, docStore.OpenSession));
                        migrator.AddImporter(new MachineImporter(source, docStore.OpenSession));
                        migrator.AddImporter(new ProjectImporter(source, docStore.OpenSession));
                        migrator.AddImporter(new StepImporter(source, docStore.OpenSession));
                        migrator.AddImporter(new VariableImporter(source, docStore.OpenSession));
                        migrator.AddImporter(new ReleaseImporter(source, docStore.OpenSession));
                        migrator.AddImporter(new ReleaseStepImporter(source, docStore.OpenSession));
                        migrator.AddImporter(new ReleaseVariableImporter(source, docStore.OpenSession));
                        migrator.AddImporter(new TaskImporter(source, docStore.OpenSession));
                        migrator.AddImporter(new DeploymentImporter(source, docStore.OpenSession));

                        migrator.Import();
                        success = true;
                    }
                }
                catch (Exception ex)
                {
                    // Writes straight to the output scope, so the full exception text still shows
                    // in the box.
                    log.Log("Error: " + ex);
                }
                finally
                {
                    // Controls may only be changed on the UI thread, and Invoke blocks the worker
                    // until this update is done.
                    Dispatcher.Invoke(new Action(() =>
                    {
                        if (!success)
                            startButton.IsEnabled = true;
                        else
                            IsNextEnabled = true;

                        progress.Visibility = Visibility.Hidden;
                    }));
                }
            });
        }

        /// <summary>
        /// Log sink that appends each message as a line in the output box, from any thread.
        /// </summary>
        class OutputLogScope : Shared.Diagnostics.ILogScope
        {
            readonly System.Windows.Threading.Dispatcher dispatcher;
            readonly System.Windows.Controls.TextBox textBox;

            public OutputLogScope(System.Windows.Threading.Dispatcher dispatcher, System.Windows.Controls.TextBox textBox)
            {
                this.dispatcher = dispatcher;
                this.textBox = textBox;
            }

            public void Log(string text)
            {
                Action appendText = () => textBox.AppendText(text + Environment.NewLine);
                // On the UI thread the text is appended at once, and otherwise it is marshalled
                // through Invoke.
                if (dispatcher.CheckAccess())
                    appendText();
                else
                    dispatcher.Invoke(appendText);
            }

            /// <summary>
            /// The text box is owned by the tab, so closing the scope releases nothing.
            /// </summary>
            public void Close()
            {
            }
        }
    }
}
