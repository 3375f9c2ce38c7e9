using System.Drawing;
using System.Windows.Forms;

namespace ComputerUsageTracker
{
    /// <summary>
    /// A separator that paints a horizontal line across its width.
    /// </summary>
    public class NiceLine : Control
    {
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            e.Graphics.DrawLine(SystemPens.ControlDark, 0, Height / 2, Width, Height / 2);
        }
    }
}
