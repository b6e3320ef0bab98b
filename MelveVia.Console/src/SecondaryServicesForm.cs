/*
 * Shows a two-tab management window whose second tab lists the connected secondary machines and
 * offers to update the ones running an older version. Load moves the menus into a context menu and
 * wires the virtual-mode grid. It then reads the master registry entry through a lazily built
 * Autofac container and removes the secondary tab unless this machine is the master. Selecting
 * that tab starts a background loop that asks the primary migration service over gRPC for
 * connected servers every ten seconds, merges the answer into a binding list keyed by machine
 * name, and repaints the grid; leaving the tab cancels the loop. A background thread also checks
 * the online version shortly after load, and the Help menu offers the same check on demand.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Autofac;
using MelveVia.Grpc.Clients.Interfaces;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.UI;
using MelveVia.Migrate.Common.UI.Extensions;
using MelveVia.Migrate.Common.Utils;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Windows;
using MelveVia.Migrate.Migration.MigrationProcess.Service;
using MaterialSkin;
using MaterialSkin.Controls;
using Microsoft.Extensions.Configuration;
using ObbeNo.DataAccess.Repositories.Interfaces;
using ObbeNo.MigrationService.Manager.UI;

public sealed class SecondaryServicesForm : SingletonForm
{
    /// <summary>
    /// One row per secondary machine. UpdateTasksList adds rows and updates them in place,
    /// GetNotUpdatedTasks reads them, and rows are never removed.
    /// </summary>
    private readonly BindingList<ServiceInfo> _bindingListTaskData = new BindingList<ServiceInfo>();
    /// <summary>
    /// Machine names already added to the binding list, kept in step with it so the add pass checks
    /// membership without scanning rows; entries are never removed.
    /// </summary>
    private readonly HashSet<string> _existingTasksIndex = new HashSet<string>();
    /// <summary>
    /// Read in ManagerWindow_Load to decide whether the secondary tab is selected as soon as the
    /// form opens.
    /// </summary>
    private readonly MigratorCommandLineOptions _appArguments;

    /// <summary>
    /// RestartInProgress and Ok share one icon and are told apart only by their tooltip.
    /// </summary>
    private static readonly Dictionary<SecondaryServiceStatus, Icon> _statusIcons = new Dictionary<SecondaryServiceStatus, Icon>()
    {
        { SecondaryServiceStatus.SecondaryServiceStatusUpdatesPending, Resources2.LoadIconSix() },
        { SecondaryServiceStatus.SecondaryServiceStatusRestartInProgress, Resources2.LoadIconSeven() },
        { SecondaryServiceStatus.SecondaryServiceStatusConnectionLost, Resources2.LoadIconTwo() },
        { SecondaryServiceStatus.SecondaryServiceStatusOk, Resources2.LoadIconSeven() }
    };

    /// <summary>
    /// Shown in the primary column only for rows whose IsPrimaryService is true.
    /// </summary>
    private static readonly Bitmap _primaryIcon = Resources2.LoadBitmapThree();

    /// <summary>
    /// Static, so one lock is shared by every instance of this form, and at most one refresh runs
    /// at a time across all of them.
    /// </summary>
    private static object _lockForTasksBind = new object();

    /// <summary>
    /// The container is built on first use, so a missing or broken JSON file surfaces at the first
    /// Resolve. CreateContainer logs the error and rethrows.
    /// </summary>
    private readonly Lazy<Autofac.IContainer> _migratorServiceContainer = new Lazy<Autofac.IContainer>(() => CreateContainer());

    /// <summary>
    /// Controls are built first; the options are only stored here and read later in
    /// ManagerWindow_Load.
    /// </summary>
    public SecondaryServicesForm(MigratorCommandLineOptions appArguments)
    {
        this.InitializeComponent();
        this._appArguments = appArguments;
    }

    private BindingList<ServiceInfo> TasksBindingList => this._bindingListTaskData;

    /// <summary>
    /// Source for the current refresh loop. It is replaced on each selection of the secondary tab
    /// and cancelled when another tab is selected.
    /// </summary>
    private CancellationTokenSource _updateMigrationTasksCts;

    /// <summary>
    /// Set once in Load from the registry entry; while false, the secondary tab and the
    /// configuration menu stay hidden.
    /// </summary>
    private bool _isMasterEndpoint = false;

    /// <summary>
    /// Set in Load; GetNotUpdatedTasks compares every row's version against it to choose the rows
    /// offered for update.
    /// </summary>
    private Version _currentVersion;

    private System.ComponentModel.IContainer components;
    private MenuStrip menuStrip;
    private ToolStripMenuItem menuItemMigrations;
    private ToolStripMenuItem menuItemExit;
    private ToolStripMenuItem menuItemServices;
    private ToolStripMenuItem menuItemRefreshEventLog;
    private ToolStripMenuItem menuItemHelp;
    private ToolStripMenuItem menuItemAbout;
    private ToolStripMenuItem menuItemCheckUpdates;
    private ToolStripMenuItem menuItemConfiguration;
    private ServiceControl masterDataManagerService;
    private Panel panelServiceControl;
    private PictureBox pictureBoxMenu;
    private ContextMenuStrip contextMenuStrip;
    private MaterialTabControl materialTabControl1;
    private TabPage tabServices;
    private TabPage tabSecondaryMachines;
    private DataGridView dataGridViewSecondaryServices;
    private Button runSecondaryInstancesUpdateButton;
    private MaterialTabSelector materialTabSelector1;
    private DataGridViewImageColumn MachineStatusImageColumn;
    private DataGridViewTextBoxColumn TextColumn1;
    private DataGridViewImageColumn PrimaryServiceImageColumn;
    private DataGridViewTextBoxColumn TextColumn2;
    private DataGridViewTextBoxColumn TextColumn3;
    private DataGridViewTextBoxColumn TextColumn4;
    private DataGridViewTextBoxColumn TextColumn5;
    private DataGridViewLinkColumn RemoteDesktopLinkColumn;
    private DataGridViewLinkColumn LogExportLinkColumn;

    private void ManagerWindow_Load(object sender, EventArgs e)
    {
        try
        {
            _logger.Trace("ManagerWindow_Load run.");
            this._currentVersion = VersionHelper.GetAppVersion();

            // A ToolStripItem belongs to one strip at a time, so these adds move the three top
            // menus off the hidden menuStrip into the context menu that the picture box opens.
            this.contextMenuStrip.Items.Add(this.menuItemMigrations);
            this.contextMenuStrip.Items.Add(this.menuItemServices);
            this.contextMenuStrip.Items.Add(this.menuItemHelp);

            // CellValueNeeded goes to CellValueChanged despite that handler's name; it fills the
            // four unbound columns, which have no DataPropertyName.
            this.dataGridViewSecondaryServices.CellValueNeeded += this.CellValueChanged;
            this.dataGridViewSecondaryServices.CellContentClick += this.CellContentClicked;

            this.dataGridViewSecondaryServices.AutoGenerateColumns = false;
            // The grid runs in VirtualMode. Columns without a DataPropertyName get their values
            // from CellValueNeeded, wired above.
            this.dataGridViewSecondaryServices.DataSource = this.TasksBindingList;

            this.dataGridViewSecondaryServices.DoubleBuffered(true);

            ((DataGridViewImageColumn)this.dataGridViewSecondaryServices.Columns[StringResolver.GetString(232540464)]).DefaultCellStyle.NullValue = null;

            this.Text = $"{VersionHelper.GetCloudMigratorVersionName()}{StringResolver.GetString(232540427)}";

            this.masterDataManagerService.Init(StringResolver.GetString(232540897), true);
            // The parameterless overload runs the automatic check with manualCheck false.
            // IsBackground lets the process end without waiting for the web request.
            new Thread(CheckForNewVersion) { Name = StringResolver.GetString(232540868), IsBackground = true }.Start();

            _logger.Trace($"Started backgroud thread to run background tasks...");
            // The first Resolve here builds the container, so a configuration error surfaces at
            // this point and goes to the catch below.
            var masterRegistryEntry = this._migratorServiceContainer.Value.Resolve<IMasterRegistryRepository>().Get();

            if (masterRegistryEntry != null && !string.IsNullOrEmpty(masterRegistryEntry.MasterEndpoint))
            {
                // This machine counts as the master only when the registry entry names it,
                // compared without regard to case. With no entry, or an empty endpoint, it stays
                // false.
                this._isMasterEndpoint = string.Compare(masterRegistryEntry.MasterEndpoint, Environment.MachineName, StringComparison.InvariantCultureIgnoreCase) == 0;
            }

            // The null-conditional keeps the log call working when the registry returned no entry.
            _logger.Trace("ManagerWindow variables: {System.Environment.MachineName}, {masterRegistryEntry.MasterEndpoint}, {this._isMasterEndpoint}", System.Environment.MachineName, masterRegistryEntry?.MasterEndpoint, this._isMasterEndpoint);

            if (!this._isMasterEndpoint)
            {
                // With the tab removed it can never be selected, so the ten-second refresh loop
                // never starts on a non-master machine.
                this.materialTabControl1.TabPages.Remove(this.tabSecondaryMachines);
                // The configuration menu is offered only on the master machine.
                this.menuItemConfiguration.Visible = false;
            }

            _logger.Trace("ManagerWindow web views init completed.");

            // Changing SelectedIndex from the first tab raises SelectedIndexChanged, so the
            // refresh loop starts straight away without a click.
            if (this._appArguments.ShowRemoteConnectionTab && this._isMasterEndpoint)
            {
                this.materialTabControl1.SelectedIndex = this.materialTabControl1.TabPages.IndexOf(this.tabSecondaryMachines);
            }
        }
        catch (Exception ex)
        {
            // Any step that throws ends Load here; the steps after it do not run, and the error is
            // logged and shown.
            _logger.Error(ex, "Error loading Manager Window.");
            this.ThreadSafeShowMessageBox(StringResolver.GetString(232541136) + ex.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    /// <summary>
    /// Wired to the Exit item of the first menu.
    /// </summary>
    private void ManagerWindow_OnClosed(object sender, EventArgs e)
    {
        // Exit ends the whole process, background threads included, rather than just closing this
        // form.
        System.Environment.Exit(0);
    }

    /// <summary>
    /// UseShellExecute lets the shell resolve the target by name. A failure to start only shows a
    /// message.
    /// </summary>
    private void OpenMigratorConfiguration(object sender, EventArgs e)
    {
        try
        {
            var process = new Process();

            process.StartInfo.UseShellExecute = true;
            process.StartInfo.FileName = StringResolver.GetString(232541071);

            process.Start();
        }
        catch (Exception ex)
        {
            this.ThreadSafeShowMessageBox("Could not start migrator configuration window." + Environment.NewLine + ex.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    /// <summary>
    /// Thread entry for the automatic check started in Load.
    /// </summary>
    private void CheckForNewVersion()
    {
        this.CheckForNewVersion(manualCheck: false);
    }

    private void CheckForNewVersion(bool manualCheck)
    {
        try
        {
            if (!manualCheck)
            {
                // Join on the current thread works as a four-second sleep. It holds back only the
                // automatic check at startup, never a manual one.
                Thread.CurrentThread.Join(4000);
            }

            // The helper gets the shared configuration data; the response text is expected to be a
            // version string such as "2.3.0".
            string responseText = new WebRequestHelper(MelveVia.Migrate.Common.UI.ConfigurationProvider.Data).MakeGetRequest(StringResolver.GetString(232540941));

            var currentVersion = VersionHelper.GetAppVersion();

            if (!string.IsNullOrEmpty(responseText))
            {
                // A malformed response makes the Version constructor throw. For an automatic check
                // the catch below swallows this without a message.
                var version = new Version(responseText);

                // A manual check always opens the dialog, even when the online version is not
                // newer. That is why ShowUpdateDialog handles the equal and older cases too.
                if (manualCheck || (version > currentVersion))
                {
                    // Invoke runs the dialog on the UI thread and blocks this background thread
                    // until the dialog closes. When the manual check runs from the menu it is
                    // already on the UI thread, and Invoke then calls the delegate directly.
                    this.Invoke(new Action(() => this.ShowUpdateDialog(currentVersion, version)));
                }
            }
            else
            {
                // An empty response is turned into an exception so that a manual check reports it
                // through the catch below.
                throw new Exception(StringResolver.GetString(232541399));
            }
        }
        catch (Exception ex)
        {
            // Automatic checks fail without a message; only a manual check shows the error.
            if (manualCheck)
            {
                this.ThreadSafeShowMessageBox("Unable to verify if new version of ZenroVo is available. Contact support if the problem persists. ERROR: " + ex.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }

    protected void ShowUpdateDialog(Version currentVersion, Version newVersion)
    {
        try
        {
            // Waits in 50 ms steps until the window handle exists before the dialog is shown with
            // this form as its owner.
            while (!this.IsHandleCreated)
            {
                Thread.CurrentThread.Join(50);
            }

            var updateForm = new UpdateForm(newVersion.ToString());
            updateForm.CurrentVersion = currentVersion.ToString();
            updateForm.NewVersion = newVersion.ToString();
            // AutoCheck is the inverse of the stored flag. A Cancel below stores false, so the box
            // shows as checked the next time.
            updateForm.AutoCheck = !RegistryHelper.GetCheckUpdatesFlag();

            // Three outcomes: equal versions get a success banner, a newer online version gets an
            // error banner, and an older online version gets a success banner with its own text.
            // For example current 2.1 and online 2.3 take the second branch.
            if (currentVersion == newVersion)
            {
                updateForm.LabelStatus.BackColor = MaterialSkinManager.BANNER_SUCCESS;
                updateForm.LabelStatus.ForeColor = Color.White;
                updateForm.LabelStatus.Text = String.Format(StringResolver.GetString(232541291), VersionHelper.GetCloudMigratorVersionName());
            }
            else if (currentVersion < newVersion)
            {
                updateForm.LabelStatus.BackColor = MaterialSkinManager.BANNER_ERROR;
                updateForm.LabelStatus.ForeColor = Color.White;
                updateForm.LabelStatus.Text = String.Format(StringResolver.GetString(232541279), VersionHelper.GetCloudMigratorVersionName());
            }
            else if (currentVersion > newVersion)
            {
                updateForm.LabelStatus.BackColor = MaterialSkinManager.BANNER_SUCCESS;
                updateForm.LabelStatus.ForeColor = Color.White;
                updateForm.LabelStatus.Text = StringResolver.GetString(232541187);
            }

            updateForm.StartPosition = FormStartPosition.CenterParent;

            // Modal, owned by this form and centred on it.
            var dialogResult = updateForm.ShowDialog(this);

            // Only Cancel stores false; every other result stores true, which the AutoCheck line
            // above then shows as unchecked next time.
            if (dialogResult == DialogResult.Cancel)
            {
                RegistryHelper.MarkCheckUpdatesFlag(false);
            }
            else
            {
                RegistryHelper.MarkCheckUpdatesFlag(true);
            }
        }
        catch (Exception ex)
        {
            this.ThreadSafeShowMessageBox(
                $"Could not display update dialog ({ex.Message}). Contact support.",
                MessageBoxButtons.OK,
                MessageBoxIcon.Error);
        }
    }

    private void PictureBoxMenu_Click(object sender, EventArgs e)
    {
        // The menu opens where the mouse is, not anchored to the picture box.
        this.contextMenuStrip.Show(Cursor.Position);
    }

    private void PictureBoxMenu_MouseEnter(object sender, EventArgs e)
    {
        // The MouseLeave handler set in InitializeComponent puts the transparent background back.
        this.pictureBoxMenu.BackColor = MaterialSkinManager.FLAT_BUTTON_BACKGROUND_HOVER_DARK;
        this.pictureBoxMenu.Refresh();
    }

    /// <summary>
    /// Runs on the refresh loop's background thread and also from the manual update button.
    /// Monitor.TryEnter does not block, so a call that arrives while another refresh is running
    /// returns at once and does nothing.
    /// </summary>
    private void UpdateTasksList()
    {
        // Only allow 1 autoupdate thread
        if (Monitor.TryEnter(_lockForTasksBind))
        {
            try
            {
                // The client and the caller are resolved again on every pass rather than held
                // between passes.
                var migratorClient = this._migratorServiceContainer.Value.Resolve<IGrpcClientsFactory>().BuildPrimaryMigrationServiceClient(false);
                var service = this._migratorServiceContainer.Value.Resolve<ISafeServiceCaller>();
                var connectedServerCallResult = service.GetConnectedServers(migratorClient, 10000);

                // A failed or null call result becomes an empty list, so every row already shown
                // is marked ConnectionLost on this pass.
                var migratorsData = connectedServerCallResult.State == ServiceCallState.Success && connectedServerCallResult.Value != null
                    ? connectedServerCallResult.Value
                    : new List<ActiveSecondaryServiceData>();

                // ToDictionary throws if two entries share a MachineName. The catch below then
                // logs it and shows a message box, and the grid is left as it was on the last
                // refresh.
                var connectedMigratorsIndex = migratorsData.ToDictionary(md => md.MachineName);

                // Update statuses
                for (int i = 0; i < this.TasksBindingList.Count; i++)
                {
                    var migratorTask = this.TasksBindingList[i];

                    // Rows are never removed. A machine missing from the response keeps its row,
                    // with only its status changed to ConnectionLost.
                    if (!connectedMigratorsIndex.ContainsKey(migratorTask.MachineName))
                    {
                        migratorTask.Status = SecondaryServiceStatus.SecondaryServiceStatusConnectionLost;
                        continue;
                    }

                    // A machine already shown and present in the response gets its time, task
                    // count, status, version and uptime replaced in place; its row object stays
                    // the same.
                    ApplyServiceData(connectedMigratorsIndex[migratorTask.MachineName], migratorTask);
                }

                // Add new tasks
                foreach (var migratorData in migratorsData)
                {
                    if (!this._existingTasksIndex.Contains(migratorData.MachineName))
                    {
                        // Null asks ApplyServiceData for a new row.
                        var taskData = ApplyServiceData(migratorData, null);

                        // The binding list is the grid's DataSource, so Add must run on the grid's
                        // thread.
                        this.CallSafeThreadAction(
                            () =>
                            {
                                this.TasksBindingList.Add(taskData);
                            },
                            this.dataGridViewSecondaryServices);

                        // Machines are tracked by name so later passes update their row in the
                        // loop above instead of adding a second row.
                        _existingTasksIndex.Add(migratorData.MachineName);
                    }
                }

                // Refresh grid
                this.Invoke(new MethodInvoker(() => this.RefreshMigrationTasksList()));

                // The button is enabled only while some row has a Version lower than this
                // application's version.
                var hasRemoteTasks = this.GetNotUpdatedTasks().Count > 0;

                // Set through the button's own thread, for the same reason as the Add above.
                this.CallSafeThreadAction(() => this.runSecondaryInstancesUpdateButton.Enabled = hasRemoteTasks, this.runSecondaryInstancesUpdateButton);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error while loading connected secondary machines.");
                // With the loop running, a lasting failure reaches this on every pass, so the
                // message repeats every ten seconds.
                this.ThreadSafeShowMessageBox("Error while loading connected secondary machines." + Environment.NewLine + ex.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                // Released only on the branch where TryEnter succeeded, since this block sits
                // inside it.
                Monitor.Exit(_lockForTasksBind);
            }
        }
    }

    /// <summary>
    /// Called once, from the Lazy field's factory.
    /// </summary>
    private static Autofac.IContainer CreateContainer()
    {
        try
        {
            // Environment variables are added after the JSON file, so a variable with the same key
            // overrides the JSON value.
            var shConfBuilder = new ConfigurationBuilder();
            shConfBuilder.AddJsonFile(StringResolver.GetString(232541513)).AddEnvironmentVariables();
            var shConfiguration = shConfBuilder.Build();
            // The module registers the components that this configuration describes.
            var shConfigurationModule = new Autofac.Configuration.ConfigurationModule(shConfiguration);

            var confBuilder = new ConfigurationBuilder();
            // The second JSON file depends on the configured database provider. Its module is
            // registered after the shared one, and Autofac by default resolves the last
            // registration of a service.
            if (ConfigurationDatabaseProvider.GetDatabaseProvider() == DatabaseProvider.TypeSqlLite)
            {
                confBuilder.AddJsonFile(StringResolver.GetString(232541498));
            }
            else
            {
                confBuilder.AddJsonFile(StringResolver.GetString(232541939));
            }

            var configurationModule = new Autofac.Configuration.ConfigurationModule(confBuilder.Build());
            var builder = new ContainerBuilder();

            // The connection string provider reads ConnectionStrings:SqlConnection from it.
            builder.RegisterInstance(shConfiguration).As<IConfiguration>();
            builder.RegisterModule(shConfigurationModule);
            builder.RegisterModule(configurationModule);

            // Both modules are registered before Build, so registrations from the
            // provider-specific file come after the shared ones.
            return builder.Build();
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "Unable to create Autofac container.");
            // Rethrown into the Lazy, which caches the exception, so every later Value access
            // throws it again rather than retrying.
            throw;
        }
    }

    private async Task ReloadMigrationProcesses()
    {
        // Each selection of the tab creates a new token source and a new loop. Leaving the tab
        // cancels only the most recent one.
        this._updateMigrationTasksCts = new CancellationTokenSource();

        // The async delegate makes StartNew return a task of a task. Awaiting it completes once
        // the loop first yields at Task.Delay, so the catch in UpdateMigrationProcesses covers
        // only the start of the loop and not its later cancellation.
        await Task.Factory.StartNew(this.RunTasksListUpdateLoop, TaskCreationOptions.LongRunning);
    }

    private async Task RunTasksListUpdateLoop()
    {
        // Both the check and the Delay read the field again on each pass, so a loop started
        // earlier follows whichever source is current when it next reaches them.
        while (!this._updateMigrationTasksCts.IsCancellationRequested)
        {
            // The refresh runs before the first wait, so the grid fills as soon as the tab is
            // selected and then every ten seconds.
            this.UpdateTasksList();
            // Cancelling makes Task.Delay throw TaskCanceledException, which ends the loop.
            await Task.Delay(10000, this._updateMigrationTasksCts.Token);
        }
    }

    /// <summary>
    /// Started from the tab change handler on a pool thread; errors are logged and shown rather
    /// than left in the task.
    /// </summary>
    private async Task UpdateMigrationProcesses()
    {
        try
        {
            await this.ReloadMigrationProcesses();
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "Error while loading existing migration processes.");
            this.ThreadSafeShowMessageBox("Error while loading existing migration processes." + Environment.NewLine + ex.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    /// <summary>
    /// Handles CellValueNeeded. Each branch matches one unbound column by the same resolved string
    /// used as that column's Name in InitializeComponent: the status image, the primary image, the
    /// log export link and the remote desktop link, in that order.
    /// </summary>
    private void CellValueChanged(object sender, DataGridViewCellValueEventArgs e)
    {
        var dataGridView = this.dataGridViewSecondaryServices;

        var column = dataGridView.Columns[e.ColumnIndex];
        // Every row comes from the binding list, so the bound item is always a ServiceInfo.
        var rowData = (ServiceInfo)dataGridView.Rows[e.RowIndex].DataBoundItem;
        var columnName = column.Name;

        if (columnName == StringResolver.GetString(232541847))
        {
            this.HandleMachineStatusImageColumnValueNeeded(e, rowData);
        }
        else if (columnName == StringResolver.GetString(232540464))
        {
            // Non-primary rows leave e.Value unset. The column's null value was set to null on
            // load, so those cells stay blank.
            if (rowData.IsPrimaryService)
            {
                e.Value = _primaryIcon;
            }
        }
        else if (columnName == StringResolver.GetString(232541848))
        {
            // Fixed link text for the log export column, the same on every row.
            e.Value = StringResolver.GetString(232541761);
        }
        else if (columnName == StringResolver.GetString(232541807))
        {
            // Fixed link text for the remote desktop column.
            e.Value = StringResolver.GetString(232541776);
        }
    }

    private void CellContentClicked(object sender, DataGridViewCellEventArgs e)
    {
        // Header clicks arrive with RowIndex -1 and have no bound item.
        if (e.RowIndex < 0)
        {
            return;
        }

        // Holds the clicked cell, not the row; only clicks on the two link columns go further.
        var rowData = this.dataGridViewSecondaryServices.Rows[e.RowIndex].Cells[e.ColumnIndex];

        if (rowData is DataGridViewLinkCell)
        {
            // Only the text after the last '@' is used, for example "svc@HOST01" gives "HOST01". A
            // name with no '@' is used whole.
            var machineName = ((ServiceInfo)this.dataGridViewSecondaryServices.Rows[e.RowIndex].DataBoundItem).MachineName.Split(new char[] { '@' }).Last();

            var columnName = this.dataGridViewSecondaryServices.Columns[e.ColumnIndex].Name;

            // The remote desktop column.
            if (columnName == StringResolver.GetString(232541807))
            {
                // Only letters, digits, '-', '.' and '_' may reach the process arguments below.
                // Any other character stops the launch with a message.
                if (machineName.Any(c => !(char.IsLetterOrDigit(c) || c == '-' || c == '.' || c == '_')))
                {
                    this.ThreadSafeShowMessageBox(string.Format(StringResolver.GetString(232541752), machineName, "Invalid machine name."), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                try
                {
                    // The program and the argument prefix come from resolved strings, and the
                    // checked machine name is appended to the prefix.
                    Process.Start(new ProcessStartInfo { FileName = StringResolver.GetString(232541730), Arguments = StringResolver.GetString(232541746) + machineName });
                }
                catch (Exception ex)
                {
                    this.ThreadSafeShowMessageBox(string.Format(StringResolver.GetString(232541752), machineName, ex.Message), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            else if (columnName == StringResolver.GetString(232541848))
            {
                // The log export column opens a modal export dialog for that machine, passing the
                // gRPC client factory from the container.
                var formSwapComponents = new LogExportForm(this._migratorServiceContainer.Value.Resolve<IGrpcClientsFactory>(), machineName);
                formSwapComponents.ShowDialog(this);
            }
        }
    }

    /// <summary>
    /// The tooltip is set while the value is supplied, so it follows the status each time the cell
    /// is painted again.
    /// </summary>
    private void HandleMachineStatusImageColumnValueNeeded(DataGridViewCellValueEventArgs e, ServiceInfo taskData)
    {
        // The dictionary indexer throws KeyNotFoundException for any status missing from
        // _statusIcons, so a new status value needs an entry there as well as a case below.
        // As a bitmap: Mono's image cell paints images only, no icons.
        e.Value = _statusIcons[taskData.Status].ToBitmap();
        var cell = this.dataGridViewSecondaryServices.Rows[e.RowIndex].Cells[e.ColumnIndex];

        if (cell != null)
        {
            switch (taskData.Status)
            {
                case SecondaryServiceStatus.SecondaryServiceStatusUpdatesPending:
                    cell.ToolTipText = StringResolver.GetString(232542186);
                    break;
                case SecondaryServiceStatus.SecondaryServiceStatusRestartInProgress:
                    cell.ToolTipText = StringResolver.GetString(232542159);
                    break;
                case SecondaryServiceStatus.SecondaryServiceStatusConnectionLost:
                    cell.ToolTipText = StringResolver.GetString(232542090);
                    break;
                case SecondaryServiceStatus.SecondaryServiceStatusOk:
                    cell.ToolTipText = StringResolver.GetString(232542060) + VersionHelper.GetCloudMigratorVersionName() + StringResolver.GetString(232542074);
                    break;
                default:
                    // Reached only for a status that has an icon in _statusIcons but no case here;
                    // for any other status the indexer above throws first.
                    throw new ArgumentException(StringResolver.GetString(232541847));
            }
        }
    }

    // Manual components update button click event.
    private void RunSecondaryInstancesUpdate(object sender, EventArgs e)
    {
        try
        {
            // On the UI thread the Invoke calls inside UpdateTasksList run directly, so the grid
            // is already up to date when the list is read below.
            this.UpdateTasksList();

            // This uses the list as refreshed just above, unless another refresh held the lock, in
            // which case that call did nothing and the previous list is used.
            var notUpdatedTasks = this.GetNotUpdatedTasks();

            if (notUpdatedTasks.Count == 0)
            {
                this.ThreadSafeShowMessageBox(StringResolver.GetString(232538343), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // The dialog gets the same container and only the rows whose version is below this
            // application's.
            var formConfirmInstancesSwap = new MainForm(this._migratorServiceContainer.Value, notUpdatedTasks);
            // Shown modal without an owner; the button handler waits until it closes.
            formConfirmInstancesSwap.ShowDialog();
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "Error during manual instance swap.");
            this.ThreadSafeShowMessageBox("Error during manual instance swap.", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    /// <summary>
    /// Copies the list first so the filter does not run over the live binding list. For example,
    /// with the application at 3.2, rows at 3.1 and 3.2 give only the 3.1 row, since 3.2 &lt; 3.2
    /// is false.
    /// </summary>
    private IList<ServiceInfo> GetNotUpdatedTasks()
    {
        // Load all tasks
        IList<ServiceInfo> tasks = this.TasksBindingList.ToList();

        // Get tasks not updated
        return tasks.Where((task) => task.Version < this._currentVersion).ToList<ServiceInfo>();
    }
    // End manual components update button click event.

    private void BaseTabControl_SelectedIndexChanged(object sender, System.EventArgs e)
    {
        if (this.materialTabControl1.SelectedTab == this.tabSecondaryMachines)
        {
            // Started off the UI thread so that selecting the tab does not wait for the first gRPC
            // call.
            Task.Factory.StartNew(this.UpdateMigrationProcesses);
        }
        else
        {
            // A failure to cancel is only logged as a warning and does not reach the user.
            try
            {
                // The null-conditional handles leaving the tab before the loop has ever been
                // started.
                this._updateMigrationTasksCts?.Cancel();
            }
            catch (Exception ex)
            {
                _logger.Warn(ex, "Could not cancel task list update thread.");
            }
        }
    }

    /// <summary>
    /// The components container holds the context menu strip, which was created with it; the other
    /// controls are children of the form and are released by base.Dispose.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && this.components != null)
        {
            this.components.Dispose();
        }

        base.Dispose(disposing);
    }

    /// <summary>
    /// Creates every control and wires all the form's handlers except the grid's two cell events,
    /// which Load adds. The grid is read-only and in VirtualMode with nine columns: the five text
    /// columns bind through DataPropertyName, and the two image and two link columns are filled by
    /// CellValueChanged. The menu items first go onto a hidden menuStrip and are moved to the
    /// context menu in Load.
    /// </summary>
    private void InitializeComponent()
    {
        this.components = new System.ComponentModel.Container();
        var alternatingRowsCellStyle = new DataGridViewCellStyle();
        var defaultCellStyle = new DataGridViewCellStyle();
        var rowsCellStyle = new DataGridViewCellStyle();
        var formattedCellStyle = new DataGridViewCellStyle();
        var resources = new ComponentResourceManager(typeof(SecondaryServicesForm));
        this.menuStrip = new MenuStrip();
        this.menuItemMigrations = new ToolStripMenuItem();
        this.menuItemExit = new ToolStripMenuItem();
        this.menuItemServices = new ToolStripMenuItem();
        this.menuItemRefreshEventLog = new ToolStripMenuItem();
        this.menuItemHelp = new ToolStripMenuItem();
        this.menuItemCheckUpdates = new ToolStripMenuItem();
        this.menuItemConfiguration = new ToolStripMenuItem();
        this.menuItemAbout = new ToolStripMenuItem();
        this.masterDataManagerService = new ServiceControl();
        this.panelServiceControl = new Panel();
        this.contextMenuStrip = new ContextMenuStrip(this.components);
        this.materialTabControl1 = new MaterialTabControl();
        this.tabServices = new TabPage();
        this.tabSecondaryMachines = new TabPage();
        this.runSecondaryInstancesUpdateButton = new Button();
        this.dataGridViewSecondaryServices = new DataGridView();
        this.MachineStatusImageColumn = new DataGridViewImageColumn();
        this.TextColumn1 = new DataGridViewTextBoxColumn();
        this.PrimaryServiceImageColumn = new DataGridViewImageColumn();
        this.TextColumn2 = new DataGridViewTextBoxColumn();
        this.TextColumn3 = new DataGridViewTextBoxColumn();
        this.TextColumn4 = new DataGridViewTextBoxColumn();
        this.TextColumn5 = new DataGridViewTextBoxColumn();
        this.RemoteDesktopLinkColumn = new DataGridViewLinkColumn();
        this.LogExportLinkColumn = new DataGridViewLinkColumn();
        this.pictureBoxMenu = new PictureBox();
        this.materialTabSelector1 = new MaterialTabSelector();
        this.menuStrip.SuspendLayout();
        this.panelServiceControl.SuspendLayout();
        this.materialTabControl1.SuspendLayout();
        this.tabServices.SuspendLayout();
        this.tabSecondaryMachines.SuspendLayout();
        ((ISupportInitialize)this.dataGridViewSecondaryServices).BeginInit();
        ((ISupportInitialize)this.pictureBoxMenu).BeginInit();
        this.SuspendLayout();

        this.menuStrip.Dock = DockStyle.None;
        this.menuStrip.ImageScalingSize = new Size(18, 18);
        this.menuStrip.Items.AddRange(new ToolStripItem[] { this.menuItemMigrations, this.menuItemServices, this.menuItemHelp });
        this.menuStrip.LayoutStyle = ToolStripLayoutStyle.VerticalStackWithOverflow;
        this.menuStrip.Location = new Point(136, 1);
        this.menuStrip.Name = StringResolver.GetString(232538268);
        this.menuStrip.Size = new Size(53, 63);
        this.menuStrip.TabIndex = 0;
        this.menuStrip.Text = StringResolver.GetString(232538216);
        this.menuStrip.Visible = false;

        this.menuItemMigrations.DropDownItems.AddRange(new ToolStripItem[] { this.menuItemExit });
        this.menuItemMigrations.Name = StringResolver.GetString(232538233);
        this.menuItemMigrations.Size = new Size(46, 19);
        this.menuItemMigrations.Text = StringResolver.GetString(232538205);

        this.menuItemExit.Name = StringResolver.GetString(232538145);
        this.menuItemExit.Size = new Size(92, 22);
        this.menuItemExit.Text = StringResolver.GetString(232538117);
        this.menuItemExit.Click += this.ManagerWindow_OnClosed;

        this.menuItemServices.DropDownItems.AddRange(new ToolStripItem[] { this.menuItemRefreshEventLog });
        this.menuItemServices.Name = StringResolver.GetString(232538121);
        this.menuItemServices.Size = new Size(46, 19);
        this.menuItemServices.Text = StringResolver.GetString(232538602);

        this.menuItemRefreshEventLog.Name = StringResolver.GetString(232538623);
        this.menuItemRefreshEventLog.Size = new Size(168, 22);
        this.menuItemRefreshEventLog.Text = StringResolver.GetString(232538534);
        this.menuItemRefreshEventLog.Click += (s, args) => this.masterDataManagerService.RefreshEventLog();

        this.menuItemHelp.DropDownItems.AddRange(new ToolStripItem[] { this.menuItemCheckUpdates, this.menuItemConfiguration, this.menuItemAbout });
        this.menuItemHelp.Name = StringResolver.GetString(232538559);
        this.menuItemHelp.Size = new Size(46, 19);
        this.menuItemHelp.Text = StringResolver.GetString(232538515);

        this.menuItemCheckUpdates.Image = Resources2.LoadBitmapOne();
        this.menuItemCheckUpdates.Name = StringResolver.GetString(232538471);
        this.menuItemCheckUpdates.Size = new Size(259, 22);
        this.menuItemCheckUpdates.Text = StringResolver.GetString(232538446);
        this.menuItemCheckUpdates.Click += (s, args) => this.CheckForNewVersion(true);

        this.menuItemConfiguration.Name = StringResolver.GetString(232538407);
        this.menuItemConfiguration.Size = new Size(259, 22);
        this.menuItemConfiguration.Text = StringResolver.GetString(232538370);
        this.menuItemConfiguration.Click += this.OpenMigratorConfiguration;

        this.menuItemAbout.Name = StringResolver.GetString(232538858);
        this.menuItemAbout.Size = new Size(259, 22);
        this.menuItemAbout.Text = StringResolver.GetString(232538831);
        this.menuItemAbout.Click += (s, args) =>
        {
            Form aboutBox = new AboutBox(string.Empty);
            aboutBox.StartPosition = FormStartPosition.CenterParent;
            aboutBox.ShowDialog(this);
        };

        this.masterDataManagerService.Dock = DockStyle.Fill;
        this.masterDataManagerService.Font = new Font(StringResolver.GetString(232538832), 9f);
        this.masterDataManagerService.Location = new Point(0, 0);
        this.masterDataManagerService.Name = StringResolver.GetString(232538787);
        this.masterDataManagerService.Size = new Size(1142, 567);
        this.masterDataManagerService.TabIndex = 1;

        this.panelServiceControl.Controls.Add(this.masterDataManagerService);
        this.panelServiceControl.Dock = DockStyle.Fill;
        this.panelServiceControl.Location = new Point(3, 3);
        this.panelServiceControl.Name = StringResolver.GetString(232538812);
        this.panelServiceControl.Size = new Size(1142, 567);
        this.panelServiceControl.TabIndex = 2;

        this.contextMenuStrip.BackColor = Color.FromArgb(255, 255, 255);
        this.contextMenuStrip.ImageScalingSize = new Size(18, 18);
        this.contextMenuStrip.Name = StringResolver.GetString(232538763);
        this.contextMenuStrip.Size = new Size(61, 4);

        this.materialTabControl1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        this.materialTabControl1.Controls.Add(this.tabServices);
        this.materialTabControl1.Controls.Add(this.tabSecondaryMachines);
        this.materialTabControl1.Depth = 0;
        this.materialTabControl1.ItemSize = new Size(100, 24);
        this.materialTabControl1.Location = new Point(2, 66);
        this.materialTabControl1.MouseState = MouseState.HOVER;
        this.materialTabControl1.Name = StringResolver.GetString(232538723);
        this.materialTabControl1.Padding = new Point(7, 3);
        this.materialTabControl1.SelectedIndex = 0;
        this.materialTabControl1.Size = new Size(1156, 605);
        this.materialTabControl1.SizeMode = TabSizeMode.FillToRight;
        this.materialTabControl1.TabIndex = 38;
        this.materialTabControl1.SelectedIndexChanged += this.BaseTabControl_SelectedIndexChanged;

        this.tabServices.BackColor = Color.FromArgb(255, 255, 255);
        this.tabServices.Controls.Add(this.panelServiceControl);
        this.tabServices.Location = new Point(4, 28);
        this.tabServices.Name = StringResolver.GetString(232538741);
        this.tabServices.Padding = new Padding(3);
        this.tabServices.Size = new Size(1148, 573);
        this.tabServices.TabIndex = 0;
        this.tabServices.Text = StringResolver.GetString(232538701);

        this.tabSecondaryMachines.BackColor = Color.FromArgb(255, 255, 255);
        this.tabSecondaryMachines.Controls.Add(this.runSecondaryInstancesUpdateButton);
        this.tabSecondaryMachines.Controls.Add(this.dataGridViewSecondaryServices);
        this.tabSecondaryMachines.Location = new Point(4, 28);
        this.tabSecondaryMachines.Name = StringResolver.GetString(232538719);
        this.tabSecondaryMachines.Padding = new Padding(3);
        this.tabSecondaryMachines.Size = new Size(1148, 573);
        this.tabSecondaryMachines.TabIndex = 1;
        this.tabSecondaryMachines.Text = StringResolver.GetString(232538674);

        this.runSecondaryInstancesUpdateButton.Enabled = false;
        this.runSecondaryInstancesUpdateButton.Location = new Point(6, 6);
        this.runSecondaryInstancesUpdateButton.Name = StringResolver.GetString(232538637);
        this.runSecondaryInstancesUpdateButton.Size = new Size(139, 23);
        this.runSecondaryInstancesUpdateButton.TabIndex = 46;
        this.runSecondaryInstancesUpdateButton.Text = StringResolver.GetString(232539109);
        this.runSecondaryInstancesUpdateButton.UseVisualStyleBackColor = true;
        this.runSecondaryInstancesUpdateButton.Click += this.RunSecondaryInstancesUpdate;

        this.dataGridViewSecondaryServices.AllowUserToAddRows = false;
        this.dataGridViewSecondaryServices.AllowUserToDeleteRows = false;
        alternatingRowsCellStyle.BackColor = Color.WhiteSmoke;
        alternatingRowsCellStyle.ForeColor = SystemColors.ControlText;
        alternatingRowsCellStyle.Padding = new Padding(0, 5, 0, 5);
        alternatingRowsCellStyle.SelectionBackColor = Color.WhiteSmoke;
        alternatingRowsCellStyle.SelectionForeColor = SystemColors.ControlText;
        alternatingRowsCellStyle.WrapMode = DataGridViewTriState.True;
        this.dataGridViewSecondaryServices.AlternatingRowsDefaultCellStyle = alternatingRowsCellStyle;
        this.dataGridViewSecondaryServices.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        this.dataGridViewSecondaryServices.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
        this.dataGridViewSecondaryServices.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;
        this.dataGridViewSecondaryServices.BackgroundColor = SystemColors.ControlLightLight;
        this.dataGridViewSecondaryServices.BorderStyle = BorderStyle.None;
        this.dataGridViewSecondaryServices.CellBorderStyle = DataGridViewCellBorderStyle.None;
        this.dataGridViewSecondaryServices.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
        this.dataGridViewSecondaryServices.Columns.AddRange(new DataGridViewColumn[]
        {
            this.MachineStatusImageColumn,
            this.TextColumn1,
            this.PrimaryServiceImageColumn,
            this.TextColumn2,
            this.TextColumn3,
            this.TextColumn4,
            this.TextColumn5,
            this.RemoteDesktopLinkColumn,
            this.LogExportLinkColumn
        });
        defaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
        defaultCellStyle.BackColor = SystemColors.Window;
        defaultCellStyle.Font = new Font(StringResolver.GetString(232539135), 8.25f, FontStyle.Regular, GraphicsUnit.Point, 0);
        defaultCellStyle.ForeColor = SystemColors.ControlText;
        defaultCellStyle.SelectionBackColor = SystemColors.Window;
        defaultCellStyle.SelectionForeColor = SystemColors.ControlText;
        defaultCellStyle.WrapMode = DataGridViewTriState.True;
        this.dataGridViewSecondaryServices.DefaultCellStyle = defaultCellStyle;
        this.dataGridViewSecondaryServices.GridColor = SystemColors.ControlLightLight;
        this.dataGridViewSecondaryServices.Location = new Point(3, 36);
        this.dataGridViewSecondaryServices.Name = StringResolver.GetString(232539090);
        this.dataGridViewSecondaryServices.ReadOnly = true;
        this.dataGridViewSecondaryServices.RowHeadersVisible = false;
        rowsCellStyle.Padding = new Padding(0, 5, 0, 5);
        rowsCellStyle.WrapMode = DataGridViewTriState.True;
        this.dataGridViewSecondaryServices.RowsDefaultCellStyle = rowsCellStyle;
        this.dataGridViewSecondaryServices.RowTemplate.DefaultCellStyle.WrapMode = DataGridViewTriState.True;
        this.dataGridViewSecondaryServices.RowTemplate.Height = 28;
        this.dataGridViewSecondaryServices.Size = new Size(1145, 534);
        this.dataGridViewSecondaryServices.TabIndex = 7;
        this.dataGridViewSecondaryServices.VirtualMode = true;

        this.MachineStatusImageColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.DisplayedCells;
        this.MachineStatusImageColumn.FillWeight = 96.4467f;
        this.MachineStatusImageColumn.HeaderText = StringResolver.GetString(232541847);
        this.MachineStatusImageColumn.Name = StringResolver.GetString(232541847);
        this.MachineStatusImageColumn.ReadOnly = true;
        this.MachineStatusImageColumn.Resizable = DataGridViewTriState.False;
        this.MachineStatusImageColumn.SortMode = DataGridViewColumnSortMode.Automatic;
        this.MachineStatusImageColumn.Width = 62;

        this.TextColumn1.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
        this.TextColumn1.DataPropertyName = StringResolver.GetString(232539061);
        this.TextColumn1.FillWeight = 63.01185f;
        this.TextColumn1.HeaderText = StringResolver.GetString(232539011);
        this.TextColumn1.Name = StringResolver.GetString(232539061);
        this.TextColumn1.ReadOnly = true;

        this.PrimaryServiceImageColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.ColumnHeader;
        this.PrimaryServiceImageColumn.HeaderText = StringResolver.GetString(232539038);
        this.PrimaryServiceImageColumn.Name = StringResolver.GetString(232540464);
        this.PrimaryServiceImageColumn.ReadOnly = true;
        this.PrimaryServiceImageColumn.Resizable = DataGridViewTriState.True;
        this.PrimaryServiceImageColumn.Width = 86;

        this.TextColumn2.AutoSizeMode = DataGridViewAutoSizeColumnMode.DisplayedCells;
        this.TextColumn2.DataPropertyName = StringResolver.GetString(232538984);
        this.TextColumn2.HeaderText = StringResolver.GetString(232538948);
        this.TextColumn2.Name = StringResolver.GetString(232538948);
        this.TextColumn2.ReadOnly = true;
        this.TextColumn2.Width = 67;

        this.TextColumn3.AutoSizeMode = DataGridViewAutoSizeColumnMode.DisplayedCells;
        this.TextColumn3.DataPropertyName = StringResolver.GetString(232538966);
        formattedCellStyle.Format = StringResolver.GetString(232538971);
        formattedCellStyle.NullValue = null;
        this.TextColumn3.DefaultCellStyle = formattedCellStyle;
        this.TextColumn3.FillWeight = 70.27987f;
        this.TextColumn3.HeaderText = StringResolver.GetString(232538966);
        this.TextColumn3.Name = StringResolver.GetString(232538966);
        this.TextColumn3.ReadOnly = true;
        this.TextColumn3.Width = 65;

        this.TextColumn4.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
        this.TextColumn4.DataPropertyName = StringResolver.GetString(232538934);
        this.TextColumn4.FillWeight = 126.3291f;
        this.TextColumn4.HeaderText = StringResolver.GetString(232538891);
        this.TextColumn4.Name = StringResolver.GetString(232539364);
        this.TextColumn4.ReadOnly = true;
        this.TextColumn4.Width = 140;

        this.TextColumn5.AutoSizeMode = DataGridViewAutoSizeColumnMode.DisplayedCells;
        this.TextColumn5.DataPropertyName = StringResolver.GetString(232539357);
        this.TextColumn5.FillWeight = 37f;
        this.TextColumn5.HeaderText = StringResolver.GetString(232539312);
        this.TextColumn5.Name = StringResolver.GetString(232539276);
        this.TextColumn5.ReadOnly = true;
        this.TextColumn5.Width = 104;

        this.RemoteDesktopLinkColumn.ActiveLinkColor = Color.FromArgb(240, 103, 66);
        this.RemoteDesktopLinkColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.DisplayedCells;
        this.RemoteDesktopLinkColumn.HeaderText = StringResolver.GetString(232539256);
        this.RemoteDesktopLinkColumn.LinkColor = Color.FromArgb(240, 103, 66);
        this.RemoteDesktopLinkColumn.Name = StringResolver.GetString(232541807);
        this.RemoteDesktopLinkColumn.ReadOnly = true;
        this.RemoteDesktopLinkColumn.VisitedLinkColor = Color.FromArgb(118, 118, 118);
        this.RemoteDesktopLinkColumn.Width = 93;

        this.LogExportLinkColumn.ActiveLinkColor = Color.FromArgb(240, 103, 66);
        this.LogExportLinkColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.DisplayedCells;
        this.LogExportLinkColumn.HeaderText = StringResolver.GetString(232540622);
        this.LogExportLinkColumn.LinkColor = Color.FromArgb(240, 103, 66);
        this.LogExportLinkColumn.Name = StringResolver.GetString(232541848);
        this.LogExportLinkColumn.ReadOnly = true;
        this.LogExportLinkColumn.VisitedLinkColor = Color.FromArgb(118, 118, 118);
        this.LogExportLinkColumn.Width = 87;

        this.pictureBoxMenu.BackColor = Color.Transparent;
        this.pictureBoxMenu.Image = Resources2.LoadBitmapTwo();
        this.pictureBoxMenu.Location = new Point(2, 1);
        this.pictureBoxMenu.Name = StringResolver.GetString(232539221);
        this.pictureBoxMenu.Size = new Size(23, 22);
        this.pictureBoxMenu.SizeMode = PictureBoxSizeMode.CenterImage;
        this.pictureBoxMenu.TabIndex = 36;
        this.pictureBoxMenu.TabStop = false;
        this.pictureBoxMenu.Click += this.PictureBoxMenu_Click;
        this.pictureBoxMenu.MouseEnter += this.PictureBoxMenu_MouseEnter;
        this.pictureBoxMenu.MouseLeave += (s, args) => this.pictureBoxMenu.BackColor = Color.Transparent;

        this.materialTabSelector1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        this.materialTabSelector1.BaseTabControl = this.materialTabControl1;
        this.materialTabSelector1.Depth = 0;
        this.materialTabSelector1.Location = new Point(0, 26);
        this.materialTabSelector1.MouseState = MouseState.HOVER;
        this.materialTabSelector1.Name = StringResolver.GetString(232539182);
        this.materialTabSelector1.Size = new Size(1165, 41);
        this.materialTabSelector1.TabIndex = 3;
        this.materialTabSelector1.Text = StringResolver.GetString(232539182);

        this.AutoScaleMode = AutoScaleMode.None;
        this.ClientSize = new Size(1161, 674);
        this.Controls.Add(this.materialTabSelector1);
        this.Controls.Add(this.materialTabControl1);
        this.Controls.Add(this.pictureBoxMenu);
        this.Controls.Add(this.menuStrip);
        this.Icon = (Icon)resources.GetObject(StringResolver.GetString(232539141));
        this.MainMenuStrip = this.menuStrip;
        this.MinimumSize = new Size(948, 538);
        this.Name = StringResolver.GetString(232539158);
        this.Load += this.ManagerWindow_Load;
        this.menuStrip.ResumeLayout(false);
        this.menuStrip.PerformLayout();
        this.panelServiceControl.ResumeLayout(false);
        this.materialTabControl1.ResumeLayout(false);
        this.tabServices.ResumeLayout(false);
        this.tabSecondaryMachines.ResumeLayout(false);
        ((ISupportInitialize)this.dataGridViewSecondaryServices).EndInit();
        ((ISupportInitialize)this.pictureBoxMenu).EndInit();
        this.ResumeLayout(false);
        this.PerformLayout();
    }

    #region UpdateMigrationTasksData
    /// <summary>
    /// Pass null to create a new row for the response's machine. Otherwise the given row is updated
    /// in place and returned.
    /// </summary>
    internal static ServiceInfo ApplyServiceData(ActiveSecondaryServiceData response, ServiceInfo mtData)
    {
        if (mtData == null)
        {
            // Only MachineName is set on creation; every other field is filled below, so a new row
            // and an updated row end up holding the same data.
            mtData = new ServiceInfo { MachineName = response.MachineName };
        }

        // The service reports UTC. It is shown in local time here.
        mtData.LastMigrationStartTime = response.LastMigrationStartTimeUtc.ToLocalTime();
        // The task count and status are copied as reported; the status later picks the icon and
        // tooltip in HandleMachineStatusImageColumnValueNeeded.
        mtData.NumberOfRunningTasks = response.RunningMigrationsCount;
        mtData.Status = response.Status;

        // A missing version, or one equal to the placeholder string, becomes the placeholder
        // version. Its display text is formatted differently from a parsed version.
        if (string.IsNullOrEmpty(response.Version) || response.Version == StringResolver.GetString(232539161))
        {
            mtData.Version = new Version(StringResolver.GetString(232539161));
            mtData.VersionString = string.Format(StringResolver.GetString(232539624), mtData.Version);
        }
        else if (Version.TryParse(response.Version, out Version version))
        {
            // For example "2.4.1" parses to 2.4.1 and is shown as "2.4.1".
            mtData.Version = version;
            mtData.VersionString = version.ToString();
        }
        else
        {
            // Reached for text that is neither empty, nor the placeholder, nor a parsable version,
            // for example "abc".
            _logger.Warn(StringResolver.GetString(232539645));
            // new Version() is 0.0, which is lower than any real application version, so this row
            // is always offered for update.
            mtData.Version = new Version();
            mtData.VersionString = mtData.Version.ToString();
        }

        // EndsWith makes "name@THISPC" count as the local machine. Any name that merely ends with
        // this machine's name also matches.
        mtData.IsPrimaryService = response.MachineName.EndsWith(Environment.MachineName, StringComparison.InvariantCultureIgnoreCase);

        var uptime = response.Uptime;
        // Uptime gets a day part only when it is one day or longer. For example 1 day, 2 h, 5 min
        // gives "1.02:05".
        // The shorter format is a hidden string. The stand-in decoder's text (s and the id's
        // digits) is no TimeSpan format, so it is quoted and shown as it stands, like the other
        // hidden texts.
        mtData.Uptime = uptime.Days > 0 ? uptime.ToString(@"d\.hh\:mm") : uptime.ToString("'" + StringResolver.GetString(232539564) + "'");
        // Returns the row that was passed in, or the newly created one.
        return mtData;
    }

    /// <summary>
    /// Called on the UI thread through Invoke from UpdateTasksList. Invalidate repaints the grid,
    /// and in VirtualMode that raises CellValueNeeded again, so status icons and tooltips pick up
    /// the new statuses.
    /// </summary>
    private void RefreshMigrationTasksList()
    {
        this.dataGridViewSecondaryServices.ResetBindings();
        this.dataGridViewSecondaryServices.Invalidate();
    }
    #endregion
}
