/*
 * Checks the weekly usage report: which week and day it opens on, the bar labels, week and month
 * totals, clicking and hovering bars, and moving between weeks. It also covers saving the comment
 * on close, opening application usage for the selected day, and the chart scale. Bars are indexed
 * 0..6 from the first day of the week shown.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using NUnit.Framework;

namespace ComputerUsageTracker.Tests
{
    public class ReportTests : FormTestBase
    {
        // A Monday; the date picker makes the picked day the first bar.
        static readonly DateTime Picked = new DateTime(2025, 3, 3);

        frmReport OpenReport()
        {
            return Open<frmReport>(Main, "btnUsageReport");
        }

        frmReport OpenWeek(DateTime first)
        {
            frmReport report = OpenReport();
            Picker(report).Value = first;
            return report;
        }

        static Point Bar(frmReport report, int day)
        {
            // Centre of the bar's rectangle; for example, a bar at (10, 20) of size 30×40 gives
            // (25, 40).
            Rectangle bar = Get<Rectangle[]>(report, "ReportRectangles")[day];
            return new Point(bar.X + bar.Width / 2, bar.Y + bar.Height / 2);
        }

        static string ShortDate(DateTime day)
        {
            // The bar label: month/day, a newline, then the current culture's abbreviated day
            // name.
            return day.ToString("MM/dd", CultureInfo.InvariantCulture) + "\n" + DateTimeFormatInfo.CurrentInfo.GetAbbreviatedDayName(day.DayOfWeek);
        }

        [Test]
        public void OpensOnThisWeekWithTodaySelected()
        {
            DateTime today = DateTime.Today;
            DateTime weekStart = today;
            while (weekStart.DayOfWeek != DateTimeFormatInfo.CurrentInfo.FirstDayOfWeek) weekStart = weekStart.AddDays(-1);
            // Today has 2 h and a comment, and the same weekday one week earlier has 1 h with no
            // comment.
            WriteSummary(User, true, today, 7200, "Busy day", today.AddDays(-7), 3600, null);

            frmReport report = OpenReport();

            string[] bars = Get<string[]>(report, "ReportShortDate");
            for (int i = 0; i < 7; i++) Assert.AreEqual(ShortDate(weekStart.AddDays(i)), bars[i]);
            // SelectedDay is today's offset from the start of the week.
            Assert.AreEqual((today - weekStart).Days, Get<int>(report, "SelectedDay"));
            Assert.AreEqual("02:00:00", Text(report, "lblWeekUsage"));
            // The earlier day counts toward the month total only when it falls in the week start's
            // month: 2 h + 1 h = 03:00:00, otherwise 02:00:00.
            Assert.AreEqual(today.AddDays(-7).Month == weekStart.Month ? "03:00:00" : "02:00:00", Text(report, "lblMonthUsage"));
            Assert.AreEqual("02:00:00", Text(report, "lblUsage"));
            Assert.AreEqual(ShortDate(today), Text(report, "lblReportDay"));
            Assert.AreEqual("Busy day", Text(report, "txtComments"));
        }

        [Test]
        public void ClickingABarShowsItsDayAndHoveringShowsItsUsage()
        {
            // Bar 0 has 3600 s and bar 2 has 5400 s, which is 01:30:00.
            WriteSummary(User, true, Picked, 3600, "First", Picked.AddDays(2), 5400, "Third");
            frmReport report = OpenWeek(Picked);
            Control pic = Control(report, "pic");

            Mouse(pic, "OnMouseClick", Bar(report, 2));
            Assert.AreEqual("01:30:00", Text(report, "lblUsage"));
            Assert.AreEqual(ShortDate(Picked.AddDays(2)), Text(report, "lblReportDay"));
            Assert.AreEqual("Third", Text(report, "txtComments"));

            ToolTip tip = Get<ToolTip>(report, "toolTip1");
            Mouse(pic, "OnMouseMove", Bar(report, 0));
            // The tooltip is the usage, a blank line, then the bar's label.
            Assert.AreEqual("01:00:00\n\n" + ShortDate(Picked), tip.GetToolTip(pic));
            // A point that lies over no bar clears the tooltip.
            Mouse(pic, "OnMouseMove", new Point(1, 1));
            Assert.IsEmpty(tip.GetToolTip(pic));
        }

        [Test]
        public void PreviousNextAndThePickerLoadAnotherWeek()
        {
            // Three consecutive weeks with 1 h, 2 h and 0.5 h; the month total of 03:30:00 counts
            // all three.
            WriteSummary(User, true, Picked, 3600, null, Picked.AddDays(7), 7200, null, Picked.AddDays(14), 1800, null);
            frmReport report = OpenWeek(Picked.AddDays(7));
            Assert.AreEqual("02:00:00", Text(report, "lblWeekUsage"));
            Assert.AreEqual("03:30:00", Text(report, "lblMonthUsage"));

            Click(report, "btnPrevious");
            Assert.AreEqual("01:00:00", Text(report, "lblWeekUsage"));
            // Previous moves the picker back seven days, to Picked.
            Assert.AreEqual(Picked, Picker(report).Value.Date);

            Click(report, "btnNext");
            Click(report, "btnNext");
            // Two Nexts land on the third week.
            Assert.AreEqual("00:30:00", Text(report, "lblWeekUsage"));
            Assert.AreEqual("03:30:00", Text(report, "lblMonthUsage"));
        }

        [Test]
        public void CloseSavesTheCommentEncryptedAndTheReportShowsItAgain()
        {
            // The summary is written unencrypted, and only the day two weeks on has a comment.
            WriteSummary(User, false, Picked, 3600, null, Picked.AddDays(14), 3600, "Later");
            frmReport report = OpenWeek(Picked.AddDays(14));
            Assert.AreEqual("Later", Text(report, "txtComments"));
            // The week shown after Previous has no record on the selected day, so nothing is bound.
            Click(report, "btnPrevious");
            Assert.AreEqual(ShortDate(Picked.AddDays(7)), Text(report, "lblReportDay"));
            Assert.IsEmpty(Text(report, "txtComments"));
            // Back to Picked's week, where the selected day has a record that the typed comment
            // can bind to.
            Click(report, "btnPrevious");
            Control(report, "txtComments").Text = "Worked late";
            // Closing writes the summary back to disk.
            Click(report, "btnClose");

            XmlDocument saved = new XmlDocument();
            // The file is now encrypted although it was read as plain XML.
            saved.LoadXml(EncryptHelper.DecryptString(File.ReadAllText(Path.Combine(DataDir, User + ".xml")), Key));
            Assert.AreEqual("Worked late", saved.SelectSingleNode("//tableDays[usageDate='20250303']/Comments").InnerText);
            Assert.AreEqual("Later", saved.SelectSingleNode("//tableDays[usageDate='20250317']/Comments").InnerText);

            // A new report on that week shows the saved comment again.
            Assert.AreEqual("Worked late", Text(OpenWeek(Picked), "txtComments"));
        }

        [Test]
        public void ApplicationUsageOpensForTheSelectedDay()
        {
            // Usage only on bars 2 and 4 of Picked's week.
            WriteSummary(User, true, Picked.AddDays(2), 3600, null, Picked.AddDays(4), 3600, null);
            frmReport report = OpenWeek(Picked);

            // A single click selects bar 2, and the apps window then opens on that day.
            Mouse(Control(report, "pic"), "OnMouseClick", Bar(report, 2));
            Assert.AreEqual(Picked.AddDays(2), Picker(Open<frmAppsReport>(report, "btnApplicationUsage")).Value.Date);

            // A double click on bar 4 opens the apps window directly; the double click is what
            // makes it the last open form.
            Mouse(Control(report, "pic"), "OnMouseDoubleClick", Bar(report, 4), 2);
            Form apps = Application.OpenForms[Application.OpenForms.Count - 1];
            Assert.IsInstanceOf<frmAppsReport>(apps);
            Assert.AreEqual(Picked.AddDays(4), Picker(apps).Value.Date);
        }

        [Test]
        public void TheChartScaleCoversTheWeeksLongestDay()
        {
            // An 11-hour day sets the scale, and a top at or below 0 keeps that bar inside the
            // picture.
            WriteSummary(User, true, Picked.AddDays(1), 11 * 3600, null, Picked.AddDays(2), 3600, null);
            frmReport report = OpenWeek(Picked);

            Assert.AreEqual(11, Get<int>(report, "MaxHours"));
            Assert.GreaterOrEqual(Get<Rectangle[]>(report, "ReportRectangles")[1].Top, 0);
        }
    }
}
