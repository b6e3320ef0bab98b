/*
 * A fixed-size dialog with no maximise or minimise box, showing the product name, the version and
 * the caller's text. OK is the accept button, so Enter or a click closes the dialog with
 * DialogResult.OK.
 */
using System.Drawing;
using System.Windows.Forms;
using MelveVia.Migrate.Common;

namespace ObbeNo.MigrationService.Manager.UI
{
    /// <summary>
    /// The product's name and version, and the text the caller passes (empty from the console).
    /// </summary>
    public sealed class AboutBox : Form
    {
        public AboutBox(string text)
        {
            // The title and the first label line both read the version name from VersionHelper.
            this.Text = "About " + VersionHelper.GetCloudMigratorVersionName();
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ClientSize = new Size(360, 140);
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(270, 105) };
            var label = new Label
            {
                Name = "labelProduct",
                Dock = DockStyle.Top,
                Height = 90,
                Padding = new Padding(10),
                Text = $"{VersionHelper.GetCloudMigratorVersionName()}\nVersion {VersionHelper.GetAppVersion()}\n{text}"
            };
            // The label fills the top 90 pixels of the 140-pixel-high client area, and OK sits at
            // a fixed spot under it.
            this.Controls.AddRange(new Control[] { ok, label });
            this.AcceptButton = ok;
        }
    }
}
