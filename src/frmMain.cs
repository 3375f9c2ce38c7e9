/*
 * Main window: each of its five buttons opens a new, non-modal report or statistics window, and
 * each statistics button passes the enum mode that window runs in. The constructor publishes the
 * window through the static Instance and works out the sampling interval from the settings.
 */
using System;
using System.Windows.Forms;

namespace ComputerUsageTracker
{
    public partial class frmMain : Form
    {
        /// <summary>
        /// Set by the constructor, so it holds the most recently built main window and is null
        /// until one exists.
        /// </summary>
        public static frmMain Instance = null;

        /// <summary>
        /// The sampling interval in seconds, the length of one time slot in the day files.
        /// </summary>
        public int IdleTimeSecs { get; set; }

        public frmMain()
        {
            InitializeComponent();
            Instance = this;
            // Minutes and seconds from the settings combined into seconds; for example, 1 min and
            // 0 s give 60, the value StartTests expects.
            IdleTimeSecs = (60 * Properties.Settings.Default.ActiveIdleTimeMin) +
                           Properties.Settings.Default.ActiveIdleTimeSecs;
        }

        private void btnUsageReport_Click(object sender, EventArgs e)
        {
            // A fresh window on every click, so repeated clicks open several copies side by side.
            new frmReport().Show();
        }

        private void btnMonthStatistics_Click(object sender, EventArgs e)
        {
            new frmStatistics(frmStatistics.StatisticsEnum.MonthStatistics).Show();
        }

        private void btnWeekStatistics_Click(object sender, EventArgs e)
        {
            new frmStatistics(frmStatistics.StatisticsEnum.WeekStatistics).Show();
        }

        private void btnMonthStatisticsAllUsers_Click(object sender, EventArgs e)
        {
            new frmStatistics(frmStatistics.StatisticsEnum.MonthStatisticsAllUsers).Show();
        }

        private void btnWeekStatisticsAllUsers_Click(object sender, EventArgs e)
        {
            new frmStatistics(frmStatistics.StatisticsEnum.WeekStatisticsAllUsers).Show();
        }
    }
}
