using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.OleDb;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml;

namespace ComputerUsageTracker
{
    /// <summary>
    /// All report state lives in instance fields that the load methods fill and the draw methods
    /// read, so the values are only consistent once a full ShowReport pass has finished.
    /// </summary>
    public class frmStatistics : CustomForm
    {
        /// <summary>
        /// Month values report the calendar month holding the chosen date, and week values the
        /// seven days from the current culture's first day of the week; the AllUsers values repeat
        /// that report once per user file found by FillUsers and stack the results.
        /// </summary>
        public enum StatisticsEnum
        {
            MonthStatistics,
            WeekStatistics,
            MonthStatisticsAllUsers,
            WeekStatisticsAllUsers
        }

        #region Constructors
        /// <summary>
        /// Set once in the constructor; every choice between month and week, and between one user
        /// and all users, tests it.
        /// </summary>
        StatisticsEnum StatisticsType;

        /// <summary>
        /// Seven-slot arrays indexed by day offset; GetReportUsage fills ReportDates and
        /// sReportDates with its start date plus 0 to 6 days, as DateTime and as yyyyMMdd text.
        /// </summary>
        DateTime[] ReportDates = new DateTime[7];
        string[] sReportDates = new string[7];
        int[] ReportUsage = new int[7];
        TimeSpan[] ReportUsageTimeSpan = new TimeSpan[7];
        Rectangle[] ReportRectangles = new Rectangle[7];
        string[] ReportShortDate = new string[7];
        int SelectedDay = -1;
        /// <summary>
        /// Anchor of the shown period: navigation shifts it, GetReportUsage snaps it to day 1 of
        /// the month or to the week start, and resize and sort changes redraw from it.
        /// </summary>
        DateTime FirstReportDay = DateTime.Now;
        /// <summary>
        /// Written by the week branch of GetReportUsage and read by the week branch of
        /// GetReportApps, so the usage load has to run first.
        /// </summary>
        DateTime FirstDayOfWeek = DateTime.Now;

        /// <summary>
        /// Identity whose files are read; GetReportUsage overwrites all three, so after an
        /// all-users pass they name the last user in the list.
        /// </summary>
        string UserName = "";
        string MachineName = "";
        string UserDomainName = "";

        /// <summary>
        /// Sets the identity, the tick length and the labels; no file is read until the Load event
        /// calls ShowReport.
        /// </summary>
        public frmStatistics(StatisticsEnum statenum)
        {
            InitializeComponent();

            UserDomainName = Environment.UserDomainName;
            MachineName = Environment.MachineName;
            UserName = Environment.UserName;

            StatisticsType = statenum;

            // Seconds per recorded tick, minutes and seconds settings combined: 1 minute and 30
            // seconds give 90. It is stored on the shared frmMain instance, and tick counts from
            // the day files are multiplied by it to get seconds.
            frmMain.Instance.IdleTimeSecs = (60 * Properties.Settings.Default.ActiveIdleTimeMin) +
                                             Properties.Settings.Default.ActiveIdleTimeSecs;

            // MonthStatistics takes none of these branches and keeps the label texts set by the
            // designer resources.
            if (StatisticsType == StatisticsEnum.WeekStatistics)
            {
                lblTitle.Text = TranslateHelper.Translate("Statistics for Week");
                lblAverageMonthDesc.Text = TranslateHelper.Translate("Average Week Usage") + " : ";
                lblTotalMonthDesc.Text = TranslateHelper.Translate("Total Week Usage") + " : ";
            }
            else if (StatisticsType == StatisticsEnum.MonthStatisticsAllUsers)
            {
                lblTitle.Text = TranslateHelper.Translate("Month Statistics for All Users");
                lblAverageMonthDesc.Text = TranslateHelper.Translate("Average Month Usage for All Users") + " : ";
                lblTotalMonthDesc.Text = TranslateHelper.Translate("Total Month Usage for All Users") + " : ";
            }
            else if (StatisticsType == StatisticsEnum.WeekStatisticsAllUsers)
            {
                lblTitle.Text = TranslateHelper.Translate("Week Statistics for All Users");
                lblAverageMonthDesc.Text = TranslateHelper.Translate("Average Week Usage for All Users") + " : ";
                lblTotalMonthDesc.Text = TranslateHelper.Translate("Total Week Usage for All Users") + " : ";
            }
            // A WinForms label shows && as a single ampersand when mnemonics are on; lblTitle.Text
            // still holds both characters, and the export dialogs copy that text into the
            // suggested file name.
            lblTitle.Text += " && " + TranslateHelper.Translate("Top 10 Used Applications");

            // Centres the title within the form from the current widths: a form 800 wide and a
            // label 300 wide give Left 250.
            lblTitle.Left = Width / 2 - lblTitle.Width / 2;
        }

        /// <summary>
        /// Shows another user's data: the chained constructor runs first with the logged-on
        /// account, then these three fields replace it before Load reads any file.
        /// </summary>
        public frmStatistics(string userDomainName, string machineName, string userName, StatisticsEnum statenum)
            : this(statenum)
        {
            UserDomainName = userDomainName;
            MachineName = machineName;
            UserName = userName;
        }
        #endregion

        #region Events

        private void btnClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// True while a report is being built, so ValueChanged from dpReport and
        /// SelectedIndexChanged from cmbSort, both raised when the code itself assigns those
        /// controls, return at once instead of starting a nested ShowReport.
        /// </summary>
        bool InGetUsage = false;

        /// <summary>
        /// FirstReportDay already sits on day 1 or on the week start after the last report, so
        /// AddMonths(1) lands on day 1 of the next month; ShowReport snaps it again in any case.
        /// </summary>
        private void btnNext_Click(object sender, EventArgs e)
        {
            InGetUsage = true;
            
            TotalUsageTime = 0;

            if (StatisticsType == StatisticsEnum.MonthStatistics || 
                StatisticsType == StatisticsEnum.MonthStatisticsAllUsers)
            {
                FirstReportDay = FirstReportDay.AddMonths(1);
            }
            else if (StatisticsType == StatisticsEnum.WeekStatistics || 
                     StatisticsType == StatisticsEnum.WeekStatisticsAllUsers)
            {
                // A seven-day step keeps the same weekday, so the week start stays aligned.
                FirstReportDay = FirstReportDay.AddDays(7);
            }
            ShowReport(FirstReportDay);

            InGetUsage = false;
        }

        /// <summary>
        /// Mirror of btnNext_Click with negative steps.
        /// </summary>
        private void btnPrevious_Click(object sender, EventArgs e)
        {
            InGetUsage = true;

            TotalUsageTime = 0;

            if (StatisticsType == StatisticsEnum.MonthStatistics ||
                StatisticsType == StatisticsEnum.MonthStatisticsAllUsers)
            {
                FirstReportDay = FirstReportDay.AddMonths(-1);
            }
            else if (StatisticsType == StatisticsEnum.WeekStatistics ||
                     StatisticsType == StatisticsEnum.WeekStatisticsAllUsers)
            {
                FirstReportDay = FirstReportDay.AddDays(-7);
            }
            ShowReport(FirstReportDay);

            InGetUsage = false;
        }

        #endregion

        /// <summary>
        /// Path of the summary file loaded last by GetReportUsage.
        /// </summary>
        string docFilepath = "";
        /// <summary>
        /// Parsed summary document; GetReportUsage only replaces it when asked for a new document.
        /// </summary>
        XmlDocument doc = null;
        
        /// <summary>
        /// Reloads for the form's current identity with newDoc false, reusing the document already
        /// held in doc.
        /// </summary>
        void GetReportUsage(DateTime dtstart)
        {
            GetReportUsage(false, dtstart, UserDomainName, MachineName, UserName);
        }

        /// <summary>
        /// Loads the user's summary file, sets FirstReportDay to the start of the month or week,
        /// and fills the total and average labels from the days of every user read since ShowReport
        /// began. With newDoc false the XmlDocument loaded earlier is reused, so a user switch needs
        /// newDoc true.
        /// </summary>
        void GetReportUsage(bool newDoc, DateTime dtstart, string userDomainName, string machineName, string username)
        {
            // The identity fields are overwritten here so that GetReportApps, which reads them,
            // follows the same user.
            FirstReportDay = dtstart;
            UserDomainName = userDomainName;
            MachineName = machineName;
            UserName = username;

            // Summary file name is domain, machine and user joined by underscores, such as
            // DOMAIN_PC1_user.xml, the same shape FillUsers parses. ReadAllText throws when the
            // file is missing, and nothing in this method catches that.
            string path = userDomainName + "_" + machineName + "_" + username + ".xml";
            path = System.IO.Path.Combine(Module.AppDataDirectory, path);
            docFilepath = path;

            string strLog = System.IO.File.ReadAllText(path);
            try
            {
                // Text that fails to decrypt keeps its raw form, which the parse step below can
                // still try as plain XML.
                strLog = EncryptHelper.DecryptString(strLog, "ENCRYPTION_KEY_PLACEHOLDER");
            }
            catch { }

            // Seven consecutive dates from dtstart, whatever the report type.
            for (int i = 0; i < 7; i++)
            {
                sReportDates[i] = GetReportDate(dtstart.AddDays(i));
                ReportDates[i] = dtstart.AddDays(i);
            }

            // Parsing tries the decrypted text first; if that fails, the file is loaded from disk
            // directly as XML.
            if (newDoc)
            {
                try
                {
                    doc = new XmlDocument();
                    doc.LoadXml(strLog);
                }
                catch
                {
                    doc = new XmlDocument();
                    doc.Load(path);
                }
            }

            if (StatisticsType == StatisticsEnum.MonthStatistics ||
                StatisticsType == StatisticsEnum.MonthStatisticsAllUsers)
            {
                // Counting starts at day 1 whatever day was passed in, and FirstReportDay follows
                // so that navigation and redraws stay on month starts.
                DateTime dtfirst = new DateTime(dtstart.Year, dtstart.Month, 1);
                FirstReportDay = dtfirst;
                
                DateTime dtcur = dtfirst;

                // Setting the picker raises ValueChanged, which returns because every caller has
                // InGetUsage set.
                dpReport.Value = FirstReportDay;

                while (true)
                {
                    if (dtcur.Month != dtfirst.Month) break;

                    // Days are compared at midnight, so today still counts and only later days end
                    // the loop.
                    if (dtcur.CompareTo(DateTime.Now) > 0) break;

                    try
                    {
                        string s = GetReportDate(dtcur);

                        // Finds the tableDays element whose usageDate text equals the yyyyMMdd key
                        // and takes its second child as that day's usage. A day with no element is
                        // skipped, and a day whose value does not parse is dropped by the catch,
                        // so neither adds to nDays.
                        XmlNode node = doc.SelectSingleNode("//tableDays[usageDate/text()=\"" + s + "\"]");

                        if (node != null)
                        {
                            string strUsage = node.ChildNodes[1].InnerText;
                            int nUsage = int.Parse(strUsage);

                            nTotalUsage += nUsage;
                            ++nDays;
                        }
                    }
                    catch { }

                    dtcur = dtcur.AddDays(1);
                }

                // The summary values go to UsageToString without the tick multiplier, so they are
                // read as seconds: 9000 over 3 days shows a total of 02:30:00 and an average of
                // 00:50:00.
                if (nDays == 0)
                {
                    lblMonthTotal.Text = "0";
                    lblMonthAverage.Text = "0";
                }
                else
                {
                    // The average is cut to whole seconds: 10000 over 3 days gives 3333, shown as
                    // 00:55:33.
                    decimal dAllAverage = (decimal)nTotalUsage / nDays;

                    lblMonthTotal.Text = UsageToString(nTotalUsage);
                    lblMonthAverage.Text = UsageToString((int)dAllAverage);
                }
            }
            else if (StatisticsType == StatisticsEnum.WeekStatistics ||
                     StatisticsType == StatisticsEnum.WeekStatisticsAllUsers)
            {
                while (true)
                {
                    // Steps back one day at a time to the current culture's first day of the week;
                    // with Monday first, a Thursday goes back three days. At most six steps are
                    // needed.
                    if (dtstart.DayOfWeek == DateTimeFormatInfo.CurrentInfo.FirstDayOfWeek)
                        break;
                    dtstart = dtstart.AddDays(-1);
                }

                FirstDayOfWeek = dtstart;
                FirstReportDay = FirstDayOfWeek;
                dpReport.Value = FirstReportDay;

                // The seven week days are counted without the stop at today that the month branch
                // uses.
                DateTime dtcur = FirstDayOfWeek;
                for (int i = 0; i < 7; i++)
                {
                    try
                    {
                        string s = GetReportDate(dtcur);

                        XmlNode node = doc.SelectSingleNode("//tableDays[usageDate/text()=\"" + s + "\"]");

                        if (node != null)
                        {
                            string strUsage = node.ChildNodes[1].InnerText;
                            int nUsage = int.Parse(strUsage);

                            nTotalUsage += nUsage;
                            ++nDays;
                        }
                    }
                    catch { }

                    dtcur = dtcur.AddDays(1);
                }

                if (nDays == 0)
                {
                    lblMonthTotal.Text = "0";
                    lblMonthAverage.Text = "0";
                }
                else
                {
                    decimal dAllAverage = (decimal)nTotalUsage / nDays;

                    lblMonthTotal.Text = UsageToString(nTotalUsage);
                    lblMonthAverage.Text = UsageToString((int)dAllAverage);
                }
            }
        }

        /// <summary>
        /// Formats seconds as HH:mm:ss and adds a leading day count once the value reaches a full
        /// day: 3725 gives 01:02:05 and 90061 gives 1:01:01:01.
        /// </summary>
        string UsageToString(int usage)
        {
            TimeSpan tm = new TimeSpan(0, 0, usage);
            if (tm.Days == 0)
            {
                return tm.Hours.ToString("D2") + ":" + tm.Minutes.ToString("D2") + ":" + tm.Seconds.ToString("D2");
            }
            else
            {
                return tm.Days.ToString() + ":" + tm.Hours.ToString("D2") + ":" + tm.Minutes.ToString("D2") + ":" + tm.Seconds.ToString("D2");
            }
        }

        /// <summary>
        /// Parallel lists for every app seen in the period, where index i in each names the same
        /// app; GetReportUsageApps appends to them and GetReportApps empties them at the start of
        /// each pass.
        /// </summary>
        System.Collections.Generic.List<string> appFilepaths = new System.Collections.Generic.List<string>();
        System.Collections.Generic.List<string> appFilenames = new System.Collections.Generic.List<string>();
        System.Collections.Generic.List<Bitmap> appIcons = new System.Collections.Generic.List<Bitmap>();
        /// <summary>
        /// Each app's id in the day file read most recently; ids are only meaningful within one
        /// file.
        /// </summary>
        System.Collections.Generic.List<int> appIds = new System.Collections.Generic.List<int>();
        ListOfLists<int> appTimes = new ListOfLists<int>();
        /// <summary>
        /// Ticks per app summed over the whole period.
        /// </summary>
        System.Collections.Generic.List<int> appTotalTimes = new System.Collections.Generic.List<int>();
        System.Collections.Generic.List<int> appTotalUsage = new System.Collections.Generic.List<int>();

        DataSet ds = null;

        /// <summary>
        /// Up to ten apps with the most ticks, chosen by GetReportApps and reordered by the sort
        /// methods, which move all four lists together. appTopIcons holds the same Bitmap objects
        /// as appIcons, so the disposal in GetReportApps releases both.
        /// </summary>
        System.Collections.Generic.List<string> appTopFilepaths = new System.Collections.Generic.List<string>();
        System.Collections.Generic.List<string> appTopFilenames = new System.Collections.Generic.List<string>();
        System.Collections.Generic.List<Bitmap> appTopIcons = new System.Collections.Generic.List<Bitmap>();
        System.Collections.Generic.List<int> appTopTotalTimes = new System.Collections.Generic.List<int>(); 
        
        /// <summary>
        /// Number of tick rows read from the day files for the current user and period; drawing
        /// turns it into seconds for the total line and uses it as the base of each app's
        /// percentage.
        /// </summary>
        int TotalUsageTime = 0;

        /// <summary>
        /// One PictureBox reused by every draw; it is taken out of flowLayoutPanel1 and added back
        /// each time so the panel lays it out with its new size.
        /// </summary>
        PictureBox pic = new PictureBox();

        /// <summary>
        /// Left edge and width of the area to the right of the time column, recorded by both draw
        /// methods.
        /// </summary>
        int pStart = 0;
        int pWidth = 0;

        /// <summary>
        /// Parallel per-user lists: FillUsers fills the three name lists, and ShowReport appends
        /// each user's average start and end tick to the two time lists in the same order, so index
        /// k names one user in all five.
        /// </summary>
        public System.Collections.Generic.List<string> lstUserDomainName = new System.Collections.Generic.List<string>();
        public System.Collections.Generic.List<string> lstMachineName = new System.Collections.Generic.List<string>();
        public System.Collections.Generic.List<string> lstUserName = new System.Collections.Generic.List<string>();

        public System.Collections.Generic.List<decimal> lstUserStartTime = new System.Collections.Generic.List<decimal>();
        public System.Collections.Generic.List<decimal> lstUserEndTime = new System.Collections.Generic.List<decimal>();

        Bitmap bmpMain = null;

        /// <summary>
        /// csvStr holds one summary row per app for the period and csvStrDetails one row per app
        /// per day file read; ShowReport empties both and the export buttons write them one after
        /// the other.
        /// </summary>
        string csvStr = "";
        string csvStrDetails = "";

        /// <summary>
        /// Paints the single-user report into pic. The top lists are sorted here, at draw time, in
        /// the order chosen in cmbSort.
        /// </summary>
        void DrawReportUsage()
        {
            // Indices 0 to 3 follow the four items Load adds: name ascending, name descending,
            // usage ascending, usage descending.
            if (cmbSort.SelectedIndex == 0) SortByFilename(true);
            else if (cmbSort.SelectedIndex == 1) SortByFilename(false);
            if (cmbSort.SelectedIndex == 2) SortByUsage(true);
            if (cmbSort.SelectedIndex == 3) SortByUsage(false);

            // The old image is disposed before its replacement, and pic is detached so that
            // re-adding it makes the panel lay it out again.
            if (pic.Image != null) pic.Image.Dispose();
            pic.Image = null;
            pic.Width = flowLayoutPanel1.Width - 32;
            pic.Height = 100;
            pic.SizeMode = PictureBoxSizeMode.Normal;
            if (pic.Parent == flowLayoutPanel1) flowLayoutPanel1.Controls.Remove(pic);

            int ROW_HEIGHT = 30;
            // A 32-pixel top margin plus one 30-pixel row per app and one each for the start-time
            // and total lines: ten apps give 32 + 30 × 12 = 392.
            int height = 32 + (ROW_HEIGHT * (appTopIcons.Count + 1 + 1));
            if (height == 0) height = this.Height;

            int usedHeight = height;
            // With no apps the bitmap takes the form's height so the centered message has room.
            if (appTopIcons.Count == 0) usedHeight = Height;

            flowLayoutPanel1.Controls.Add(pic);
            Bitmap bmp = new Bitmap(pic.Width, usedHeight);
            int width = pic.Width;
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.Clear(BackColor);

                if (appTopIcons.Count == 0)
                {
                    Font f = new Font(Font.FontFamily,16);
                    SizeF sz = g.MeasureString(TranslateHelper.Translate("No usage data was found for this Time Period !"),
                                                f);
                    g.DrawString(TranslateHelper.Translate("No usage data was found for this Time Period !"),
                                 f, Brushes.DarkBlue, new PointF(pic.Width / 2 - sz.Width / 2, 70));
                    f.Dispose();
                }
                else
                {
                    // Column layout: icon at x 0, name at x 32, time text from 32 plus the widest
                    // name, then the area from p to the right edge. The time column is sized from
                    // a sample string so every row lines up.
                    int nMaxWidth = 0;
                    for (int i = 0; i < appTopFilenames.Count; i++)
                    {
                        SizeF z = g.MeasureString(appTopFilenames[i], Font);
                        if (z.Width > nMaxWidth)
                            nMaxWidth = (int)z.Width;
                    }

                    int iconsize = 32;
                    int gap = 12;
                    string sampletime = "88:88:88:88 (00.00%)";
                    SizeF s = g.MeasureString(sampletime, Font);
                    int nTimeWidth = (int)s.Width;

                    int barWidth = width - nMaxWidth - iconsize - gap - nTimeWidth;
                    int p = nMaxWidth + iconsize + gap + nTimeWidth;
                    pStart = p;
                    pWidth = barWidth;

                    int Y = 32;

                    // Tick length in seconds; every tick count below is multiplied by it.
                    decimal idt = frmMain.Instance.IdleTimeSecs;
                    int BAR_LEFT = iconsize + nMaxWidth;

                    Pen penDot = new Pen(Color.DarkGray);
                    penDot.DashStyle = DashStyle.Dot;

                    // Index 0 is the only entry ShowReport leaves in the start and end lists for a
                    // single-user report.
                    g.DrawString(TranslateHelper.Translate("Usage Start Time") + " : " +
                                 GetUsageStartTime(0) + " - " + TranslateHelper.Translate("Usage End Time") + " : "+
                                GetUsageEndTime(0), Font, Brushes.DarkBlue,
                                 new PointF(iconsize, Y + (4)));
                    Y += ROW_HEIGHT;

                    g.DrawString(TranslateHelper.Translate("Total Usage"), Font, Brushes.DarkBlue, new PointF(iconsize, Y + (4)));

                    // Tick total to seconds: 120 ticks of 60 seconds give 7200, drawn with a day
                    // field as 0:02:00:00.
                    decimal totalSeconds = idt * TotalUsageTime;
                    int tsecs = (int)totalSeconds;
                    TimeSpan ts = new TimeSpan(0, 0, 0, tsecs);
                    string sTotalUsage = ts.Days.ToString() + ":" +
                                         ts.Hours.ToString("D2") + ":" +
                                         ts.Minutes.ToString("D2") + ":" +
                                         ts.Seconds.ToString("D2");


                    g.DrawString(sTotalUsage, Font, Brushes.DarkBlue, new PointF(BAR_LEFT, Y + (4)));
                    Y += ROW_HEIGHT;

                    g.DrawLine(penDot, 32, Y, width, Y);

                    for (int i = 0; i < appTopIcons.Count; i++)
                    {
                        if (appTopIcons[i] != null)
                            g.DrawImage(appTopIcons[i], new Rectangle(0, Y, iconsize, iconsize));
                        g.DrawString(appTopFilenames[i], Font, Brushes.DarkBlue, new PointF(iconsize, Y + (4)));

                        // App ticks to seconds and share of the total: 30 ticks of 60 seconds
                        // against 7200 give 1800 seconds, drawn as 0:00:30:00 ( 25.00% ). A tick
                        // row listing two apps counts for both, so the shares of apps used
                        // together can add up past 100.
                        decimal appSeconds = idt * appTopTotalTimes[i];
                        int sec = (int)appSeconds;
                        // Each app's share is taken against the total seconds; when totalSeconds is
                        // zero this division throws.
                        decimal perc = 100 * appSeconds / totalSeconds;

                        ts = new TimeSpan(0, 0, 0, sec);
                        string totalUsage = ts.Days.ToString() + ":" +
                                            ts.Hours.ToString("D2") + ":" +
                                            ts.Minutes.ToString("D2") + ":" +
                                            ts.Seconds.ToString("D2");
                        totalUsage += " ( " + perc.ToString("#0.00") + "% )";

                        g.DrawString(totalUsage, Font, Brushes.DarkBlue, new PointF(BAR_LEFT, Y + (4)));
                        Y += ROW_HEIGHT;
                        g.DrawLine(penDot, 32, Y, width, Y);
                    }

                    // Last Vertical string
                    g.DrawLine(penDot, p, 32 + (2 * ROW_HEIGHT), p, Y);
                    // The right border sits one pixel in from the edge so it falls inside the
                    // bitmap.
                    g.DrawLine(penDot, width - 1, 32, width - 1, Y);

                    penDot.Dispose();
                }
            }

            pic.Width = flowLayoutPanel1.Width - 32;
            pic.Image = bmp;
            pic.Invalidate();
            pic.Refresh();

            pic.Width = flowLayoutPanel1.Width - 32;
            pic.SizeMode = PictureBoxSizeMode.Normal;
            if (pic.Parent == flowLayoutPanel1) flowLayoutPanel1.Controls.Remove(pic);
            // Height is the smaller of the panel and the bitmap: with a 300-pixel panel, a
            // 392-pixel report gets a 300-pixel box.
            pic.Height = Math.Min(flowLayoutPanel1.Height, bmp.Height);
            flowLayoutPanel1.Controls.Add(pic);
        }

        /// <summary>
        /// Draws one user's block for the all-users views and returns it for stacking. userIndex
        /// indexes lstUserStartTime and lstUserEndTime, which must already hold an entry for this
        /// user.
        /// </summary>
        Bitmap DrawReportUsageUser(int userIndex)
        {
            // Same sort step as DrawReportUsage, on the lists GetReportApps has just built for
            // this user.
            if (cmbSort.SelectedIndex == 0) SortByFilename(true);
            else if (cmbSort.SelectedIndex == 1) SortByFilename(false);
            if (cmbSort.SelectedIndex == 2) SortByUsage(true);
            if (cmbSort.SelectedIndex == 3) SortByUsage(false);

            pic.Width = flowLayoutPanel1.Width - 32;
            int ROW_HEIGHT = 30;

            // Thirty pixels per app plus five more rows for the header lines: ten apps give 30 ×
            // 15 = 450, and the last app row ends at 422. A user with no apps gets a 300-pixel
            // block.
            int height = ROW_HEIGHT * (appTopIcons.Count + 4 + 1);
            if (height == 0) height = this.Height;

            int usedHeight = height;
            if (appTopIcons.Count == 0) usedHeight = 300;

            Bitmap bmp = new Bitmap(pic.Width, usedHeight);
            int width = pic.Width;
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.Clear(BackColor);

                Pen penDot = new Pen(Color.DarkGray);
                penDot.DashStyle = DashStyle.Dot;

                // A dotted line at the very top divides this block from the one stacked above it.
                int Y1 = 0;
                g.DrawLine(penDot, 32, Y1, width, Y1);

                Y1 += ROW_HEIGHT;

                // The user is shown as name, domain and machine joined by hyphens, the same label
                // the CSV rows use.
                g.DrawString(TranslateHelper.Translate("User") + " : " + UserName + "-" + UserDomainName + "-" + MachineName, Font,
                             Brushes.DarkBlue, new PointF(0, Y1 + (4)));
                Y1 += ROW_HEIGHT;

                if (appTopIcons.Count == 0)
                {
                    Font f = new Font(Font.FontFamily, 16);
                    SizeF sz = g.MeasureString(TranslateHelper.Translate("No usage data was found for this Time Period !"),
                                               f);
                    g.DrawString(TranslateHelper.Translate("No usage data was found for this Time Period !"),
                                 f, Brushes.DarkBlue, new PointF(pic.Width / 2 - sz.Width / 2, 70));
                    f.Dispose();
                }
                else
                {
                    int nMaxWidth = 0;
                    for (int i = 0; i < appTopFilenames.Count; i++)
                    {
                        SizeF z = g.MeasureString(appTopFilenames[i], Font);
                        if (z.Width > nMaxWidth)
                            nMaxWidth = (int)z.Width;
                    }

                    int iconsize = 32;
                    int gap = 12;
                    string sampletime = "88:88:88:88 (00.00%)";
                    SizeF s = g.MeasureString(sampletime, Font);
                    int nTimeWidth = (int)s.Width;

                    int barWidth = width - nMaxWidth - iconsize - gap - nTimeWidth;
                    int p = nMaxWidth + iconsize + gap + nTimeWidth;
                    pStart = p;
                    pWidth = barWidth;

                    // App rows start lower than in DrawReportUsage to leave room for the user
                    // line: start times at 62, total at 92, first app at 122.
                    int Y = 32;
                    Y += ROW_HEIGHT;

                    decimal idt = frmMain.Instance.IdleTimeSecs;
                    int BAR_LEFT = iconsize + nMaxWidth;

                    // userIndex picks this user's averaged start and end ticks.
                    g.DrawString(TranslateHelper.Translate("Usage Start Time") + " : " + 
                                 GetUsageStartTime(userIndex) + " - " + TranslateHelper.Translate("Usage End Time") + " : " + GetUsageEndTime(userIndex), Font, Brushes.DarkBlue,
                                 new PointF(iconsize, Y + (4)));
                    Y += ROW_HEIGHT;


                    g.DrawString(TranslateHelper.Translate("Total Usage"), Font, Brushes.DarkBlue, new PointF(iconsize, Y + (4)));

                    decimal totalSeconds = idt * TotalUsageTime;
                    int tsecs = (int)totalSeconds;
                    TimeSpan ts = new TimeSpan(0, 0, 0, tsecs);
                    string sTotalUsage = ts.Days.ToString() + ":" +
                                         ts.Hours.ToString("D2") + ":" +
                                         ts.Minutes.ToString("D2") + ":" +
                                         ts.Seconds.ToString("D2");

                    g.DrawString(sTotalUsage, Font, Brushes.DarkBlue, new PointF(BAR_LEFT, Y + (4)));
                    Y += ROW_HEIGHT;

                    g.DrawLine(penDot, 32, Y, width, Y);

                    for (int i = 0; i < appTopIcons.Count; i++)
                    {
                        if (appTopIcons[i] != null)
                            g.DrawImage(appTopIcons[i], new Rectangle(0, Y, iconsize, iconsize));
                        g.DrawString(appTopFilenames[i], Font, Brushes.DarkBlue, new PointF(iconsize, Y + (4)));

                        decimal appSeconds = idt * appTopTotalTimes[i];
                        int sec = (int)appSeconds;
                        decimal perc = 100 * appSeconds / totalSeconds;

                        ts = new TimeSpan(0, 0, 0, sec);
                        string totalUsage = ts.Days.ToString() + ":" +
                                            ts.Hours.ToString("D2") + ":" +
                                            ts.Minutes.ToString("D2") + ":" +
                                            ts.Seconds.ToString("D2");
                        totalUsage += " ( " + perc.ToString("#0.00") + "% )";

                        g.DrawString(totalUsage, Font, Brushes.DarkBlue, new PointF(BAR_LEFT, Y + (4)));
                        Y += ROW_HEIGHT;
                        g.DrawLine(penDot, 32, Y, width, Y);
                    }
                    // Last Vertical line
                    g.DrawLine(penDot, p, 32 + (2 * ROW_HEIGHT), p, Y);
                    g.DrawLine(penDot, width - 1, 32, width - 1, Y);

                    penDot.Dispose();
                }
            }

            // The caller owns the returned bitmap; DrawWholeImage disposes it after copying.
            return bmp;
        }

        /// <summary>
        /// Turns an average tick index into a clock time: ticks times IdleTimeSecs plus the
        /// configured day start. An average of 120 with 60-second ticks and a 6:00 day start gives
        /// 7200 + 21600 = 28800, shown as 08:00:00.
        /// </summary>
        string GetUsageStartTime(int k)
        {
            decimal idt = frmMain.Instance.IdleTimeSecs;

            decimal seconds = lstUserStartTime[k] * idt;

            int nHoursMins = (Properties.Settings.Default.DayStartHours * 60 * 60) +
                             (Properties.Settings.Default.DayStartMins * 60);

            return UsageToString((int)(seconds + nHoursMins));
        }

        /// <summary>
        /// Same conversion as GetUsageStartTime, applied to the average end tick.
        /// </summary>
        string GetUsageEndTime(int k)
        {
            decimal idt = frmMain.Instance.IdleTimeSecs;

            decimal seconds = lstUserEndTime[k] * idt;

            int nHoursMins = (Properties.Settings.Default.DayStartHours*60*60) +
                             (Properties.Settings.Default.DayStartMins*60);

            return UsageToString((int)(seconds + nHoursMins));
        }

        /// <summary>
        /// Rebuilds the user lists from file names in the data directory and empties the averaged
        /// start and end lists, which ShowReport then refills with one entry per user.
        /// </summary>
        void FillUsers()
        {
            lstUserDomainName.Clear();
            lstMachineName.Clear();
            lstUserName.Clear();
            lstUserStartTime.Clear();
            lstUserEndTime.Clear();
            string[] files = System.IO.Directory.GetFiles(Module.AppDataDirectory);
            for (int i = 0; i < files.Length; i++)
            {
                string filename = System.IO.Path.GetFileName(files[i]);
                string userdomainname = "";
                string machineName = "";
                string username = "";
                
                // Accepts only names with exactly two underscores and a non-empty first part; day
                // files carry a third underscore before the date and are skipped. For
                // DOMAIN_PC1_user.xml, start is 6 and end 10, and the user name is the 4
                // characters after end once the last four characters are dropped.
                int start = filename.IndexOf("_");
                if (start > 0)
                {
                    userdomainname = filename.Substring(0, start);
                    int end = filename.IndexOf("_", start + 1);
                    if (end > 0)
                    {
                        machineName = filename.Substring(start + 1, end - start - 1);
                        int k = filename.IndexOf("_", end + 1);
                        if (k < 0)
                        {
                            username = filename.Substring(end + 1, filename.Length - 4 - end - 1);
                            lstUserDomainName.Add(userdomainname);
                            lstMachineName.Add(machineName);
                            lstUserName.Add(username);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stacks the per-user bitmaps top to bottom into one image and disposes each source after
        /// copying it, so the list must not be drawn from afterwards. totalHeight must equal the
        /// sum of their heights, as ShowReport computes it.
        /// </summary>
        void DrawWholeImage(System.Collections.Generic.List<Bitmap> lst, int totalHeight)
        {
            pic.Width = flowLayoutPanel1.Width - 32;
            Bitmap wholeBitmap = new Bitmap(pic.Width, totalHeight);

            int yStart = 0;
            using (Graphics g = Graphics.FromImage(wholeBitmap))
            {
                for (int i = 0; i < lst.Count; i++)
                {
                    g.DrawImage(lst[i], 0, yStart);
                    yStart += lst[i].Height;
                    lst[i].Dispose();
                }
            }
            if (pic.Image != null) pic.Image.Dispose();
            pic.Image = wholeBitmap;
            pic.Invalidate();
            pic.Refresh();

            pic.Width = flowLayoutPanel1.Width - 32;
            pic.SizeMode = PictureBoxSizeMode.Normal;
            if (pic.Parent == flowLayoutPanel1) flowLayoutPanel1.Controls.Remove(pic);
            // Here pic is at least as tall as the panel and grows to the full stack, whereas
            // DrawReportUsage caps it at the panel height.
            pic.Height = Math.Max(flowLayoutPanel1.Height, yStart);
            flowLayoutPanel1.Controls.Add(pic);
        }

        /// <summary>
        /// Sums over every day file read in one ShowReport pass, across all users: earliest tick,
        /// latest tick and the number of days that had a match. nDays and nTotalUsage hold
        /// GetReportUsage's summary totals.
        /// </summary>
        int StartTimes = 0;
        int EndTimes = 0;
        int StartTimesCount = 0;
        int nDays = 0;
        int nTotalUsage = 0;

        /// <summary>
        /// Builds the whole report for the period holding dtcur. For each user GetReportUsage must
        /// run before GetReportApps, because it sets the identity fields, FirstDayOfWeek and the
        /// snapped date that GetReportApps reads.
        /// </summary>
        void ShowReport(DateTime dtcur)
        {
            csvStr = "";
            csvStrDetails = "";

            TotalUsageTime = 0;

            StartTimes = 0;
            EndTimes = 0;
            StartTimesCount = 0;
            nDays = 0;
            nTotalUsage = 0;

            // All-users month: one block per user, each built from freshly reset per-user sums.
            if (StatisticsType == StatisticsEnum.MonthStatisticsAllUsers)
            {
                FillUsers();
                System.Collections.Generic.List<Bitmap> lst = new System.Collections.Generic.List<Bitmap>();
                int nHeight = 0;

                for (int k = 0; k < lstUserName.Count; k++)
                {
                    // Per-user start and end sums and the total are reset for each user, while the
                    // global sums keep adding across all users for the average labels.
                    UserStartTimes = 0;
                    UserEndTimes = 0;
                    UserStartTimesCount = 0;
                    TotalUsageTime = 0;
                    // newDoc true reloads the summary file because the identity changes on every
                    // pass.
                    GetReportUsage(true, dtcur, lstUserDomainName[k], lstMachineName[k], lstUserName[k]);
                    GetReportApps(dtcur);

                    // Average start and end ticks over this user's days with a match; a user with
                    // none stores 0, which prints as the configured day start.
                    if (UserStartTimesCount == 0)
                    {
                        lstUserStartTime.Add(0);
                        lstUserEndTime.Add(0);
                    }
                    else
                    {
                        decimal avgStartTime = (decimal)UserStartTimes / UserStartTimesCount;
                        decimal avgEndTime = (decimal)UserEndTimes / UserStartTimesCount;

                        lstUserStartTime.Add(avgStartTime);
                        lstUserEndTime.Add(avgEndTime);
                    }

                    // k indexes the entry just appended, because FillUsers emptied the time lists
                    // before the loop.
                    lst.Add(DrawReportUsageUser(k));
                    nHeight += lst[lst.Count - 1].Height;
                }
                DrawWholeImage(lst, nHeight);
            }
            else if (StatisticsType == StatisticsEnum.WeekStatisticsAllUsers)
            {
                // All-users week: the same steps as the month branch.
                FillUsers();
                System.Collections.Generic.List<Bitmap> lst = new System.Collections.Generic.List<Bitmap>();
                int nHeight = 0;

                for (int k = 0; k < lstUserName.Count; k++)
                {
                    UserStartTimes = 0;
                    UserEndTimes = 0;
                    UserStartTimesCount = 0;
                    TotalUsageTime = 0;
                    GetReportUsage(true, dtcur, lstUserDomainName[k], lstMachineName[k], lstUserName[k]);
                    GetReportApps(dtcur);

                    if (UserStartTimesCount == 0)
                    {
                        lstUserStartTime.Add(0);
                        lstUserEndTime.Add(0);
                    }
                    else
                    {
                        decimal avgStartTime = (decimal)UserStartTimes / UserStartTimesCount;
                        decimal avgEndTime = (decimal)UserEndTimes / UserStartTimesCount;

                        lstUserStartTime.Add(avgStartTime);
                        lstUserEndTime.Add(avgEndTime);
                    }

                    lst.Add(DrawReportUsageUser(k));
                    nHeight += lst[lst.Count - 1].Height;
                }

                DrawWholeImage(lst, nHeight);
            }
            else
            {
                // Single-user report for the form's current identity.
                UserStartTimes = 0;
                UserEndTimes = 0;
                UserStartTimesCount = 0;
                // The single-user view reads index 0, so the lists hold only this period's entry.
                lstUserStartTime.Clear();
                lstUserEndTime.Clear();
                GetReportUsage(true, dtcur, UserDomainName, MachineName, UserName);
                GetReportApps(dtcur);

                if (UserStartTimesCount == 0)
                {
                    lstUserStartTime.Add(0);
                    lstUserEndTime.Add(0);
                }
                else
                {
                    decimal avgStartTime = (decimal)UserStartTimes / UserStartTimesCount;
                    decimal avgEndTime = (decimal)UserEndTimes / UserStartTimesCount;

                    lstUserStartTime.Add(avgStartTime);
                    lstUserEndTime.Add(avgEndTime);
                }

                // Draws straight into pic instead of building a list for DrawWholeImage.
                DrawReportUsage();
            }

            // With no day file read, the average labels show "0", as the totals do.
            if (StartTimesCount > 0)
            {
                decimal idt = frmMain.Instance.IdleTimeSecs;

                // Average over every counted day of every user read, converted as in
                // GetUsageStartTime: 360 start ticks over 3 days at 60 seconds is 7200, and a 6:00
                // day start makes it 08:00:00.
                decimal avgStartTime = idt * StartTimes / StartTimesCount;


                decimal seconds = (3600 * Properties.Settings.Default.DayStartHours) +
                                  (60 * Properties.Settings.Default.DayStartMins);
                lblAverageUsageStartTime.Text = UsageToString((int)(avgStartTime + seconds));


                decimal avgEndTime = idt * EndTimes / StartTimesCount;

                lblAverageUsageEndTime.Text = UsageToString((int)(avgEndTime + seconds));
            }
            else
            {
                lblAverageUsageStartTime.Text = "0";
                lblAverageUsageEndTime.Text = "0";
            }
        }

        /// <summary>
        /// Runs the first report for today. InGetUsage is set first because assigning SelectedIndex
        /// raises SelectedIndexChanged, which would otherwise build a report of its own.
        /// </summary>
        private void frmStatistics_Load(object sender, EventArgs e)
        {
            InGetUsage = true;
            cmbSort.Items.Add(TranslateHelper.Translate("Filename Ascending"));
            cmbSort.Items.Add(TranslateHelper.Translate("Filename Descending"));
            cmbSort.Items.Add(TranslateHelper.Translate("Usage Ascending"));
            cmbSort.Items.Add(TranslateHelper.Translate("Usage Descending"));
            // Usage ascending is the default order.
            cmbSort.SelectedIndex = 2;
            ShowReport(DateTime.Now);
            InGetUsage = false;
        }

        /// <summary>
        /// Date key used in file names and summary lookups: four-digit year, then two-digit month
        /// and day, so month 3 day 5 ends in 0305.
        /// </summary>
        string GetReportDate(DateTime dtrep)
        {
            return dtrep.Year.ToString("D4") + dtrep.Month.ToString("D2") + dtrep.Day.ToString("D2");
        }

        /// <summary>
        /// Rebuilds the report for the new width; a minimized form is skipped since there is
        /// nothing to draw.
        /// </summary>
        private void frmStatistics_Resize(object sender, EventArgs e)
        {
            if (WindowState == FormWindowState.Minimized) return;
            InGetUsage = true;
            ShowReport(FirstReportDay);
            InGetUsage = false;
        }

        /// <summary>
        /// Collects app usage for the current identity and period, then writes the summary CSV rows
        /// and picks the top apps. It must follow GetReportUsage, whose identity fields and
        /// FirstDayOfWeek it reads.
        /// </summary>
        void GetReportApps(DateTime dtstart)
        {
            string user = UserName + "-" + UserDomainName + "-" + MachineName;

            appFilepaths.Clear();
            appFilenames.Clear();
            // Icons are disposed before the lists are emptied; the top list holds the same bitmaps
            // and is cleared with them.
            foreach (Bitmap icon in appIcons) if (icon != null) icon.Dispose();
            appIcons.Clear();
            appIds.Clear();
            appTimes.Clear();
            appTotalTimes.Clear();
            appTotalUsage.Clear();
            appTopFilenames.Clear();
            appTopFilepaths.Clear();
            appTopIcons.Clear();
            appTopTotalTimes.Clear();

            // The month loop reads every day file of the month, with no stop at today; days
            // without a file add nothing.
            if (StatisticsType == StatisticsEnum.MonthStatistics ||
                StatisticsType == StatisticsEnum.MonthStatisticsAllUsers)
            {
                DateTime dtfirst = new DateTime(dtstart.Year, dtstart.Month, 1);
                dpReport.Value = dtfirst;
                DateTime dtcur = dtfirst;

                while (true)
                {
                    if (dtcur.Month != dtfirst.Month) break;

                    GetReportUsageApps(dtcur, UserDomainName, MachineName, UserName);

                    dtcur = dtcur.AddDays(1);
                }

                // With no apps in the period csvStr and the top lists stay empty, which the draw
                // methods show as the no-data message.
                if (appFilepaths.Count == 0) return;

                for (int i = 0; i < appFilenames.Count; i++)
                {
                    // One summary CSV row per app: period start date, label, user, formatted time,
                    // raw tick count and file path.
                    csvStr += dtfirst.Year.ToString("D4") + "/" + dtfirst.Month.ToString("D2") + "/" +
                                dtfirst.Day.ToString("D2")
                    + "," + TranslateHelper.Translate("Total Usage") + " " + appFilenames[i]
                    + "," + user + "," + UsageToString(appTotalTimes[i] * frmMain.Instance.IdleTimeSecs) + "," + appTotalTimes[i].ToString()
                    + "," + appFilepaths[i] + "\r\n";
                }

                // Top-N pick by repeated maximum search: each round takes the largest total not
                // above the previous maximum and not already chosen by file path. Totals 5, 9, 9,
                // 2 come out as 9, 9, 5, 2, because an equal value still passes the <= oldmax
                // test. Rounds stop at ten or at the number of apps.
                int newN = 10;
                int max = 0;
                int index = 0;
                int oldmax = 1000000000;
                for (int j = 0; (j < newN) && (j < appFilepaths.Count); j++)
                {
                    max = -1;
                    for (int i = 0; i < appTotalTimes.Count; i++)
                    {
                        // max starts below zero, so apps with zero ticks are picked in their turn.
                        if ((appTotalTimes[i] > max) && (appTotalTimes[i] <= oldmax) &&
                            (appTopFilepaths.IndexOf(appFilepaths[i]) < 0))
                        {
                            max = appTotalTimes[i];
                            index = i;
                        }
                    }
                    oldmax = max;
                    appTopFilenames.Add(appFilenames[index]);
                    appTopFilepaths.Add(appFilepaths[index]);
                    appTopIcons.Add(appIcons[index]);
                    appTopTotalTimes.Add(appTotalTimes[index]);
                }
            }
            else if (StatisticsType == StatisticsEnum.WeekStatistics ||
                     StatisticsType == StatisticsEnum.WeekStatisticsAllUsers)
            {
                // Week days start from FirstDayOfWeek set by GetReportUsage, not from dtstart.
                DateTime dtcur = FirstDayOfWeek;
                dpReport.Value = dtcur;

                for (int i = 0; i < 7; i++)
                {
                    GetReportUsageApps(dtcur, UserDomainName, MachineName, UserName);
                    dtcur = dtcur.AddDays(1);
                }

                if (appFilepaths.Count == 0) return;

                for (int i = 0; i < appFilenames.Count; i++)
                {
                    csvStr += FirstDayOfWeek.Year.ToString("D4") + "/" + FirstDayOfWeek.Month.ToString("D2") + "/" +
                                FirstDayOfWeek.Day.ToString("D2")
                    + "," + TranslateHelper.Translate("Total Usage") + " " + appFilenames[i]
                    + "," + user + "," + UsageToString(appTotalTimes[i] * frmMain.Instance.IdleTimeSecs) + "," + appTotalTimes[i].ToString()
                    + "," + appFilepaths[i] + "\r\n";
                }

                int newN = 10;
                int max = 0;
                int index = 0;
                int oldmax = 1000000000;
                for (int j = 0; (j < newN) && (j < appFilepaths.Count); j++)
                {
                    max = -1;
                    for (int i = 0; i < appTotalTimes.Count; i++)
                    {
                        if ((appTotalTimes[i] > max) && (appTotalTimes[i] <= oldmax) &&
                            (appTopFilepaths.IndexOf(appFilepaths[i]) < 0))
                        {
                            max = appTotalTimes[i];
                            index = i;
                        }
                    }
                    oldmax = max;
                    appTopFilenames.Add(appFilenames[index]);
                    appTopFilepaths.Add(appFilepaths[index]);
                    appTopIcons.Add(appIcons[index]);
                    appTopTotalTimes.Add(appTotalTimes[index]);
                }
            }
        }

        /// <summary>
        /// Reads one day file and adds its apps and tick rows to the period lists and to the start
        /// and end sums. A day without a file changes nothing.
        /// </summary>
        void GetReportUsageApps(DateTime dtstart, string userDomainName, string machineName, string username)
        {
            ds = null;
            // Day file name is the summary file name plus an underscore and the GetReportDate key.
            string path = userDomainName + "_" + machineName + "_" + username + "_"
                + GetReportDate(dtstart) + ".xml";
            path = System.IO.Path.Combine(Module.AppDataDirectory, path);

            if (System.IO.File.Exists(path))
            {
                ds = new DataSet();

                // A day file is always passed through DecryptString before it is parsed.
                string strLog = EncryptHelper.DecryptString(System.IO.File.ReadAllText(path), "ENCRYPTION_KEY_PLACEHOLDER");

                ds.ReadXml(new System.IO.StringReader(strLog));

                // A file without tableApps returns here, before any tick rows, detail CSV rows or
                // start and end times are counted for that day.
                if (ds.Tables["tableApps"] == null) return;

                // An app id names an app only within its own day file: apps this file does not
                // list match none of its slots.
                for (int i = 0; i < appIds.Count; i++) appIds[i] = -1;

                for (int i = 0; i < ds.Tables["tableApps"].Rows.Count; i++)
                {
                    string filepath = ds.Tables["tableApps"].Rows[i]["filepath"].ToString();
                    int appid = int.Parse(ds.Tables["tableApps"].Rows[i]["appid"].ToString());
                    // An app already collected on an earlier day is not added again, so each file
                    // path appears once across the period; its appIds entry takes this file's id.
                    int known = appFilepaths.IndexOf(filepath);
                    if (known >= 0) { appIds[known] = appid; continue; }

                    // A new app gets its name, path, icon, this file's id and a zero tick count
                    // appended together, so the parallel lists keep the same length.
                    appFilenames.Add(System.IO.Path.GetFileName(ds.Tables["tableApps"].Rows[i]["filepath"].ToString()));
                    appFilepaths.Add(ds.Tables["tableApps"].Rows[i]["filepath"].ToString());

                    try
                    {
                        // The icon is stored as text; its UTF-16 bytes are handed to Bitmap as
                        // image data. Any failure stores null, which the draw methods skip.
                        Byte[] content = System.Text.Encoding.Unicode.GetBytes(ds.Tables["tableApps"].Rows[i]["appimage"].ToString());
                        using (System.IO.MemoryStream stream = new System.IO.MemoryStream(content, 0, content.Length))
                        {
                            Bitmap bm = new Bitmap(stream);
                            bm.MakeTransparent();
                            appIcons.Add(bm);
                        }
                    }
                    catch
                    {
                        appIcons.Add(null);
                    }

                    appIds.Add(int.Parse(ds.Tables["tableApps"].Rows[i]["appid"].ToString()));
                    appTotalTimes.Add(0);
                }

                // Per-day tick counts with one slot for every app collected so far, including apps
                // from earlier days, which then get rows with 0 ticks in the detail CSV.
                System.Collections.Generic.List<int> appTimesCount = new System.Collections.Generic.List<int>();
                for (int i = 0; i < appTotalTimes.Count; i++)
                {
                    appTimesCount.Add(0);
                }

                // nStart and nEnd cover this file only.
                int nStart = -1;
                int nEnd = -1;
                for (int i = 0; i < ds.Tables["TableAppsTime"].Rows.Count; i++)
                {
                    try
                    {
                        // appsids lists the ids active in one tick, separated by |, and each id is
                        // compared as text with the ids taken from this file.
                        string appids = ds.Tables["TableAppsTime"].Rows[i]["appsids"].ToString();

                        string[] apps = appids.Split(new string[] { "|" }, StringSplitOptions.None);
                        for (int k = 0; k < apps.Length; k++)
                        {
                            for (int j = 0; j < appIds.Count; j++)
                            {
                                if (appIds[j].ToString() == apps[k])
                                {
                                    int nTimeId = int.Parse(ds.Tables["TableAppsTime"].Rows[i]["timeid"].ToString());

                                    // A row listing two known apps adds a tick to both.
                                    appTotalTimes[j] = appTotalTimes[j] + 1;
                                    appTimesCount[j] = appTimesCount[j] + 1;

                                    // nStart and nEnd track the smallest and largest timeid with a
                                    // matching app on this day; they stay -1 when no row matched,
                                    // and such a day is left out of the start and end sums below.
                                    if (nStart == -1 || nTimeId < nStart) {
                                        nStart = nTimeId;
                                    }
                                    if (nTimeId > nEnd) {
                                        nEnd = nTimeId;
                                    }

                                }
                            }
                        }

                        // The row counts toward TotalUsageTime whether or not any of its ids
                        // matched, but not when a parse inside the row throws, since the exception
                        // skips this step.
                        TotalUsageTime++;
                    }
                    catch(Exception ex)
                    {
                        // Errors are shown per row, and reading goes on with the next row.
                        Module.ShowError(ex);
                    }

                }
                if (nStart != -1)
                {
                    StartTimes += nStart;
                    EndTimes += nEnd;

                    UserStartTimes += nStart;
                    UserEndTimes += nEnd;
                    StartTimesCount++;
                    UserStartTimesCount++;
                }


                // One detail row per app for this day: date, name, user, time and tick count, so
                // 15 ticks of 60 seconds show 00:15:00 and 15.
                for (int i = 0; i < appTimesCount.Count; i++)
                {
                    string user = UserName + "-" + UserDomainName + "-" + MachineName;
                    csvStrDetails += dtstart.Year.ToString("D4") + "/" + dtstart.Month.ToString("D2") + "/" + dtstart.Day.ToString("D2")
                    + "," + appFilenames[i]
                    + "," + user + "," + UsageToString(appTimesCount[i] * frmMain.Instance.IdleTimeSecs) + "," + appTimesCount[i].ToString()
                    + "," + appFilepaths[i] + "\r\n";
                }
            }
        }

        /// <summary>
        /// A date picked by the user reruns the report; values the report sets itself arrive with
        /// InGetUsage true and are ignored. ShowReport then snaps the picked date to its month or
        /// week start.
        /// </summary>
        private void dpReport_ValueChanged(object sender, EventArgs e)
        {
            if (InGetUsage) return;
            InGetUsage = true;
            FirstReportDay = dpReport.Value;
            ShowReport(FirstReportDay);
            InGetUsage = false;
        }

        private void btnExportCSV_Click(object sender, EventArgs e)
        {
            SaveFileDialog sav = new SaveFileDialog();
            sav.Filter = "CSV Files (*.csv)|*.csv";

            // The suggested name is the title text followed by the picker date as yyyy-MM-dd.
            sav.FileName = lblTitle.Text + " " + dpReport.Value.Year.ToString("D4") + "-" +
                dpReport.Value.Month.ToString("D2") + "-" + dpReport.Value.Day.ToString("D2")

                + ".csv";
            if (sav.ShowDialog() == DialogResult.OK)
            {
                // The file gets the summary rows first, then the per-day rows, with no header
                // line.
                System.IO.File.WriteAllText(sav.FileName, csvStr + csvStrDetails);
            }
        }

        /// <summary>
        /// Same content as the CSV export, handed as CSV text to ExportToExcelHelper.
        /// </summary>
        private void btnExportExcel_Click(object sender, EventArgs e)
        {
            SaveFileDialog sav = new SaveFileDialog();
            sav.Filter = "Excel Files (*.xlsx)|*.xlsx";

            sav.FileName = lblTitle.Text + " " + dpReport.Value.Year.ToString("D4") + "-" +
                dpReport.Value.Month.ToString("D2") + "-" + dpReport.Value.Day.ToString("D2")

                + ".xlsx";
            if (sav.ShowDialog() == DialogResult.OK)
            {
                ExportToExcelHelper.ExportToExcel(sav.FileName, csvStr + csvStrDetails);
            }
        }

        /// <summary>
        /// Orders the four top lists by file name. Each pass finds the smallest name (largest for
        /// descending) at index i or later, removes it and inserts it at i, so the items between
        /// shift one place right. Paths, icons and times get the same move to stay aligned, and
        /// names compare with string.CompareTo, which follows the current culture.
        /// </summary>
        void SortByFilename(bool asc)
        {
            string minVal = "";
            int lowindex = 0;
            int i = 0;

            while (i < appTopFilenames.Count)
            {
                minVal = appTopFilenames[i]; //set minval to current item in array
                lowindex = i;

                // start the inner loop, looking for lower values than minval starting with 
                // next element in array, if found new minval found

                for (int j = 0; j < appTopFilenames.Count; j++)
                {
                    // j >= lowindex keeps the search within the unsorted tail, and the <= (or >=)
                    // lets the last of several equal names win.
                    if (asc ? ((appTopFilenames[j].CompareTo(minVal) <= 0) && (j >= lowindex))
                        : ((appTopFilenames[j].CompareTo(minVal) >= 0) && (j >= lowindex)))
                    {
                        minVal = appTopFilenames[j];
                        lowindex = j;
                    }
                }

                // after completion of inner loop we know the next lowest value and its array location
                // perform swap  
                // move current array element lowest array value found in this pass 

                string swapString = appTopFilenames[lowindex];
                appTopFilenames.RemoveAt(lowindex);
                appTopFilenames.Insert(i, swapString);

                swapString = appTopFilepaths[lowindex];
                appTopFilepaths.RemoveAt(lowindex);
                appTopFilepaths.Insert(i, swapString);

                Bitmap bmp = appTopIcons[lowindex];
                appTopIcons.RemoveAt(lowindex);
                appTopIcons.Insert(i, bmp);

                int nV = appTopTotalTimes[lowindex];
                appTopTotalTimes.RemoveAt(lowindex);
                appTopTotalTimes.Insert(i, nV);

                i++;
            }
        }

        /// <summary>
        /// Same selection as SortByFilename, keyed on tick totals. Ascending on 5, 2, 9, 2: pass 0
        /// moves the last 2 to the front, giving 2, 5, 2, 9; pass 1 moves the other 2, giving 2, 2,
        /// 5, 9.
        /// </summary>
        void SortByUsage(bool asc)
        {
            int minVal = 0;
            int lowindex = 0;
            int i = 0;

            while (i < appTopFilenames.Count)
            {
                minVal = appTopTotalTimes[i]; //set minval to current item in array
                lowindex = i;

                // start the inner loop, looking for lower values than minval starting with 
                // next element in array, if found new minval found

                for (int j = 0; j < appTopFilenames.Count; j++)
                {
                    if (asc ? ((appTopTotalTimes[j].CompareTo(minVal) <= 0) && (j >= lowindex))
                        : ((appTopTotalTimes[j].CompareTo(minVal) >= 0) && (j >= lowindex)))
                    {
                        minVal = appTopTotalTimes[j];
                        lowindex = j;
                    }
                }

                // after completion of inner loop we know the next lowest value and its array location
                // perform swap  
                // move current array element lowest array value found in this pass 

                string swapString = appTopFilenames[lowindex];
                appTopFilenames.RemoveAt(lowindex);
                appTopFilenames.Insert(i, swapString);

                swapString = appTopFilepaths[lowindex];
                appTopFilepaths.RemoveAt(lowindex);
                appTopFilepaths.Insert(i, swapString);

                Bitmap bmp = appTopIcons[lowindex];
                appTopIcons.RemoveAt(lowindex);
                appTopIcons.Insert(i, bmp);

                int nV = appTopTotalTimes[lowindex];
                appTopTotalTimes.RemoveAt(lowindex);
                appTopTotalTimes.Insert(i, nV);

                i++;
            }
        }

        /// <summary>
        /// A new sort order rebuilds the whole report and rereads the files, since sorting only
        /// happens while drawing.
        /// </summary>
        private void cmbSort_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (InGetUsage) return;
            InGetUsage = true;
            TotalUsageTime = 0;
            ShowReport(FirstReportDay);
            InGetUsage = false;
        }

        /// <summary>
        /// Per-user counterparts of StartTimes, EndTimes and StartTimesCount, reset before each
        /// user and averaged into lstUserStartTime and lstUserEndTime.
        /// </summary>
        int UserStartTimes = 0;
        int UserEndTimes = 0;
        int UserStartTimesCount = 0;

        #region Windows Form Designer generated code

        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the controls, applies their sizes and texts from the form's resources and wires
        /// the event handlers; cmbSort is a drop-down list, so only the items Load adds can be
        /// chosen.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmStatistics));
            this.lblMonthTotal = new System.Windows.Forms.Label();
            this.lblTotalMonthDesc = new System.Windows.Forms.Label();
            this.lblMonthAverage = new System.Windows.Forms.Label();
            this.lblAverageMonthDesc = new System.Windows.Forms.Label();
            this.btnClose = new System.Windows.Forms.Button();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.dpReport = new System.Windows.Forms.DateTimePicker();
            this.lblTitle = new System.Windows.Forms.Label();
            this.btnPrevious = new System.Windows.Forms.Button();
            this.btnNext = new System.Windows.Forms.Button();
            this.niceLine1 = new NiceLine();
            this.btnExportExcel = new System.Windows.Forms.Button();
            this.btnExportCSV = new System.Windows.Forms.Button();
            this.lblAverageUsageEndTime = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.lblAverageUsageStartTime = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.cmbSort = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // lblMonthTotal
            // 
            resources.ApplyResources(this.lblMonthTotal, "lblMonthTotal");
            this.lblMonthTotal.BackColor = System.Drawing.Color.Transparent;
            this.lblMonthTotal.ForeColor = System.Drawing.Color.DarkBlue;
            this.lblMonthTotal.Name = "lblMonthTotal";
            // 
            // lblTotalMonthDesc
            // 
            resources.ApplyResources(this.lblTotalMonthDesc, "lblTotalMonthDesc");
            this.lblTotalMonthDesc.BackColor = System.Drawing.Color.Transparent;
            this.lblTotalMonthDesc.ForeColor = System.Drawing.Color.DarkBlue;
            this.lblTotalMonthDesc.Name = "lblTotalMonthDesc";
            // 
            // lblMonthAverage
            // 
            resources.ApplyResources(this.lblMonthAverage, "lblMonthAverage");
            this.lblMonthAverage.BackColor = System.Drawing.Color.Transparent;
            this.lblMonthAverage.ForeColor = System.Drawing.Color.DarkBlue;
            this.lblMonthAverage.Name = "lblMonthAverage";
            // 
            // lblAverageMonthDesc
            // 
            resources.ApplyResources(this.lblAverageMonthDesc, "lblAverageMonthDesc");
            this.lblAverageMonthDesc.BackColor = System.Drawing.Color.Transparent;
            this.lblAverageMonthDesc.ForeColor = System.Drawing.Color.DarkBlue;
            this.lblAverageMonthDesc.Name = "lblAverageMonthDesc";
            // 
            // btnClose
            // 
            resources.ApplyResources(this.btnClose, "btnClose");
            this.btnClose.Image = global::ComputerUsageTracker.Properties.Resources.exit;
            this.btnClose.Name = "btnClose";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // flowLayoutPanel1
            // 
            resources.ApplyResources(this.flowLayoutPanel1, "flowLayoutPanel1");
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            // 
            // dpReport
            // 
            resources.ApplyResources(this.dpReport, "dpReport");
            this.dpReport.Name = "dpReport";
            this.dpReport.ValueChanged += new System.EventHandler(this.dpReport_ValueChanged);
            // 
            // lblTitle
            // 
            resources.ApplyResources(this.lblTitle, "lblTitle");
            this.lblTitle.BackColor = System.Drawing.Color.Transparent;
            this.lblTitle.ForeColor = System.Drawing.Color.DarkBlue;
            this.lblTitle.Name = "lblTitle";
            // 
            // btnPrevious
            // 
            this.btnPrevious.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnPrevious.Image = global::ComputerUsageTracker.Properties.Resources.arrow_left_blue1;
            resources.ApplyResources(this.btnPrevious, "btnPrevious");
            this.btnPrevious.Name = "btnPrevious";
            this.btnPrevious.UseVisualStyleBackColor = true;
            this.btnPrevious.Click += new System.EventHandler(this.btnPrevious_Click);
            // 
            // btnNext
            // 
            resources.ApplyResources(this.btnNext, "btnNext");
            this.btnNext.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnNext.Image = global::ComputerUsageTracker.Properties.Resources.arrow_right_blue2;
            this.btnNext.Name = "btnNext";
            this.btnNext.UseVisualStyleBackColor = true;
            this.btnNext.Click += new System.EventHandler(this.btnNext_Click);
            // 
            // niceLine1
            // 
            resources.ApplyResources(this.niceLine1, "niceLine1");
            this.niceLine1.Name = "niceLine1";
            // 
            // btnExportExcel
            // 
            resources.ApplyResources(this.btnExportExcel, "btnExportExcel");
            this.btnExportExcel.Name = "btnExportExcel";
            this.btnExportExcel.UseVisualStyleBackColor = true;
            this.btnExportExcel.Click += new System.EventHandler(this.btnExportExcel_Click);
            // 
            // btnExportCSV
            // 
            resources.ApplyResources(this.btnExportCSV, "btnExportCSV");
            this.btnExportCSV.Name = "btnExportCSV";
            this.btnExportCSV.UseVisualStyleBackColor = true;
            this.btnExportCSV.Click += new System.EventHandler(this.btnExportCSV_Click);
            // 
            // lblAverageUsageEndTime
            // 
            resources.ApplyResources(this.lblAverageUsageEndTime, "lblAverageUsageEndTime");
            this.lblAverageUsageEndTime.BackColor = System.Drawing.Color.Transparent;
            this.lblAverageUsageEndTime.ForeColor = System.Drawing.Color.DarkBlue;
            this.lblAverageUsageEndTime.Name = "lblAverageUsageEndTime";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.BackColor = System.Drawing.Color.Transparent;
            this.label2.ForeColor = System.Drawing.Color.DarkBlue;
            this.label2.Name = "label2";
            // 
            // lblAverageUsageStartTime
            // 
            resources.ApplyResources(this.lblAverageUsageStartTime, "lblAverageUsageStartTime");
            this.lblAverageUsageStartTime.BackColor = System.Drawing.Color.Transparent;
            this.lblAverageUsageStartTime.ForeColor = System.Drawing.Color.DarkBlue;
            this.lblAverageUsageStartTime.Name = "lblAverageUsageStartTime";
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.BackColor = System.Drawing.Color.Transparent;
            this.label4.ForeColor = System.Drawing.Color.DarkBlue;
            this.label4.Name = "label4";
            // 
            // cmbSort
            // 
            this.cmbSort.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            resources.ApplyResources(this.cmbSort, "cmbSort");
            this.cmbSort.FormattingEnabled = true;
            this.cmbSort.Name = "cmbSort";
            this.cmbSort.SelectedIndexChanged += new System.EventHandler(this.cmbSort_SelectedIndexChanged);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.BackColor = System.Drawing.Color.Transparent;
            this.label1.ForeColor = System.Drawing.Color.DarkBlue;
            this.label1.Name = "label1";
            // 
            // frmStatistics
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.cmbSort);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.lblAverageUsageEndTime);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.lblAverageUsageStartTime);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.btnExportCSV);
            this.Controls.Add(this.btnExportExcel);
            this.Controls.Add(this.lblMonthTotal);
            this.Controls.Add(this.lblTotalMonthDesc);
            this.Controls.Add(this.lblMonthAverage);
            this.Controls.Add(this.lblAverageMonthDesc);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.niceLine1);
            this.Controls.Add(this.flowLayoutPanel1);
            this.Controls.Add(this.dpReport);
            this.Controls.Add(this.lblTitle);
            this.Controls.Add(this.btnPrevious);
            this.Controls.Add(this.btnNext);
            this.Name = "frmStatistics";
            this.ShowInTaskbar = true;
            this.Load += new System.EventHandler(this.frmStatistics_Load);
            this.Resize += new System.EventHandler(this.frmStatistics_Resize);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Button btnClose;
        private NiceLine niceLine1;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.DateTimePicker dpReport;
        private System.Windows.Forms.Label lblTitle;
        private System.Windows.Forms.Button btnPrevious;
        private System.Windows.Forms.Button btnNext;
        private System.Windows.Forms.Label lblMonthAverage;
        private System.Windows.Forms.Label lblAverageMonthDesc;
        private System.Windows.Forms.Label lblMonthTotal;
        private System.Windows.Forms.Label lblTotalMonthDesc;
        private System.Windows.Forms.Button btnExportExcel;
        private System.Windows.Forms.Button btnExportCSV;
        private System.Windows.Forms.Label lblAverageUsageEndTime;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label lblAverageUsageStartTime;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.ComboBox cmbSort;
        private System.Windows.Forms.Label label1;

        #endregion
    }
}
