/*
 * Checks the per-day application usage window that opens from the usage report: the app names,
 * per-app minute totals, first and last used time, chart size, sort box, day navigation, hover
 * tooltip and CSV/Excel export. SetUp writes one day with three apps and the following day with
 * one, using the FormTestBase file helpers. The tests then read the window's private fields and
 * methods by reflection.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using NUnit.Framework;
using OfficeOpenXml;

namespace ComputerUsageTracker.Tests
{
    public class AppsReportTests : FormTestBase
    {
        static readonly DateTime Day = new DateTime(2025, 3, 3);
        static readonly string[] Apps = { "C:/Apps/editor.exe", "C:/Apps/notepad.exe", "C:/Apps/browser.exe" };

        [SetUp]
        public void WriteTwoDays()
        {
            // Summary for the day: 10800 s, that is 3 h, stored encrypted with no comment.
            WriteSummary(User, true, Day, 10800, null);
            // editor 08:00-09:59, notepad beside it 09:00-09:29, browser 10:00-10:59.
            WriteDay(User, Day, Apps, Slots(480, 540, 1).Concat(Slots(540, 570, 1, 2)).Concat(Slots(570, 600, 1)).Concat(Slots(600, 660, 3)).ToArray());
            // The following day: editor alone in slots 600..609, ten minutes in all.
            WriteDay(User, Day.AddDays(1), new[] { Apps[0] }, Slots(600, 610, 1));
        }

        /// <summary>
        /// Opens the usage report on a day, which selects it, and its application usage.
        /// </summary>
        frmAppsReport OpenApps(int daysFromDay = 0)
        {
            frmReport report = Open<frmReport>(Main, "btnUsageReport");
            // Setting the picker selects that day on the report, and the apps window then opens on
            // it.
            Picker(report).Value = Day.AddDays(daysFromDay);
            return Open<frmAppsReport>(report, "btnApplicationUsage");
        }

        static string[] Names(frmAppsReport apps)
        {
            // The names are file names without their folder, in the order the window currently
            // lists them.
            return Get<List<string>>(apps, "appFilenames").ToArray();
        }

        static string Call(frmAppsReport apps, string method)
        {
            // Invokes a private, parameterless instance method that returns a string.
            return (string)typeof(frmAppsReport).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(apps, null);
        }

        [Test]
        public void ShowsEachAppOfTheDay()
        {
            frmAppsReport apps = OpenApps();

            // Slot ids count minutes from midnight, so editor has 480..599 = 120, notepad 540..569
            // = 30 and browser 600..659 = 60; the opening order is by name.
            Assert.AreEqual(new[] { "browser.exe", "editor.exe", "notepad.exe" }, Names(apps));
            Assert.AreEqual(new[] { 60, 120, 30 }, Get<List<int>>(apps, "appTotalTimes").ToArray());
            // One entry per minute from 08:00 to 10:59, which is 659 - 480 + 1 = 180.
            Assert.AreEqual(180, Get<List<int>>(apps, "appTotalUsage").Count);
            Assert.AreEqual("08:00:00", Call(apps, "GetUsageStartTime"));
            Assert.AreEqual("10:59:00", Call(apps, "GetUsageEndTime"));
            // Each app in the day files has "x" as its appimage, and the window keeps no icon for
            // any of them.
            Assert.IsTrue(Get<List<Bitmap>>(apps, "appIcons").All(icon => icon == null));
            // 180 pixels for three apps, compared with 90 for a day that has no apps.
            Assert.AreEqual(30 * 6, Get<PictureBox>(apps, "pic").Image.Height);
        }

        [Test]
        public void TheSortBoxOrdersTheApps()
        {
            frmAppsReport apps = OpenApps();
            ComboBox sort = (ComboBox)Control(apps, "cmbSort");

            // Index 1 orders by name descending, index 2 by total ascending (30, 60, 120), and
            // index 3 by total descending.
            sort.SelectedIndex = 1;
            Assert.AreEqual(new[] { "notepad.exe", "editor.exe", "browser.exe" }, Names(apps));
            sort.SelectedIndex = 2;
            Assert.AreEqual(new[] { "notepad.exe", "browser.exe", "editor.exe" }, Names(apps));
            sort.SelectedIndex = 3;
            // The totals list is reordered together with the names.
            Assert.AreEqual(new[] { "editor.exe", "browser.exe", "notepad.exe" }, Names(apps));
            Assert.AreEqual(new[] { 120, 60, 30 }, Get<List<int>>(apps, "appTotalTimes").ToArray());
        }

        [Test]
        public void PreviousNextAndThePickerLoadOtherDays()
        {
            frmAppsReport apps = OpenApps();

            // Next loads the following day, which has only editor's ten minutes.
            Click(apps, "btnNext");
            Assert.AreEqual(new[] { "editor.exe" }, Names(apps));
            Assert.AreEqual(new[] { 10 }, Get<List<int>>(apps, "appTotalTimes").ToArray());

            Click(apps, "btnPrevious");
            Assert.AreEqual(3, Names(apps).Length);

            // A day with no day file leaves the list empty, the data set null and the picture at
            // its base height.
            Picker(apps).Value = Day.AddDays(2);
            Assert.IsEmpty(Names(apps));
            Assert.IsNull(Get<object>(apps, "ds"));
            Assert.AreEqual(90, Get<PictureBox>(apps, "pic").Image.Height);
        }

        [Test]
        public void HoveringAGreenBarShowsTheClockTimeOfItsSlot()
        {
            // The day before has a shorter name, so its bars start further left and cover every
            // pixel of the day's bars.
            WriteDay(User, Day.AddDays(-1), new[] { "C:/x" }, Slots(0, 1440, 1));
            // The window opens on the day before and Next then moves to Day, so the bars are drawn
            // at the left offset that the day before's shorter app name gives.
            frmAppsReport apps = OpenApps(-1);
            Click(apps, "btnNext");
            PictureBox pic = Get<PictureBox>(apps, "pic");
            Bitmap image = (Bitmap)pic.Image;

            // Scans column by column, so the first ForestGreen pixel found is the leftmost bar
            // pixel, which belongs to Day's earliest slot, 480 (08:00).
            Point bar = Enumerable.Range(0, image.Width).SelectMany(x => Enumerable.Range(0, image.Height).Select(y => new Point(x, y)))
                .First(point => image.GetPixel(point.X, point.Y).ToArgb() == Color.ForestGreen.ToArgb());
            Mouse(pic, "OnMouseMove", bar);

            Assert.AreEqual("08:00:00", Get<ToolTip>(apps, "ToolTip").GetToolTip(pic));
            // A drag out of the picture keeps the mouse captured there.
            Assert.DoesNotThrow(() => Mouse(pic, "OnMouseMove", new Point(image.Width + 10, -10)));
        }

        [Test]
        public void ExportsOneRowPerAppOfTheDayShown()
        {
            frmAppsReport apps = OpenApps();
            ((ComboBox)Control(apps, "cmbSort")).SelectedIndex = 3;
            // Sort index 3 and a move to the next day both come before the picker returns to Day,
            // and the export must still reflect Day.
            Click(apps, "btnNext");
            // A day picked in the calendar keeps the time of the day shown before.
            Picker(apps).Value = Day.AddHours(9);
            string csv = Path.Combine(DataDir, "apps.csv");
            string xlsx = Path.Combine(DataDir, "apps.xlsx");

            // Each export button opens a save dialog, which SaveAs answers with the target path.
            SaveAs(apps, "btnExportCSV", csv);
            SaveAs(apps, "btnExportExcel", xlsx);

            string[] rows = File.ReadAllLines(csv);
            // Rows follow the day file's app order (editor, notepad, browser), not the order
            // chosen in the sort box. Each row holds the date, name, user, time as hh:mm:ss,
            // minutes and full path; for example, 120 minutes gives 02:00:00.
            Assert.AreEqual(new[]
            {
                "2025/03/03,editor.exe," + CsvUser + ",02:00:00,120,C:/Apps/editor.exe",
                "2025/03/03,notepad.exe," + CsvUser + ",00:30:00,30,C:/Apps/notepad.exe",
                "2025/03/03,browser.exe," + CsvUser + ",01:00:00,60,C:/Apps/browser.exe"
            }, rows);
            using (ExcelPackage package = new ExcelPackage(new FileInfo(xlsx)))
            {
                // EPPlus numbers its worksheets from 1 here, so this is the single sheet.
                ExcelWorksheet sheet = package.Workbook.Worksheets[1];
                Assert.AreEqual(3, sheet.Dimension.Rows);
                // The sheet's third row matches the third CSV line cell by cell.
                Assert.AreEqual(rows[2].Split(','), Enumerable.Range(1, 6).Select(col => sheet.Cells[3, col].Text).ToArray());
            }
        }
    }
}
