/*
 * Each test runs against a fresh temporary folder that the program reads through
 * Module.AppDataDirectory, with a main window already shown. Teardown closes every open form and
 * deletes the folder. Helpers write summary and per-day XML files in the layout the screens load,
 * and press buttons and find controls by name. Others read private fields by reflection, raise
 * protected mouse handlers, and answer export save dialogs from a timer.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using NUnit.Framework;

namespace ComputerUsageTracker.Tests
{
    /// <summary>
    /// Starts the main window as Program does, over a temporary data folder, and drives the
    /// screens that its buttons open.
    /// </summary>
    public abstract class FormTestBase
    {
        /// <summary>
        /// The key passed to EncryptHelper for every file the helpers encrypt and every file the
        /// tests decrypt.
        /// </summary>
        protected const string Key = "ENCRYPTION_KEY_PLACEHOLDER";
        /// <summary>
        /// The prefix of a user's summary file (User + ".xml") and day files (User + "_" + date +
        /// ".xml").
        /// </summary>
        protected static readonly string User = Environment.UserDomainName + "_" + Environment.MachineName + "_" + Environment.UserName;
        /// <summary>
        /// The user as the export rows name it.
        /// </summary>
        protected static readonly string CsvUser = Environment.UserName + "-" + Environment.UserDomainName + "-" + Environment.MachineName;
        protected string DataDir;
        protected frmMain Main;

        [SetUp]
        public void StartProgram()
        {
            // A new GUID-named folder per test, so no test sees files another one wrote.
            DataDir = Path.Combine(Path.GetTempPath(), "cut-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataDir);
            // Set before the main window is built, so every screen it opens works against this
            // folder.
            Module.AppDataDirectory = DataDir;
            Main = new frmMain();
            Main.Show();
        }

        [TearDown]
        public void CloseProgram()
        {
            // Copied to a list first, because each Close removes the form from OpenForms while the
            // loop is still going.
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
            {
                form.Close();
            }
            Directory.Delete(DataDir, true);
        }

        protected static string Date(DateTime day)
        {
            // Eight digits, year then month then day, matching the usageDate values and day-file
            // names.
            return day.ToString("yyyyMMdd");
        }

        /// <summary>
        /// Writes a summary file: one tableDays element per day, with usageDate, usage in seconds
        /// and, where one is given, Comments.
        /// </summary>
        protected void WriteSummary(string user, bool encrypted, params object[] dayUsageComment)
        {
            StringBuilder xml = new StringBuilder("<NewDataSet>");
            // Arguments are read in triples (day, usage seconds, comment or null); for example,
            // (today, 7200, "Busy day") gives one tableDays element with usage 7200 and a Comments
            // element.
            for (int i = 0; i < dayUsageComment.Length; i += 3)
            {
                xml.Append("<tableDays><usageDate>" + Date((DateTime)dayUsageComment[i]) + "</usageDate><usage>" + dayUsageComment[i + 1] + "</usage>");
                xml.Append(dayUsageComment[i + 2] == null ? "" : "<Comments>" + dayUsageComment[i + 2] + "</Comments>");
                xml.Append("</tableDays>");
            }
            string text = xml.Append("</NewDataSet>").ToString();
            // With encrypted false the summary is written as plain XML, which the tests use to
            // check how the program loads and later re-saves such a file.
            File.WriteAllText(Path.Combine(DataDir, user + ".xml"), encrypted ? EncryptHelper.EncryptString(text, Key) : text);
        }

        /// <summary>
        /// Writes an encrypted day file. Each slot is a time id followed by the app ids seen in it.
        /// </summary>
        protected void WriteDay(string user, DateTime day, string[] apps, params int[][] slots)
        {
            StringBuilder xml = new StringBuilder("<NewDataSet>");
            for (int i = 0; i < apps.Length; i++)
            {
                // App ids are 1-based positions in apps, which is how the slots' app ids refer to
                // them.
                xml.Append("<tableApps><appid>" + (i + 1) + "</appid><filepath>" + apps[i] + "</filepath><appimage>x</appimage></tableApps>");
            }
            foreach (int[] slot in slots)
            {
                // A slot {540, 1, 2} becomes timeid 540 with appsids "1|2".
                xml.Append("<TableAppsTime><timeid>" + slot[0] + "</timeid><appsids>" + string.Join("|", slot.Skip(1)) + "</appsids></TableAppsTime>");
            }
            xml.Append("</NewDataSet>");
            // Day files are always written encrypted.
            File.WriteAllText(Path.Combine(DataDir, user + "_" + Date(day) + ".xml"), EncryptHelper.EncryptString(xml.ToString(), Key));
        }

        /// <summary>
        /// Slots first..last-1, each with the given app ids.
        /// </summary>
        protected static int[][] Slots(int first, int last, params int[] appIds)
        {
            // The last id is exclusive: Slots(540, 570, 1, 2) gives 30 arrays, {540, 1, 2} through
            // {569, 1, 2}, and equal bounds give none.
            return Enumerable.Range(first, last - first).Select(id => new[] { id }.Concat(appIds).ToArray()).ToArray();
        }

        protected static T Open<T>(Form owner, string button) where T : Form
        {
            Click(owner, button);
            // The latest form of type T among those open; this throws if the click opened none.
            return Application.OpenForms.OfType<T>().Last();
        }

        protected static void Click(Form form, string button)
        {
            ((Button)Control(form, button)).PerformClick();
        }

        protected static Control Control(Form form, string name)
        {
            // Searches nested containers too; Single throws when the name matches no control or
            // several.
            return form.Controls.Find(name, true).Single();
        }

        protected static DateTimePicker Picker(Form form)
        {
            // Every screen under test names its date picker dpReport.
            return (DateTimePicker)Control(form, "dpReport");
        }

        protected static string Text(Form form, string name)
        {
            return Control(form, name).Text;
        }

        protected static T Get<T>(object target, string field)
        {
            // Finds public or non-public instance fields declared on the runtime type; a missing
            // name leaves info null, so GetValue throws.
            FieldInfo info = target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            return (T)info.GetValue(target);
        }

        /// <summary>
        /// Moves or clicks the mouse over a control, as the user's pointer does.
        /// </summary>
        protected static void Mouse(Control control, string what, Point at, int clicks = 1)
        {
            // Calls a protected Control handler such as OnMouseMove or OnMouseClick by name, so
            // the form's handlers run without a real pointer. The point is in the control's client
            // coordinates, with the left button and a wheel delta of 0.
            MethodInfo raise = typeof(Control).GetMethod(what, BindingFlags.Instance | BindingFlags.NonPublic);
            raise.Invoke(control, new object[] { new MouseEventArgs(MouseButtons.Left, clicks, at.X, at.Y, 0) });
        }

        /// <summary>
        /// Clicks an export button and answers its save dialog with the given file.
        /// </summary>
        protected static void SaveAs(Form form, string button, string file)
        {
            // The export button blocks until its modal dialog closes, and a Windows Forms timer
            // ticks inside that dialog's message loop, so the dialog can be filled while Click is
            // still running.
            Timer timer = new Timer { Interval = 200 };
            timer.Tick += delegate
            {
                foreach (Form dialog in Application.OpenForms.Cast<Form>().ToList())
                {
                    // The dialog is recognized as a form that holds a button labelled Save and a
                    // combo box whose text ends with the target's extension, such as ".csv".
                    Button save = Descendants(dialog).OfType<Button>().FirstOrDefault(b => b.Text == "Save");
                    ComboBox name = Descendants(dialog).OfType<ComboBox>().FirstOrDefault(c => c.Text.EndsWith(Path.GetExtension(file)));
                    if (save != null && name != null)
                    {
                        // Stopped before the click, so a later tick cannot fill a second dialog.
                        timer.Stop();
                        name.Text = file;
                        save.PerformClick();
                    }
                }
            };
            timer.Start();
            Click(form, button);
            // Reached only after the dialog has closed and the button's handler has returned.
            timer.Dispose();
        }

        static IEnumerable<Control> Descendants(Control parent)
        {
            // Depth-first: each child is yielded before its own descendants.
            foreach (Control child in parent.Controls)
            {
                yield return child;
                foreach (Control grandchild in Descendants(child))
                {
                    yield return grandchild;
                }
            }
        }
    }
}
