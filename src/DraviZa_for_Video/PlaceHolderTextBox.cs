/*
 * A TextBox that draws half-toned placeholder text over its client area after each normal paint,
 * while the box is enabled, editable, unfocused and empty.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DraviZa_for_Video
{
    public class PlaceHolderTextBox : TextBox
    {
        private const int WM_PAINT = 0x000F;

        private string _placeholder = string.Empty;

        public string Placeholder
        {
            get { return _placeholder; }
            // Invalidate forces a repaint so a new placeholder shows at once.
            set { _placeholder = value; Invalidate(); }
        }

        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            // Drawing after the base handler lets the placeholder cover what the control just
            // painted.
            if (m.Msg == WM_PAINT)
            {
                if (this.Enabled && !ReadOnly && !Focused && !string.IsNullOrEmpty(_placeholder) && TextLength == 0)
                {
                    using (Graphics g = CreateGraphics())
                    {
                        g.FillRectangle(new SolidBrush(BackColor), ClientRectangle);
                        // Halves and sums each ARGB channel to blend fore and back colors; black
                        // on opaque white gives ARGB (254,127,127,127).
                        Color col = Color.FromArgb((ForeColor.A >> 1) + (BackColor.A >> 1), (ForeColor.R >> 1) + (BackColor.R >> 1), (ForeColor.G >> 1) + (BackColor.G >> 1), (ForeColor.B >> 1) + (BackColor.B >> 1));
                        g.DrawString(_placeholder, Font, new SolidBrush(col), 1, 1);
                    }
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private System.ComponentModel.IContainer components;

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
    }
}
