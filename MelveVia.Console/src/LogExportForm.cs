/*
 * Lets the user pick a log source and a destination file, then streams that migration's logs into
 * the file through a gRPC results-logs client. The click handler opens the file first and only
 * then shows the spinner and disables the button. It starts Download without awaiting it, and a
 * continuation reports the result, disposes the stream and restores the controls through Invoke.
 */
using MelveVia.Grpc.Clients.Interfaces;
using MelveVia.Grpc.Common.Models;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.UI;
using MaterialSkin.Controls;
using NLog;
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using MelveVia.Grpc.Common.Models.Enums;

public sealed class LogExportForm : MaterialForm
{
    private readonly string _migrationId;
    private readonly string _applicationName;
    private readonly IGrpcClientsFactory _grpcClientsFactory;
    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.ComboBox logType;
    private System.Windows.Forms.PictureBox loadingSpinner;
    private System.Windows.Forms.Button loadResults;
    private static readonly Logger log = LogManager.GetLogger("LoadResultsWindow");

    /// <summary>
    /// Throws ArgumentNullException for a null factory. migrationId is kept as given and is used
    /// both in the suggested file name and to build the client.
    /// </summary>
    public LogExportForm(IGrpcClientsFactory grpcClientsFactory, string migrationId)
    {
        InitializeComponent();

        _grpcClientsFactory = grpcClientsFactory ?? throw new ArgumentNullException(nameof(grpcClientsFactory));
        _migrationId = migrationId;
        _applicationName = "Migration Manager";

        // The combo box is a drop-down list, so only these entries can be picked. Selecting index
        // 0 keeps SelectedItem non-null for the cast in the click handler.
        this.logType.Items.Add(new LogTypeItem("Migration Farm", MelveVia.Grpc.Common.Models.Enums.LogType.CurrentApplication));
        this.logType.Items.Add(new LogTypeItem("Marvin Remote", MelveVia.Grpc.Common.Models.Enums.LogType.Marvin));
        this.logType.Items.Add(new LogTypeItem("SendGrid", MelveVia.Grpc.Common.Models.Enums.LogType.SendGrid));
        this.logType.SelectedIndex = 0;
    }

    private void loadResults_Click(object sender, EventArgs e)
    {
        // The name joins the migration id and local time, e.g. id "m1" at 14:05:09 gives
        // "m1_yyyy-MM-dd_14-05-09" with the day filled in.
        var saveFileDialog = new SaveFileDialog
        {
            FileName = string.Format($"{_migrationId}_{DateTime.Now:yyyy-MM-dd_HH-mm-ss}")
        };

        if (saveFileDialog.ShowDialog() == DialogResult.OK)
        {
            FileStream stream;
            try
            {
                // Opens the file with a 2 MiB buffer and no sharing. Only IO and access errors are
                // caught; they end the click with an error box before any control changes.
                stream = new FileStream(saveFileDialog.FileName, FileMode.Create, FileAccess.Write,
                                        FileShare.None, 2097152, FileOptions.Asynchronous | FileOptions.SequentialScan);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                log.Error(ex);
                MessageBoxEx.Show(
                  this,
                  "An error occured saving the maps to the file: " + ex.Message,
                  VersionHelper.GetCloudMigratorVersionName(),
                  MessageBoxButtons.OK,
                  MessageBoxIcon.Error);
                return;
            }

            this.loadingSpinner.Visible = true;
            this.loadingSpinner.Enabled = true;
            this.loadResults.Enabled = false;

            var logTypeItem = (LogTypeItem)this.logType.SelectedItem;
            // The task is not awaited, so the handler returns at once. The button stays disabled
            // until the continuation re-enables it, so a second download cannot start meanwhile.
            Download(stream, logTypeItem.GetLogType())
                .ContinueWith(t =>
                {
                    if (t.IsFaulted)
                    {
                        // Only the first inner exception of the AggregateException is logged and
                        // shown.
                        log.Error(t.Exception.InnerException);
                        this.Invoke(new MethodInvoker(delegate
                        {
                            MessageBoxEx.Show(
                              this,
                              "An error occured saving the maps to the file: "
                              + t.Exception.InnerException.Message,
                              VersionHelper.GetCloudMigratorVersionName(),
                              MessageBoxButtons.OK,
                              MessageBoxIcon.Error);
                        }));
                    }
                    else
                    {
                        stream.Position = 0;
                        this.Invoke(new MethodInvoker(ShowMessage));
                    }
                    // Runs on both paths, before the controls are restored.
                    stream.Dispose();

                    this.Invoke(new MethodInvoker(delegate
                    {
                        this.loadResults.Enabled = true;
                        this.loadingSpinner.Enabled = false;
                        this.loadingSpinner.Visible = false;
                    }));
                });
        }
    }

    private async Task Download(Stream stream, LogType logType)
    {
        // Builds a new client for each download, scoped to this migration id.
        var resultsLogsServiceClient = _grpcClientsFactory.BuildResultsLogsServiceClient(_migrationId);
        var parameters = new GetLogsParameters
        {
            Stream = stream,
            ApplicationName = _applicationName,
            LogType = logType,
        };
        // The stream travels in the parameters and is not closed here; the click handler's
        // continuation disposes it.
        await resultsLogsServiceClient.DownloadAsync(parameters);
    }

    /// <summary>
    /// Pairs a display label with the LogType sent to the service. ToString returns the label,
    /// which the combo box shows.
    /// </summary>
    private sealed class LogTypeItem
    {
        private string _text;
        private LogType _type;

        public LogTypeItem(string text, LogType type)
        {
            SetText(text);
            SetLogType(type);
        }

        public string GetText()
        {
            return _text;
        }

        public void SetText(string value)
        {
            _text = value;
        }

        public LogType GetLogType()
        {
            return _type;
        }

        public void SetLogType(LogType value)
        {
            _type = value;
        }

        public override string ToString()
        {
            return GetText();
        }
    }

    /// <summary>
    /// Disposes the designer container only when disposing and when it exists, then lets the base
    /// form clean up.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    #region new framework

    /// <summary>
    /// Wires Click to loadResults_Click, starts the spinner hidden and disabled, and fixes the
    /// form's size with no maximize, minimize or resizing.
    /// </summary>
    private void InitializeComponent()
    {
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LogExportForm));
        this.loadResults = new System.Windows.Forms.Button();
        this.logType = new System.Windows.Forms.ComboBox();
        this.loadingSpinner = new System.Windows.Forms.PictureBox();
        ((System.ComponentModel.ISupportInitialize)(this.loadingSpinner)).BeginInit();
        this.SuspendLayout();
        // 
        // loadResults
        // 
        this.loadResults.Location = new System.Drawing.Point(158, 76);
        this.loadResults.Name = "loadResults";
        this.loadResults.Size = new System.Drawing.Size(75, 23);
        this.loadResults.TabIndex = 0;
        this.loadResults.Text = "Download";
        this.loadResults.UseVisualStyleBackColor = true;
        this.loadResults.Click += new System.EventHandler(this.loadResults_Click);
        // 
        // logType
        // 
        this.logType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
        this.logType.FormattingEnabled = true;
        this.logType.Location = new System.Drawing.Point(13, 78);
        this.logType.Name = "logType";
        this.logType.Size = new System.Drawing.Size(139, 21);
        this.logType.TabIndex = 1;
        // 
        // loadingSpinner
        // 
        this.loadingSpinner.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
        this.loadingSpinner.BackColor = System.Drawing.Color.Transparent;
        this.loadingSpinner.Enabled = false;
        this.loadingSpinner.Image = ((System.Drawing.Image)(Resources2.LoadPlaceholderBitmap()));
        this.loadingSpinner.Location = new System.Drawing.Point(13, 113);
        this.loadingSpinner.Name = "loadingSpinner";
        this.loadingSpinner.Size = new System.Drawing.Size(220, 20);
        this.loadingSpinner.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
        this.loadingSpinner.TabIndex = 43;
        this.loadingSpinner.TabStop = false;
        this.loadingSpinner.Visible = false;
        // 
        // LogExportForm
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.ClientSize = new System.Drawing.Size(247, 145);
        this.Controls.Add(this.loadingSpinner);
        this.Controls.Add(this.logType);
        this.Controls.Add(this.loadResults);
        this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.Name = "LoadResultsWindow";
        this.Sizable = false;
        this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
        this.Text = "Download Logs";
        ((System.ComponentModel.ISupportInitialize)(this.loadingSpinner)).EndInit();
        this.ResumeLayout(false);
        this.PerformLayout();
    }

    /// <summary>
    /// Reached through Invoke from the download continuation, so it runs on the UI thread.
    /// </summary>
    private void ShowMessage()
    {
        MessageBoxEx.Show(
            this,
            "The logs were successfully downloaded.",
            VersionHelper.GetCloudMigratorVersionName(),
            MessageBoxButtons.OK,
            MessageBoxIcon.Information);
    }

    #endregion
}
