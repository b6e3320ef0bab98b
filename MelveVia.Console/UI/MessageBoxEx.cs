using System.Windows.Forms;

namespace MelveVia.Migrate.Common.UI
{
    /// <summary>
    /// A message box that belongs to its owner window, which it is shown over.
    /// </summary>
    public static class MessageBoxEx
    {
        public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return MessageBox.Show(owner, text, caption, buttons, icon);
        }
    }
}
