/*
 * Lists remote machines built from the supplied service infos, lets the user tick which ones to
 * update, and runs a PowerShell WinRM upgrade against each ticked machine in parallel on a
 * background task. Load builds the bound row list and reads the installer URL from global
 * settings. The Update click rebuilds the rows, validates input, stores the run's options in
 * _options and starts the task. Each per-machine step writes its status and details back into the
 * shared rows and calls UpdateDisplay to refresh the grid. A continuation then reports the outcome
 * and restores the controls, and closing during a run asks whether to cancel.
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
using MelveVia.Grpc.Clients;
using MelveVia.Grpc.Common.Models;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.UI;
using MelveVia.Migrate.Common.UI.Extensions;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.PowerShell;
using MelveVia.Migrate.Migration.PowerShell.Scripts;
using NLog;
using ObbeNo.DataAccess;

public sealed partial class MainForm : SingletonForm
{
    /// <summary>
    /// Read on Load; appears in the result messages and is formatted into the link label text.
    /// </summary>
    private Version _version;
    /// <summary>
    /// Loaded from GlobalSettings on Load; an empty value blocks the Update click, and the link
    /// only opens when it is set.
    /// </summary>
    private string _installerUrl;
    private readonly Autofac.IContainer _container;
    private readonly IConnectionFactory _connectionFactory;
    /// <summary>
    /// Background run including its continuation; while it is non-null and not completed, new
    /// Update clicks are ignored and closing the form asks for confirmation.
    /// </summary>
    private Task _task;
    /// <summary>
    /// Replaced for each run and cancelled from FormClosing; Parallel.ForEach and each machine's
    /// step check it.
    /// </summary>
    private CancellationTokenSource _cancellationToken;
    private readonly IList<ServiceInfo> _workerUpdates;
    /// <summary>
    /// Static, so it is shared by every instance; UpdateDisplay uses TryEnter, so a refresh
    /// requested while another thread holds it is skipped rather than queued.
    /// </summary>
    private static readonly object syncLock = new object();
    /// <summary>
    /// Rows the grid binds to; worker threads change their status and details in place.
    /// </summary>
    private BindingList<UpdateCheckResult> _updates = new BindingList<UpdateCheckResult>();
    /// <summary>
    /// Icon for each state in the Status column; a state missing from this map would throw in
    /// CellValueNeeded.
    /// </summary>
    private static readonly Dictionary<UpdateState, Icon> UpdateDisplayIcons = new Dictionary<UpdateState, Icon>
    {
        {UpdateState.Pending, Resources2.LoadIconOne()},
        {UpdateState.InProgress, Resources2.LoadIconFour()},
        {UpdateState.Complete, Resources2.LoadIconSix()},
        {UpdateState.Failed, Resources2.LoadIconTwo()}
    };
    /// <summary>
    /// Options for the current run, replaced by each Update click and read by every ExecuteUpdate.
    /// </summary>
    private ClientInfo _options = new ClientInfo();

    public MainForm(Autofac.IContainer container, IList<ServiceInfo> workerUpdates)
    {
        _container = container ?? throw new ArgumentNullException(nameof(container));
        _workerUpdates = workerUpdates ?? throw new ArgumentNullException(nameof(workerUpdates));
        _connectionFactory = _container.Resolve<IConnectionFactory>();
        // Set before InitializeComponent so the designer layout, which auto-scales by font, is
        // built with the message box font.
        Font = SystemFonts.MessageBoxFont;
        InitializeComponent();
    }

    private BindingList<UpdateCheckResult> GetBindingList()
    {
        return _updates;
    }

    private void SetBindingList(BindingList<UpdateCheckResult> updates)
    {
        _updates = updates;
    }

    private ClientInfo GetOptions()
    {
        return _options;
    }

    private void SetOptions(ClientInfo options)
    {
        _options = options;
    }

    private List<UpdateCheckResult> GetSelectedItems()
    {
        // Re-queries on every call, so counts and lookups always reflect the current Update ticks.
        return GetBindingList().Where(i => i.Update).ToList();
    }

    private UpdateCheckResult MatchExistingUpdate(ServiceInfo agentUpdate)
    {
        // Every service info starts ticked and Pending, with its IP address resolved synchronously
        // from the machine name.
        var newUpdate = new UpdateCheckResult
        {
            Update = true,
            Version = agentUpdate.Version,
            MachineName = agentUpdate.MachineName,
            IpAddress = ResolveIpAddress(agentUpdate.MachineName).ToString(),
            UpdateStatus = UpdateState.Pending,
            UpdateDetails = string.Empty
        };

        return newUpdate;
    }

    private string ResolveIpAddress(string hostname)
    {
        // Keeps the text after the last '@', e.g. "svc@host01" becomes "host01"; a name without
        // '@' is kept whole.
        var machineName = hostname.Split('@').Last();
        try
        {
            return HostNameResolver.GetIPAddressFromHostName(machineName);
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "Unable to resolve hostname {@HostName} to an Ip Address", machineName);
            // On failure the host name itself is returned, so it shows in the IP column and is
            // what the upgrade later targets.
            return machineName;
        }
    }

    private void dataGridView_CellValueNeeded(object sender, DataGridViewCellValueEventArgs e)
    {
        // The Status image column has no DataPropertyName; in virtual mode its icon comes from the
        // bound row's state.
        if (dataGridView.Columns[e.ColumnIndex].Name == "NameColumn")
        {
            var item = (UpdateCheckResult)dataGridView.Rows[e.RowIndex].DataBoundItem;
            e.Value = UpdateDisplayIcons[item.UpdateStatus];
        }
    }

    private void btn_Update_Click(object sender, EventArgs e)
    {
        try
        {
            // A second click during a run does nothing.
            if (_task != null && !_task.IsCompleted)
            {
                return;
            }

            // Copies the rows, drops those already Complete and resets the rest to Pending with no
            // details; e.g. three rows with one Complete leave two Pending rows.
            var itemsToRemove = GetBindingList().ToList();
            itemsToRemove.RemoveAll(i => i.UpdateStatus == UpdateState.Complete);
            itemsToRemove.ForEach(i =>
            {
                i.UpdateStatus = UpdateState.Pending;
                i.UpdateDetails = string.Empty;
            });

            // The grid is rebound before validation, so completed rows disappear even if
            // validation then fails.
            SetBindingList(new BindingList<UpdateCheckResult>(itemsToRemove));
            dataGridView.DataSource = GetBindingList();
            UpdateDisplay();
            // All validation problems are gathered and shown together in one message box.
            var errors = new List<string>();
            if (!GetSelectedItems().Any())
            {
                errors.Add("Select at least one machine to update.");
            }

            if (string.IsNullOrEmpty(txt_Username.Text))
            {
                errors.Add("Username cannot be empty.");
            }

            if (string.IsNullOrEmpty(txt_Password.Text))
            {
                errors.Add("Password cannot be empty.");
            }

            if (string.IsNullOrEmpty(_installerUrl))
            {
                errors.Add("Installer Url cannot be empty.");
            }

            if (errors.Any())
            {
                ThreadSafeShowMessageBox(string.Join(Environment.NewLine, errors), MessageBoxButtons.OK,
                    MessageBoxIcon.Exclamation);
                return;
            }

            // Username goes into SetSource, password into SetChecksum, installer URL into
            // SetChannel and the ticked rows' IP addresses into SetFiles; ExecuteUpdate reads them
            // back through the matching getters.
            var options = new ClientInfo();
            options.SetSource(txt_Username.Text);
            options.SetChecksum(txt_Password.Text);
            options.SetChannel(_installerUrl);
            options.SetFiles(GetSelectedItems().Select(i => i.IpAddress).ToList());
            SetOptions(options);
            StartUpdatingServices();
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "Failed to initiate upgrade process");
            ThreadSafeShowMessageBox(@"An unexpected problem has occured", MessageBoxButtons.OK,
                MessageBoxIcon.Hand);
        }
    }

    private void StartUpdatingServices()
    {
        // Making the Update column read-only keeps the ticks fixed during the run, because worker
        // steps find their rows through GetSelectedItems.
        this.CallSafeThreadAction(() => btn_Update.Enabled = false, btn_Update);
        this.CallSafeThreadAction(() => picLoading.Visible = true, picLoading);
        this.CallSafeThreadAction(() => dataGridView.Columns[nameof(UpdateCheckResult.Update)].ReadOnly = true, dataGridView);
        GetSelectedItems().ForEach(u =>
        {
            u.UpdateDetails = "Initializing";
            u.UpdateStatus = UpdateState.InProgress;
        });
        UpdateDisplay();

        _cancellationToken = new CancellationTokenSource();
        var connectionString = _connectionFactory.ConnectionString;
        if (string.IsNullOrEmpty(connectionString))
        {
            // Thrown before the task exists, so it reaches the click handler's catch and its
            // generic message.
            throw new Exception("Unable To dextermine current hostname");
        }

        // ContinueWith runs whatever the outcome, so the continuation sees cancellation, faults
        // and success alike.
        _task = Task.Factory.StartNew(() =>
            {
                RunUpdates(connectionString);
            }, _cancellationToken.Token)
            .ContinueWith(t =>
            {
                try
                {
                    // A cancelled run is only logged; no message is shown.
                    if (t.IsCanceled)
                    {
                        _logger.Warn("Machine update process canceled");
                        return;
                    }

                    if (t.IsFaulted && t.Exception != null)
                    {
                        Exception ex = t.Exception;
                        // Task exceptions arrive wrapped in an AggregateException; the first inner
                        // exception supplies the message shown.
                        if (ex is AggregateException && ex.InnerException != null)
                        {
                            ex = ex.InnerException;
                            _logger.Error(ex, $"Failed to initiate machine update process. {ex.Message}");
                            var message = "Failed to initiate the update process." + Environment.NewLine +
                                          ex.Message + " See logs for further details.";
                            ThreadSafeShowMessageBox(message, MessageBoxButtons.OK,
                                MessageBoxIcon.Hand);
                        }

                        return;
                    }

                    // Any failed ticked row turns the summary into a failure count, e.g. three
                    // ticked with one failed reports "Failed To update 1 machine(s)"; otherwise
                    // every ticked row is counted as updated.
                    if (GetSelectedItems().Any(i => i.UpdateStatus == UpdateState.Failed))
                    {
                        var count = GetSelectedItems().Count(i => i.UpdateStatus == UpdateState.Failed);
                        var message =
                            $"Failed To update {count} machine(s) to version {VersionHelper.GetCloudMigratorVersionName()}. Current version ({_version}).";
                        ShowMessage(message, true);
                        return;
                    }

                    var successMessage =
                        $"Updated {GetSelectedItems().Count} machine(s) to version {VersionHelper.GetCloudMigratorVersionName()}. Current version ({_version}). Please wait 10 seconds before checking again.";
                    ShowMessage(successMessage);
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "Failed to initiate update process");
                    ThreadSafeShowMessageBox(@"An unexpected problem has occured", MessageBoxButtons.OK,
                        MessageBoxIcon.Hand);
                }
                finally
                {
                    // Runs on every path through the continuation, so the controls locked at the
                    // start of the run are always restored.
                    this.CallSafeThreadAction(() => btn_Update.Enabled = true, btn_Update);
                    this.CallSafeThreadAction(() => picLoading.Visible = false, picLoading);
                    this.CallSafeThreadAction(
                        () => dataGridView.Columns[nameof(UpdateCheckResult.Update)].ReadOnly = false, dataGridView);
                }
            });
    }

    private void RunUpdates(string connectionString)
    {
        // One ExecuteUpdate per ticked row, run concurrently; a cancelled token stops new
        // iterations from starting.
        Parallel.ForEach(GetSelectedItems(), new ParallelOptions { CancellationToken = _cancellationToken.Token },
            item => ExecuteUpdate(item, connectionString));
    }

    private void ExecuteUpdate(UpdateCheckResult selectedItem, string connectionString)
    {
        // Each machine fails on its own: any exception, including a cancellation check, marks only
        // that row Failed and the other machines continue.
        try
        {
            _cancellationToken.Token.ThrowIfCancellationRequested();
            _logger.Debug("Starting the update service the remote host {@MachineName} at {@IPAddress}",
                selectedItem.MachineName, selectedItem.IpAddress);

            // Builds an upgrade context aimed at this single machine's address, using the
            // credentials and installer URL stored for the run.
            var context = PowerShellFunctions.Contexts.WinRmUpgrade(GetOptions().GetChannel(),
                new List<string> { selectedItem.IpAddress },
                GetOptions().GetSource(),
                GetOptions().GetChecksum(),
                connectionString);

            var powerShell = _container.Resolve<IPowerShellFunctionExecutor>();
            var result = powerShell.Execute(context, false);
            _cancellationToken.Token.ThrowIfCancellationRequested();
            _logger.Info("Updated agent service on the remote host {@MachineName}. {@Result}",
                selectedItem.MachineName, result);
            if (result.Success)
            {
                var messages = result.ResultsAsStrings();
                // A successful result still needs a line starting "UpdateServiceExitCode:" whose
                // remainder parses to 0; "UpdateServiceExitCode: 0" gives Complete, while
                // "UpdateServiceExitCode: 5" or no such line leaves Failed.
                var isSuccessMessage = messages.FirstOrDefault(m => m.StartsWith("UpdateServiceExitCode:"));
                var joinedMessage = string.Join(Environment.NewLine, messages);
                var status = UpdateState.Failed;

                if (!string.IsNullOrEmpty(isSuccessMessage) &&
                    int.TryParse(isSuccessMessage.Replace("UpdateServiceExitCode:", string.Empty).Trim(),
                        out var exitCode) &&
                    exitCode == 0)
                    status = UpdateState.Complete;

                SetMachineStatus(selectedItem.MachineName, status, joinedMessage);
            }
            else
            {
                // A failed result is recorded with its string form as the details.
                SetMachineStatus(selectedItem.MachineName, UpdateState.Failed, result.ToString());
            }
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "Failed to update worker agent service on machine {@MachineName}",
                selectedItem.MachineName);
            SetMachineStatus(selectedItem.MachineName, UpdateState.Failed, ex.Message);
        }
    }

    private void SetMachineStatus(string machineName, UpdateState status, string description)
    {
        // Matches ticked rows by machine name: only the first row with that name is updated, and a
        // name not found is ignored.
        var upgradeItem = GetSelectedItems().FirstOrDefault(i => i.MachineName == machineName);
        if (upgradeItem != null)
        {
            upgradeItem.UpdateStatus = status;
            upgradeItem.UpdateDetails = description;
            UpdateDisplay();
        }
    }

    private DialogResult ShowMessage(string message, bool error = false)
    {
        // Called from the continuation's thread, so the notice is marshalled to the UI thread and
        // shown modally, owned by this form.
        if (InvokeRequired)
            return (DialogResult)Invoke(new Func<DialogResult>(() =>
            {
                var form = new NoticeForm(message, error);
                return form.ShowDialog(this);
            }));

        var summary = new NoticeForm(message, error);
        return summary.ShowDialog(this);
    }

    private void UpdateDisplay()
    {
        if (Monitor.TryEnter(syncLock))
            try
            {
                // Invoke blocks the calling worker until the UI thread has rebound and repainted
                // the grid.
                Invoke(new MethodInvoker(() =>
                {
                    dataGridView.ResetBindings();
                    dataGridView.Invalidate();
                }));
            }
            finally
            {
                Monitor.Exit(syncLock);
            }
    }

    private void linkLabel2_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
        try
        {
            if (!string.IsNullOrEmpty(_installerUrl))
            {
                // Shell execute hands the URL to the system's default handler.
                var process = new Process
                {
                    StartInfo = new ProcessStartInfo
                    {
                        UseShellExecute = true,
                        FileName = _installerUrl
                    }
                };
                process.Start();
            }
            else
            {
                _logger.Debug("Installation url is null");
            }
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "Failed to open the Shadow Cloud Migrator download url in the default browser");
            ThreadSafeShowMessageBox(@"Failed to open the Shadow Cloud Migrator download url in the default browser", MessageBoxButtons.OK,
                MessageBoxIcon.Hand);
        }
    }

    private void AgentUpdateForm_FormClosing(object sender, FormClosingEventArgs e)
    {
        try
        {
            // Only an active run triggers the prompt; OK cancels the token and lets the form
            // close, any other answer keeps the form open.
            if (_task != null && !_task.IsCompleted)
            {
                var result = ThreadSafeShowMessageBox(Resources.CancelUpdateGrpc,
                    MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation);
                if (result == DialogResult.OK)
                {
                    _cancellationToken.Cancel();
                    _logger.Warn("User cancelled the machine upgrade process and closed the form");
                }
                else
                {
                    e.Cancel = true;
                }
            }
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "Failed to process the form closing event");
        }
    }

    private void AgentUpdateForm_Load(object sender, EventArgs e)
    {
        try
        {
            // Rows are built from the supplied service infos, resolving each host name while the
            // form loads.
            SetBindingList(new BindingList<UpdateCheckResult>(_workerUpdates.Select(MatchExistingUpdate).ToList()));
            _version = VersionHelper.GetAppVersion();
            dataGridView.AutoGenerateColumns = false;
            dataGridView.DataSource = GetBindingList();
            dataGridView.DoubleBuffered(true);
            var settings = new GlobalSettings(_connectionFactory.ConnectionString, _connectionFactory.DatabaseProvider);
            settings.Load();
            _installerUrl = settings.InstallerUrl;

            _logger.Debug("Installer download url {@Url}", _installerUrl);
            // A {0} placeholder in the link text receives the application version; text without
            // one stays as it is.
            linkLabel2.Text = string.Format(linkLabel2.Text, _version);
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "Failed to initiate the upgrade service form");
            // Rethrown after logging, so a load failure reaches the code that showed the form.
            throw;
        }
    }
}
