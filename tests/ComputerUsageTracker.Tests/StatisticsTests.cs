/*
 * Checks the month and week statistics screens for the current user and for all users, along with
 * navigation, sorting and export. SetUp writes day files in which the same app has different ids
 * on different days, so that totals must be merged across days.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using NUnit.Framework;
using OfficeOpenXml;

namespace ComputerUsageTracker.Tests
{
    public class StatisticsTests : FormTestBase
    {
        static readonly DateTime Month = new DateTime(2025, 3, 1);
        static readonly string[] Apps = { "C:/Apps/editor.exe", "C:/Apps/notepad.exe", "C:/Apps/calc.exe" };
        /// <summary>
        /// A second user's file prefix, built the same way as User but with a fixed name.
        /// </summary>
        static readonly string Alice = Environment.UserDomainName + "_" + Environment.MachineName + "_alice";

        /// <summary>
        /// The current user on the 3rd, 4th and 11th, with calc never used; alice on the 4th.
        /// The 11th numbers its apps anew: calc is 1 and editor 2, notepad's id of the 3rd.
        /// </summary>
        [SetUp]
        public void WriteTwoUsers()
        {
            // The current user's summary has 2 h on the 3rd, 1 h on the 4th and 1.5 h on the 11th.
            WriteSummary(User, true, Month.AddDays(2), 7200, null, Month.AddDays(3), 3600, null, Month.AddDays(10), 5400, null);
            // On the 3rd, editor runs in slots 480..569 (90 min) and notepad in 540..569 (30 min);
            // calc is listed but never used.
            WriteDay(User, Month.AddDays(2), Apps, Slots(480, 540, 1).Concat(Slots(540, 570, 1, 2)).ToArray());
            // On the 11th, id 2 is editor, giving 30 minutes in slots 600..629.
            WriteDay(User, Month.AddDays(10), new[] { Apps[2], Apps[0] }, Slots(600, 630, 2));
            // The second user's summary is plain, with 30 min on the 4th.
            WriteSummary(Alice, false, Month.AddDays(3), 1800, null);
            // The second user's only app in use is the first listed, in slots 700..729.
            WriteDay(Alice, Month.AddDays(3), new[] { "C:/Games/game.exe", "C:/Apps/calc.exe" }, Slots(700, 730, 1));
        }

        frmStatistics OpenOn(string button, DateTime day)
        {
            frmStatistics statistics = Open<frmStatistics>(Main, button);
            Picker(statistics).Value = day;
            return statistics;
        }

        static string[] Top(frmStatistics statistics)
        {
            return Get<List<string>>(statistics, "appTopFilenames").ToArray();
        }

        [Test]
        public void MonthStatisticsOfTheCurrentUser()
        {
            frmStatistics statistics = OpenOn("btnMonthStatistics", Month.AddDays(19));

            // Picking the 20th snaps the picker back to the month's first day.
            Assert.AreEqual(Month, Picker(statistics).Value.Date);
            // 2 h + 1 h + 1.5 h = 4.5 h, which averages to 1.5 h over the three days with usage.
            Assert.AreEqual("04:30:00", Text(statistics, "lblMonthTotal"));
            Assert.AreEqual("01:30:00", Text(statistics, "lblMonthAverage"));
            // Day starts 480 (08:00) and 600 (10:00) average to 540, which is 09:00.
            Assert.AreEqual("09:00:00", Text(statistics, "lblAverageUsageStartTime"));
            // Last slots 569 and 629 average to 599, which is 09:59.
            Assert.AreEqual("09:59:00", Text(statistics, "lblAverageUsageEndTime"));
            // Editor's 90 min on the 3rd and 30 min on the 11th merge by path into 120, despite
            // its different ids.
            Assert.AreEqual(new[] { "calc.exe", "notepad.exe", "editor.exe" }, Top(statistics));
            Assert.AreEqual(new[] { 0, 30, 120 }, Get<List<int>>(statistics, "appTopTotalTimes").ToArray());
            // TotalUsageTime equals editor's 120 minutes.
            Assert.AreEqual(120, Get<int>(statistics, "TotalUsageTime"));
        }

        [Test]
        public void WeekStatisticsOfTheCurrentUser()
        {
            DateTime weekStart = Month.AddDays(3);
            while (weekStart.DayOfWeek != System.Globalization.DateTimeFormatInfo.CurrentInfo.FirstDayOfWeek) weekStart = weekStart.AddDays(-1);

            // A day file for today with 40 slots of notepad, so the screen opened on the current
            // week reports 40 minutes.
            WriteDay(User, DateTime.Today, new[] { Apps[1] }, Slots(60, 100, 1));
            frmStatistics statistics = Open<frmStatistics>(Main, "btnWeekStatistics");
            Assert.AreEqual(40, Get<int>(statistics, "TotalUsageTime"));

            // Picking the 4th snaps the picker back to the culture's first day of that week.
            Picker(statistics).Value = Month.AddDays(3);

            Assert.AreEqual(weekStart, Picker(statistics).Value.Date);
            Assert.AreEqual("Total Week Usage : ", Text(statistics, "lblTotalMonthDesc"));
            // 2 h on the 3rd plus 1 h on the 4th, which averages to 01:30:00 over the two days.
            Assert.AreEqual("03:00:00", Text(statistics, "lblMonthTotal"));
            Assert.AreEqual("01:30:00", Text(statistics, "lblMonthAverage"));
            Assert.AreEqual("08:00:00", Text(statistics, "lblAverageUsageStartTime"));
            // Only the 3rd has a day file, so its first and last slots (480 and 569) give the
            // times.
            Assert.AreEqual("09:29:00", Text(statistics, "lblAverageUsageEndTime"));
            Assert.AreEqual(new[] { 0, 30, 90 }, Get<List<int>>(statistics, "appTopTotalTimes").ToArray());
            // Summary rows carry a "Total Usage " prefix before the app name.
            StringAssert.Contains(",Total Usage editor.exe," + CsvUser + ",01:30:00,90,C:/Apps/editor.exe", Get<string>(statistics, "csvStr"));
        }

        [Test]
        public void AllUsersGetOneBlockEachAndTheirSummedTotals()
        {
            frmStatistics month = OpenOn("btnMonthStatisticsAllUsers", Month);
            List<string> users = month.lstUserName;

            CollectionAssert.AreEquivalent(new[] { Environment.UserName, "alice" }, users);
            // Per-user start and end are slot ids, here the second user's 700 and 729.
            Assert.AreEqual(700, month.lstUserStartTime[users.IndexOf("alice")]);
            Assert.AreEqual(729, month.lstUserEndTime[users.IndexOf("alice")]);
            Assert.AreEqual(540, month.lstUserStartTime[users.IndexOf(Environment.UserName)]);
            // The value depends on which user's block is built last: 30 for the second user, 120
            // for the current one.
            Assert.AreEqual(users.Last() == "alice" ? 30 : 120, Get<int>(month, "TotalUsageTime"));
            // 4.5 h + 0.5 h = 5 h; spread over four user-days, that averages to 01:15:00.
            Assert.AreEqual("05:00:00", Text(month, "lblMonthTotal"));
            Assert.AreEqual("01:15:00", Text(month, "lblMonthAverage"));
            // Stacking one block per user makes the picture taller than the panel's client area.
            Assert.Greater(Get<PictureBox>(month, "pic").Height, Control(month, "flowLayoutPanel1").ClientSize.Height);

            frmStatistics week = OpenOn("btnWeekStatisticsAllUsers", Month.AddDays(10));
            Assert.AreEqual(2, week.lstUserName.Count);
            // A user with no usage in the week gets a start of 0.
            Assert.AreEqual(0, week.lstUserStartTime[week.lstUserName.IndexOf("alice")]);
            Assert.AreEqual(week.lstUserName.Last() == "alice" ? 0 : 30, Get<int>(week, "TotalUsageTime"));
            // Only the 11th falls in this week, so the total and the average are both 1.5 h.
            Assert.AreEqual("01:30:00", Text(week, "lblMonthTotal"));
            Assert.AreEqual("01:30:00", Text(week, "lblMonthAverage"));
        }

        [Test]
        public void PreviousNextAndTheSortBoxBuildTheReportAgain()
        {
            frmStatistics statistics = OpenOn("btnMonthStatistics", Month);

            Click(statistics, "btnNext");
            // The following month has no data, so the labels show "0", the start list holds a
            // single 0 and no apps are listed.
            Assert.AreEqual("0", Text(statistics, "lblMonthTotal"));
            Assert.AreEqual("0", Text(statistics, "lblAverageUsageStartTime"));
            Assert.AreEqual("0", Text(statistics, "lblAverageUsageEndTime"));
            Assert.AreEqual(new decimal[] { 0 }, statistics.lstUserStartTime.ToArray());
            Assert.IsEmpty(Top(statistics));

            Click(statistics, "btnPrevious");
            // Previous rebuilds the first month with its 540 start.
            Assert.AreEqual(new decimal[] { 540 }, statistics.lstUserStartTime.ToArray());
            Assert.AreEqual("09:59:00", Text(statistics, "lblAverageUsageEndTime"));

            ((ComboBox)Control(statistics, "cmbSort")).SelectedIndex = 3;
            // Index 3 orders by total descending (120, 30, 0), and index 0 orders by name.
            Assert.AreEqual(new[] { "editor.exe", "notepad.exe", "calc.exe" }, Top(statistics));
            ((ComboBox)Control(statistics, "cmbSort")).SelectedIndex = 0;
            Assert.AreEqual(new[] { "calc.exe", "editor.exe", "notepad.exe" }, Top(statistics));
        }

        [Test]
        public void ExportsTheSummaryRowsThenTheDayRows()
        {
            frmStatistics statistics = OpenOn("btnMonthStatistics", Month);
            string csv = Path.Combine(DataDir, "month.csv");
            string xlsx = Path.Combine(DataDir, "month.xlsx");

            SaveAs(statistics, "btnExportCSV", csv);
            SaveAs(statistics, "btnExportExcel", xlsx);

            string[] rows = File.ReadAllLines(csv);
            // Three summary rows dated the month's first day come before the per-day rows.
            Assert.AreEqual(9, rows.Length);
            // The "Total Usage" rows carry each app's month-wide total, such as editor's 120.
            Assert.AreEqual("2025/03/01,Total Usage editor.exe," + CsvUser + ",02:00:00,120,C:/Apps/editor.exe", rows[0]);
            Assert.AreEqual("2025/03/01,Total Usage calc.exe," + CsvUser + ",00:00:00,0,C:/Apps/calc.exe", rows[2]);
            Assert.AreEqual("2025/03/03,editor.exe," + CsvUser + ",01:30:00,90,C:/Apps/editor.exe", rows[3]);
            // Editor's row for the 11th sits at index 6, and the sheet's seventh row matches it.
            Assert.AreEqual("2025/03/11,editor.exe," + CsvUser + ",00:30:00,30,C:/Apps/editor.exe", rows[6]);
            using (ExcelPackage package = new ExcelPackage(new FileInfo(xlsx)))
            {
                ExcelWorksheet sheet = package.Workbook.Worksheets[1];
                Assert.AreEqual(9, sheet.Dimension.Rows);
                Assert.AreEqual(rows[6].Split(','), Enumerable.Range(1, 6).Select(col => sheet.Cells[7, col].Text).ToArray());
            }
        }
    }
}
