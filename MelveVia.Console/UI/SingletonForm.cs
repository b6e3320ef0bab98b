using System;
using System.Windows.Forms;
using MaterialSkin.Controls;
using NLog;

namespace MelveVia.Migrate.Common.UI
{
    /// <summary>
    /// Base of the console's forms: a logger, and the calls that a background thread uses to show
    /// a message or change a control on the control's own thread.
    /// </summary>
    public class SingletonForm : MaterialForm
    {
        protected static readonly Logger _logger = LogManager.GetLogger("Console");

        public DialogResult ThreadSafeShowMessageBox(string text, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            if (this.InvokeRequired)
            {
                return (DialogResult)this.Invoke(new Func<DialogResult>(() => this.ThreadSafeShowMessageBox(text, buttons, icon)));
            }

            return MessageBoxEx.Show(this, text, this.Text, buttons, icon);
        }

        public void CallSafeThreadAction(Action action, Control control)
        {
            if (control.InvokeRequired)
            {
                control.Invoke(action);
            }
            else
            {
                action();
            }
        }
    }
}
