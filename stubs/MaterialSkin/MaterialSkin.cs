// Stand-in for MaterialSkin (a themed Windows Forms control set, not served; the console uses a
// fork of it with banner colours). Only what the console (042) names: the form, the tab control
// and the tab strip that selects its pages, the mouse state, and three colours. Plain Windows Forms
// drawing, no theme.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MaterialSkin
{
    public enum MouseState
    {
        HOVER,
        DOWN,
        OUT
    }

    public static class MaterialSkinManager
    {
        public static readonly Color BANNER_SUCCESS = Color.FromArgb(67, 160, 71);
        public static readonly Color BANNER_ERROR = Color.FromArgb(229, 57, 53);
        public static readonly Color FLAT_BUTTON_BACKGROUND_HOVER_DARK = Color.FromArgb(60, 255, 255, 255);
    }
}

namespace MaterialSkin.Controls
{
    public class MaterialForm : Form
    {
        private bool _sizable = true;

        /// <summary>
        /// Whether the user may resize the window.
        /// </summary>
        public bool Sizable
        {
            get => this._sizable;
            set
            {
                this._sizable = value;
                this.FormBorderStyle = value ? FormBorderStyle.Sizable : FormBorderStyle.FixedSingle;
            }
        }
    }

    public class MaterialTabControl : TabControl
    {
        public int Depth { get; set; }

        public MouseState MouseState { get; set; }
    }

    /// <summary>
    /// A strip of the tab control's page titles; a click selects the page.
    /// </summary>
    public class MaterialTabSelector : Control
    {
        private TabControl _baseTabControl;

        public int Depth { get; set; }

        public MouseState MouseState { get; set; }

        public TabControl BaseTabControl
        {
            get => this._baseTabControl;
            set
            {
                this._baseTabControl = value;
                if (value != null)
                {
                    value.SelectedIndexChanged += (s, e) => this.Invalidate();
                    value.ControlAdded += (s, e) => this.Invalidate();
                    value.ControlRemoved += (s, e) => this.Invalidate();
                }

                this.Invalidate();
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.Clear(SystemColors.ControlDark);
            if (this._baseTabControl == null)
            {
                return;
            }

            for (int i = 0; i < this._baseTabControl.TabPages.Count; i++)
            {
                var bounds = this.TabBounds(i);
                if (i == this._baseTabControl.SelectedIndex)
                {
                    e.Graphics.FillRectangle(Brushes.White, bounds.X, bounds.Bottom - 3, bounds.Width, 3);
                }

                TextRenderer.DrawText(e.Graphics, this._baseTabControl.TabPages[i].Text.ToUpperInvariant(), this.Font, bounds, Color.White,
                    TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (this._baseTabControl == null)
            {
                return;
            }

            for (int i = 0; i < this._baseTabControl.TabPages.Count; i++)
            {
                if (this.TabBounds(i).Contains(e.Location))
                {
                    this._baseTabControl.SelectedIndex = i;
                    return;
                }
            }
        }

        private Rectangle TabBounds(int index)
        {
            const int width = 180;
            return new Rectangle(index * width, 0, width, this.Height);
        }
    }
}
