using System.Windows.Forms;

namespace ComputerUsageTracker
{
    /// <summary>
    /// The base form of the report screens.
    /// </summary>
    public class CustomForm : Form
    {
    }
}
