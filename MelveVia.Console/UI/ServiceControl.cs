/*
 * Shows and controls one Windows service by name; Init must run first, because every call uses the
 * `_serviceName` it stores. Both buttons go through Control, which acts on a new
 * ServiceController, waits for the wanted status and reports any failure in a message box. Control
 * refreshes the state line whether or not the action succeeded. The event log list is filled only
 * by Init and by calls to the public RefreshEventLog, not by the buttons.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.ServiceProcess;
using System.Windows.Forms;

namespace ObbeNo.MigrationService.Manager.UI
{
    /// <summary>
    /// The panel of the local migration service: its state, start and stop, and its latest entries
    /// in the Windows event log. Where there is no service manager (Mono on Linux) the state line
    /// says why, and the buttons do nothing more than report it.
    /// </summary>
    public sealed class ServiceControl : UserControl
    {
        private readonly Label _state = new Label { Dock = DockStyle.Top, Height = 28, TextAlign = ContentAlignment.MiddleLeft };
        private readonly FlowLayoutPanel _buttons = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 34 };
        private readonly ListBox _eventLog = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false };
        private string _serviceName;
        private bool _showEventLog;

        public ServiceControl()
        {
            var start = new Button { Text = "Start", AutoSize = true };
            var stop = new Button { Text = "Stop", AutoSize = true };
            // Each button passes the action to run and the status to wait for afterwards.
            start.Click += (s, e) => this.Control(c => c.Start(), ServiceControllerStatus.Running);
            stop.Click += (s, e) => this.Control(c => c.Stop(), ServiceControllerStatus.Stopped);
            this._buttons.Controls.AddRange(new Control[] { start, stop });
            // The add order sets the layout: WinForms docks the last added control first. So
            // `_state` is topmost, `_buttons` sits under it, and the Fill list takes the rest.
            this.Controls.Add(this._eventLog);
            this.Controls.Add(this._buttons);
            this.Controls.Add(this._state);
        }

        public void Init(string serviceName, bool showEventLog)
        {
            this._serviceName = serviceName;
            this._showEventLog = showEventLog;
            // When the list is hidden, RefreshEventLog returns without reading the log.
            this._eventLog.Visible = showEventLog;
            this.RefreshState();
            this.RefreshEventLog();
        }

        public void RefreshEventLog()
        {
            if (!this._showEventLog)
            {
                return;
            }

            // The list is cleared first, so after a failed read it holds only the error line.
            this._eventLog.Items.Clear();
            try
            {
                using (var log = new EventLog("Application"))
                {
                    // The whole Application log is read and filtered by source, matched to the
                    // service name without regard to case. The newest 200 entries are kept, newest
                    // first.
                    var entries = log.Entries.Cast<EventLogEntry>()
                        .Where(entry => string.Equals(entry.Source, this._serviceName, StringComparison.OrdinalIgnoreCase))
                        .OrderByDescending(entry => entry.TimeGenerated)
                        .Take(200);
                    foreach (var entry in entries)
                    {
                        this._eventLog.Items.Add($"{entry.TimeGenerated:G}  {entry.EntryType}  {entry.Message}");
                    }
                }
            }
            catch (Exception ex)
            {
                this._eventLog.Items.Add("The event log cannot be read: " + ex.Message);
            }
        }

        private void Control(Action<ServiceController> action, ServiceControllerStatus wanted)
        {
            try
            {
                using (var controller = new ServiceController(this._serviceName))
                {
                    action(controller);
                    // After 30 seconds without the wanted status, WaitForStatus throws
                    // System.ServiceProcess.TimeoutException. The catch below shows it like any
                    // other failure.
                    controller.WaitForStatus(wanted, TimeSpan.FromSeconds(30));
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, this._serviceName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            // This runs after success and after failure, so the state line shows what the service
            // reached, even halfway.
            this.RefreshState();
        }

        private void RefreshState()
        {
            try
            {
                using (var controller = new ServiceController(this._serviceName))
                {
                    this._state.Text = $"Service {this._serviceName}: {controller.Status}";
                }
            }
            catch (Exception ex)
            {
                // Reading Status fails when the service is not installed or cannot be queried. The
                // line then shows "unknown" with the reason.
                this._state.Text = $"Service {this._serviceName}: unknown ({ex.Message})";
            }
        }
    }
}
