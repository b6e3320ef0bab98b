/*
 * Shows the result of an update check. The caller sets CurrentVersion and NewVersion and styles
 * LabelStatus itself. Each version setter redraws the versions line with both values, so they can
 * be set in any order; one not yet set shows as blank. AutoCheck reads and writes the checkbox
 * directly, so its value is what the user left ticked when the dialog closes. OK and Cancel set
 * the dialog result and answer Enter and Escape.
 */
using System.Drawing;
using System.Windows.Forms;

namespace ObbeNo.MigrationService.Manager.UI
{
    /// <summary>
    /// The answer of the update check: the versions, a status banner the caller colours and words,
    /// and whether the check runs at start. OK keeps the answer, Cancel closes it.
    /// </summary>
    public sealed class UpdateForm : Form
    {
        private readonly Label _versions = new Label { Dock = DockStyle.Top, Height = 48, Padding = new Padding(8) };
        private readonly CheckBox _autoCheck = new CheckBox { Dock = DockStyle.Top, Text = "Check for updates at start", Padding = new Padding(8, 0, 0, 0) };
        private string _currentVersion;
        private string _newVersion;

        /// <summary>
        /// The version string passed here appears only in the title.
        /// </summary>
        public UpdateForm(string version)
        {
            this.Text = "Update " + version;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ClientSize = new Size(420, 170);
            this.LabelStatus = new Label { Dock = DockStyle.Top, Height = 40, TextAlign = ContentAlignment.MiddleCenter };
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Anchor = AnchorStyles.Bottom | AnchorStyles.Right, Location = new Point(250, 135) };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Anchor = AnchorStyles.Bottom | AnchorStyles.Right, Location = new Point(335, 135) };
            // Docked controls added later take the top first, so LabelStatus is topmost, then
            // `_versions`, then the checkbox. The two buttons keep fixed positions anchored to the
            // bottom right.
            this.Controls.AddRange(new Control[] { ok, cancel, this._autoCheck, this._versions, this.LabelStatus });
            this.AcceptButton = ok;
            this.CancelButton = cancel;
        }

        public Label LabelStatus { get; }

        public string CurrentVersion
        {
            get => this._currentVersion;
            // Setting the value also rewrites the label, so the text never lags behind the
            // property.
            set { this._currentVersion = value; this.ShowVersions(); }
        }

        public string NewVersion
        {
            get => this._newVersion;
            set { this._newVersion = value; this.ShowVersions(); }
        }

        public bool AutoCheck
        {
            get => this._autoCheck.Checked;
            set => this._autoCheck.Checked = value;
        }

        private void ShowVersions()
        {
            this._versions.Text = $"Installed version: {this._currentVersion}\nAvailable version: {this._newVersion}";
        }
    }
}
