/*
 * Shows a bar chart of one week's daily computer usage, with week and month totals and an editable
 * comment for each day. The data is a per-user XML file, named from the domain, machine and user
 * names, that holds seconds of usage per day. Load finds the first day of the current week, and
 * GetReportUsage reads the file and fills seven parallel arrays indexed by day offset.
 * DrawReportUsage paints the chart and records each bar's rectangle, which the mouse handlers
 * hit-test. ShowDayDetails binds that day's Comments element to the text box, and closing the form
 * encrypts the edited document and writes it back to the same path.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.Xml;
using System.Globalization;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace ComputerUsageTracker
{
    public partial class frmReport : Form
    {
        /// <summary>
        /// The parameterless form reports on the current Windows account and machine.
        /// </summary>
        public frmReport() : this (Environment.UserDomainName, Environment.MachineName, Environment.UserName)
        {            
        }

        /// <summary>
        /// The three names are stored for Load, which passes them on to GetReportUsage to build the
        /// data file name.
        /// </summary>
        public frmReport(string userDomainName, string machineName, string userName)
        {
            InitializeComponent();
            UserDomainName = userDomainName;
            MachineName = machineName;
            UserName = userName;
        }

        /// <summary>
        /// Steps back from today one day at a time until it reaches the culture's first day of the
        /// week. For example, with Monday first and today a Thursday, it takes three steps. It then
        /// selects the bar whose yyyyMMdd key equals today's, falling back to index 0.
        /// </summary>
        private void frmReport_Load(object sender, EventArgs e)
        {
            // The time of day carried along here is harmless, because days are matched through the
            // GetReportDate strings.
            DateTime firstDay = DateTime.Now;
            while (firstDay.DayOfWeek != DateTimeFormatInfo.CurrentInfo.FirstDayOfWeek)
            {
                firstDay = firstDay.AddDays(-1);
            }
            GetReportUsage(true, firstDay, UserDomainName, MachineName, UserName);
            int selectedDay = 0;
            for (int i = 0; i < 7; i++)
            {
                if (sReportDates[i] == GetReportDate(DateTime.Now))
                {
                    selectedDay = i;
                    break;
                }
            }
            SelectedDay = selectedDay;
            DrawReportUsage(selectedDay);
            ShowDayDetails(selectedDay);
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            // Comment edits live only in doc until this point. Closing by any other path does not
            // write them.
            string outerxml = doc.OuterXml;
            outerxml = EncryptHelper.EncryptString(outerxml, "ENCRYPTION_KEY_PLACEHOLDER");
            File.WriteAllText(docFilepath, outerxml);
            Close();
        }

        /// <summary>
        /// Builds the key matched against usageDate in the XPath queries: a four-digit year, then a
        /// two-digit month and day, so month 3, day 5 ends in "0305". The file's dates must use the
        /// same format.
        /// </summary>
        private string GetReportDate(DateTime dtrep)
        {
            string srepdate = dtrep.Year.ToString("D4") +
                                    dtrep.Month.ToString("D2") +
                                    dtrep.Day.ToString("D2");
            return srepdate;
        }

        /// <summary>
        /// Passes newDoc as false, so the loaded doc is kept along with any unsaved comment edits.
        /// </summary>
        private void GetReportUsage(DateTime dtstart)
        {
            GetReportUsage(false, dtstart, UserDomainName, MachineName, UserName);
        }

        /// <summary>
        /// Set for the length of a load, because assigning dpReport.Value at its end raises
        /// ValueChanged. Without this flag, that event would start a second load.
        /// </summary>
        private bool InGetUsage = false;
        /// <summary>
        /// Recomputes the seven day keys, the daily usage, the chart scale and the week and month
        /// totals for the week starting at dtstart. It replaces doc only when newDoc is true.
        /// </summary>
        private void GetReportUsage(bool newDoc, DateTime dtstart, string userDomainName, string machineName, string username)
        {
            InGetUsage = true;
            FirstReportDay = dtstart;
            UserDomainName = userDomainName;
            MachineName = machineName;
            UserName = username;
            String filename = userDomainName + "_" +
                                 machineName + "_" +
                                 username + ".xml";

            filename = Path.Combine(Module.AppDataDirectory, filename);
            docFilepath = filename;
            // The file is read and decrypted on every call, but the text is only used when newDoc
            // asks for a fresh document.
            String myFile = File.ReadAllText(filename);
            try
            {
                // If decryption throws, myFile keeps the text as read, so an unencrypted file can
                // still be parsed below.
                myFile = EncryptHelper.DecryptString(myFile, "ENCRYPTION_KEY_PLACEHOLDER");
            }
            catch { }

            for (int i = 0; i < 7; i++)
            {
                sReportDates[i] = GetReportDate(dtstart.AddDays(i));                
                ReportDates[i] = dtstart.AddDays(i);
            }

            
            if (newDoc)
            {
                try
                {
                    doc = new XmlDocument();
                    // This parses the decrypted text first. If that fails, the fallback loads the
                    // XML straight from the file path.
                    doc.LoadXml(myFile);
                }
                catch
                {
                    doc = new XmlDocument();
                    doc.Load(filename);
                }
            }
            WeekUsage = 0;
            // The chart's scale is at least 8 hours and grows to the week's longest day.
            MaxHours = 8;
            for (int i = 0; i < 7; i++)
            {
                int IUsage = 0;
                try
                {
                    // Finds the tableDays record whose usageDate equals the day key. Its second
                    // child node holds the usage in seconds. A missing record or unparsable text
                    // leaves the usage at 0.
                    XmlNode snode = doc.SelectSingleNode("//tableDays[usageDate/text()=\"" + sReportDates[i] + "\"]");
                    if (snode != null)
                    {
                        String sUsage = snode.ChildNodes[1].InnerText;                       
                        IUsage = int.Parse(sUsage);
                    }
                }
                catch { }
                ReportUsage[i] = IUsage;
                // Seconds become a TimeSpan for drawing; for example, 9000 seconds is 2.5 hours.
                ReportUsageTimeSpan[i] = new System.TimeSpan(0, 0, IUsage);
                // Grows the scale to the truncated hour count. A day of 34560 seconds (9.6 hours)
                // sets MaxHours to 9.
                if (MaxHours < ReportUsageTimeSpan[i].TotalHours)
                {
                    MaxHours = (int)(ReportUsageTimeSpan[i].TotalHours);
                }
                WeekUsage += IUsage;
            }

            // The month total covers the month of the week's first day, even when the week runs
            // into the next month. Its last day is the first of the next month minus one day.
            DateTime dmonthstart = new DateTime(dtstart.Year, dtstart.Month, 1);
            DateTime dmonthend = dmonthstart.AddMonths(1).AddDays(-1);
            DateTime d3 = dmonthstart;
            int tmpmonthusage = 0;
            while (d3.CompareTo(dmonthend) <= 0)
            {
                int IUsage = 0;
                try
                {
                    XmlNode snode = doc.SelectSingleNode("//tableDays[usageDate/text()=\"" + GetReportDate(d3) + "\"]");
                    if (snode != null)
                    {
                        String sUsage = snode.ChildNodes[1].InnerText;
                        IUsage = int.Parse(sUsage);
                    }
                }
                catch { }
                tmpmonthusage += IUsage;
                d3 = d3.AddDays(1);
            }
            MonthUsage = tmpmonthusage;

            lblWeekUsage.Text = UsageToString(WeekUsage);
            lblMonthUsage.Text = UsageToString(MonthUsage);

            // Setting the picker here raises ValueChanged, which InGetUsage suppresses.
            dpReport.Value = dtstart;
            InGetUsage = false;            
        }

        /// <summary>
        /// Below one day the result is hh:mm:ss; otherwise the day count is prefixed. For example,
        /// 90061 seconds gives "1:01:01:01".
        /// </summary>
        private string UsageToString(int usage)
        {
            TimeSpan t = new TimeSpan(0, 0, usage);
            if (t.Days == 0)
            {
                return t.Hours.ToString("D2") + ":" +
                        t.Minutes.ToString("D2") + ":" +
                        t.Seconds.ToString("D2");
            }
            else
            {
                return t.Days.ToString() + ":" + 
                        t.Hours.ToString("D2") + ":" +
                        t.Minutes.ToString("D2") + ":" +
                        t.Seconds.ToString("D2");
            }
        }

        /// <summary>
        /// The width is split into 15 columns of horgap, so bars sit in columns 1, 3, ..., 13 with
        /// a gap between each. The height is split into MaxHours+4 rows of vergap, with the
        /// baseline two rows above the bottom and the date labels in the last row. With a height of
        /// 240 and MaxHours of 8, vergap is 20, and a 2.5-hour bar is 50 pixels tall with its top
        /// at 150.
        /// </summary>
        private void DrawReportUsage(int selectedDay)
        {            
            Bitmap bitmap = new Bitmap(pic.Width, pic.Height);
            int width = pic.Width;
            int height = pic.Height;

            int horgap = width / 15;
            // Integer division: if the picture box is shorter than MaxHours+4 pixels, vergap is 0
            // and every bar has zero height.
            int vergap = height / (MaxHours + 4);

            String str = "";
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                for (int i = 1; i <= 7; i++)
                {                    
                    decimal barhours = (decimal)ReportUsageTimeSpan[i-1].TotalHours;
                    decimal lenbar = vergap * barhours;
                    int ibarlen = (int)lenbar;
                    // The rectangles are recomputed on each draw, so the mouse hit tests stay
                    // aligned after a resize.
                    ReportRectangles[i - 1] = new Rectangle(horgap + horgap * 2 * (i - 1),
                                                            pic.Height - 2 * vergap - ibarlen,
                                                            horgap,
                                                            ibarlen);

                    // The selected bar is drawn orange and all others green. A value of -1 means
                    // no bar is selected.
                    if (selectedDay != -1)
                    {
                        if (selectedDay == i - 1)
                        {
                            g.FillRectangle(Brushes.DarkOrange, ReportRectangles[i - 1]);
                        }
                        else
                        {
                            g.FillRectangle(Brushes.DarkOliveGreen, ReportRectangles[i - 1]);
                        }
                    }
                    else
                    {
                        g.FillRectangle(Brushes.DarkOliveGreen, ReportRectangles[i - 1]);
                    }
                    

                    // The label is month/day plus the abbreviated weekday name. It is cached for
                    // the tooltip and for lblReportDay.
                    string sdate = ReportDates[i-1].Month.ToString("D2") + "/" + ReportDates[i-1].Day.ToString("D2");
                    string sday = DateTimeFormatInfo.CurrentInfo.GetAbbreviatedDayName(ReportDates[i - 1].DayOfWeek);
                    str = sdate + "\n" + sday;
                    ReportShortDate[i - 1] = str;
                    g.DrawString(str, Font, Brushes.DarkBlue,
                                horgap + horgap * 2 * (i - 1),
                                pic.Height - vergap);
                }

                // Draw hints
                Pen p1 = new Pen(Color.DarkGray);
                p1.DashStyle = DashStyle.Dot;
                // Draws MaxHours+2 dotted gridlines, labelled 0 upward, one vergap apart from the
                // baseline.
                for (int i = 0; i < MaxHours + 2; i++)
                {
                    g.DrawLine(p1,
                                new Point(0, pic.Height - 2 * vergap - i * vergap),
                                new Point(width - horgap, pic.Height - 2 * vergap - i * vergap));

                    g.DrawString(i.ToString(), Font, Brushes.DarkBlue, 0, pic.Height - 2 * vergap - i * vergap);
                }
                g.DrawString(TranslateHelper.Translate("Day"), Font, Brushes.DarkBlue, pic.Width - horgap, pic.Height - vergap);
                g.DrawString(TranslateHelper.Translate("Hours"), Font, Brushes.DarkBlue, 0, 0);

                p1.Dispose();
            }
            // The previous bitmap is disposed so that repeated redraws do not keep old images
            // alive.
            if (pic.Image != null) pic.Image.Dispose();
            pic.Image = bitmap;
        }

        /// <summary>
        /// Shows the bar's usage and date as a tooltip with a hand cursor while the pointer is over
        /// a bar. The tooltip is cleared when the pointer is over none.
        /// </summary>
        private void pic_MouseMove(object sender, MouseEventArgs e)
        {
            bool inarea = false;
            for (int i = 0; i < ReportRectangles.Length; i++)
            {
                if (ReportRectangles[i].Contains(new Point(e.X, e.Y)))
                {
                    inarea = true;
                    string str = ReportUsageTimeSpan[i].Hours.ToString("D2") + ":" +
                                    ReportUsageTimeSpan[i].Minutes.ToString("D2") + ":" +
                                    ReportUsageTimeSpan[i].Seconds.ToString("D2");
                    str += "\n\n" + ReportShortDate[i];
                    toolTip1.SetToolTip(pic, str);
                    pic.Cursor = Cursors.Hand;
                }
            }
            if (!inarea)
            {
                toolTip1.SetToolTip(pic, null);
                pic.Cursor = null;
            }
        }

        /// <summary>
        /// Expects k in the range 0 to 6. When a record exists but has no Comments element, one is
        /// added to doc in memory and saved on close.
        /// </summary>
        private void ShowDayDetails(int k)
        {
            SelectedDay = k;
            DrawReportUsage(k);            
            lblUsage.Text = ReportUsageTimeSpan[k].Hours.ToString("D2") + ":" +
                                    ReportUsageTimeSpan[k].Minutes.ToString("D2") + ":" +
                                    ReportUsageTimeSpan[k].Seconds.ToString("D2");
            lblReportDay.Text = ReportShortDate[k];
            // A day without a record has no comment to edit, so the box is emptied and unbound.
            commentsNode = null;
            txtComments.Text = "";
            try
            {
                XmlNode snode = doc.SelectSingleNode("//tableDays[usageDate/text()=\"" + sReportDates[k] + "\"]");
                if (snode != null)
                {
                    XmlNode node = snode.SelectSingleNode("./Comments");
                    if (node == null)
                    {
                        node = doc.CreateElement("Comments");
                        snode.AppendChild(node);
                    }
                    commentsNode = node;
                    // commentsNode is assigned first, because setting Text raises TextChanged,
                    // which writes into commentsNode.
                    txtComments.Text = commentsNode.InnerText;
                }
            }
            catch { }
        }

        /// <summary>
        /// A click outside every bar leaves the selection unchanged.
        /// </summary>
        private void pic_MouseClick(object sender, MouseEventArgs e)
        {
            for (int i = 0; i < ReportRectangles.Length; i++)
            {
                if (ReportRectangles[i].Contains(new System.Drawing.Point(e.X, e.Y)))
                {   
                    ShowDayDetails(i);
                }
            }
        }

        /// <summary>
        /// Does nothing while no day record is bound, so typing on such a day is not stored
        /// anywhere.
        /// </summary>
        private void txtComments_TextChanged(object sender, EventArgs e)
        {
            if (commentsNode != null)
            {
                commentsNode.InnerText = txtComments.Text; 
            }
        }

        /// <summary>
        /// Moves the shown week back by seven days and keeps the same index, so the same weekday
        /// stays selected.
        /// </summary>
        private void btnPrevious_Click(object sender, EventArgs e)
        {
            FirstReportDay = FirstReportDay.AddDays(-7);
            GetReportUsage(FirstReportDay);
            ShowDayDetails(SelectedDay);
        }

        private void btnNext_Click(object sender, EventArgs e)
        {
            FirstReportDay = FirstReportDay.AddDays(7);
            GetReportUsage(FirstReportDay);
            ShowDayDetails(SelectedDay);
        }

        /// <summary>
        /// The picked date becomes the first bar even if it is not the culture's first weekday, and
        /// the selection resets to that first bar.
        /// </summary>
        private void dpReport_ValueChanged(object sender, EventArgs e)
        {
            if (InGetUsage) return;
            GetReportUsage(dpReport.Value);
            ShowDayDetails(0);
        }

        private void frmReport_Resize(object sender, EventArgs e)
        {
            // The bitmap is sized from the picture box, so it is redrawn on each resize but
            // skipped while the form is minimized.
            if (WindowState != System.Windows.Forms.FormWindowState.Minimized)
            {
                DrawReportUsage(SelectedDay);
            }
        }

        private void btnApplicationUsage_Click(object sender, EventArgs e)
        {
            // Opens a separate report for the selected bar's date and the same user and machine.
            var frm = new frmAppsReport(this.ReportDates[this.SelectedDay], UserName, UserDomainName, MachineName);
            frm.Icon = Icon;
            frm.Show();            
        }

        /// <summary>
        /// The single-click handler selects the bar under the pointer first, so the application
        /// report opens for that day.
        /// </summary>
        private void pic_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            pic_MouseClick(sender, e);
            btnApplicationUsage_Click(null, null);
        }
    }
}
