using System;
using System.IO;
using System.Windows.Forms;

namespace ComputerUsageTracker
{
    public static class Module
    {
        /// <summary>
        /// The folder that holds the summary and day files.
        /// </summary>
        public static string AppDataDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ComputerUsageTracker");

        public static void ShowError(Exception ex)
        {
            MessageBox.Show(ex.Message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
