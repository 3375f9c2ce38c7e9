/*
 * Checks that each main-window button opens the right screen, that the sampling interval comes
 * from the settings, and that encryption round-trips and rejects text it did not produce.
 */
using System;
using System.Windows.Forms;
using NUnit.Framework;

namespace ComputerUsageTracker.Tests
{
    public class StartTests : FormTestBase
    {
        [Test]
        public void EachButtonOfTheMainWindowOpensItsScreen()
        {
            WriteSummary(User, true, DateTime.Today, 3600, null);

            // IdleTimeSecs is 60 with the settings this test runs under.
            Assert.AreEqual(60, Main.IdleTimeSecs);
            Assert.AreEqual("Weekly Usage Report", Text(Open<frmReport>(Main, "btnUsageReport"), "label1"));
            // "&&" in a label's text shows a single "&", because a lone "&" marks a mnemonic.
            Assert.AreEqual("Month Statistics && Top 10 Used Applications", Text(Open<frmStatistics>(Main, "btnMonthStatistics"), "lblTitle"));
            Assert.AreEqual("Statistics for Week && Top 10 Used Applications", Text(Open<frmStatistics>(Main, "btnWeekStatistics"), "lblTitle"));
            Assert.AreEqual("Month Statistics for All Users && Top 10 Used Applications", Text(Open<frmStatistics>(Main, "btnMonthStatisticsAllUsers"), "lblTitle"));
            frmStatistics week = Open<frmStatistics>(Main, "btnWeekStatisticsAllUsers");
            Assert.AreEqual("Week Statistics for All Users && Top 10 Used Applications", Text(week, "lblTitle"));
            Assert.AreEqual("Total Week Usage for All Users : ", Text(week, "lblTotalMonthDesc"));
            // Five screens are open besides the main window.
            Assert.AreEqual(5, Application.OpenForms.Count - 1);
        }

        [Test]
        public void EncryptionRoundTripsAndRejectsPlainXml()
        {
            string xml = "<NewDataSet><tableDays><usageDate>20261214</usageDate><usage>60</usage></tableDays></NewDataSet>";
            string encrypted = EncryptHelper.EncryptString(xml, Key);

            Assert.AreNotEqual(xml, encrypted);
            Assert.AreEqual(xml, EncryptHelper.DecryptString(encrypted, Key));
            // Plain XML passed to DecryptString fails with a FormatException.
            Assert.Catch<FormatException>(() => EncryptHelper.DecryptString(xml, Key));
        }
    }
}
