using System.Reflection;
using System.Windows.Forms;

namespace MelveVia.Migrate.Common.UI.Extensions
{
    public static class ControlExtensions
    {
        /// <summary>
        /// Sets a control's protected DoubleBuffered property, which stops a large grid from
        /// flickering while it redraws.
        /// </summary>
        public static void DoubleBuffered(this Control control, bool enabled)
        {
            typeof(Control).GetProperty("DoubleBuffered", BindingFlags.Instance | BindingFlags.NonPublic)
                .SetValue(control, enabled, null);
        }
    }
}
