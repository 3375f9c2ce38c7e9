/*
 * Shows one day of per-application usage for a user and machine as a drawn timeline, and exports
 * that day as CSV or Excel. GetReportUsage reads the day's encrypted XML file into a DataSet,
 * fills per-app lists that share one index, builds the CSV text and sorts the lists by the sort
 * box; DrawReportUsage then paints everything into one bitmap held by a picture box inside the
 * flow panel. Time is counted in slots of frmMain.Instance.IdleTimeSecs seconds, numbered from the
 * configured day start. The date picker, the arrow buttons and the sort box each reload the day
 * from its file, then clear pic.Image and redraw, because DrawReportUsage does nothing while an
 * image is present. InLoading stops the picker and sort-box handlers from reloading while code
 * itself changes those controls.
 */
namespace ComputerUsageTracker
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.IO;
    using System.Text;
    using System.Windows.Forms;
    using System.Xml;
    using System.Management;
    using Microsoft.Win32;
    public partial class frmAppsReport : CustomForm
    {
        private Button btnPrevious;
        private Button btnNext;
        private Label lblTitle;
        private DateTimePicker dpReport;
        private FlowLayoutPanel flowLayoutPanel1;
        /// <summary>
        /// Identity parts that, with the report date, make up the day file's name.
        /// </summary>
        private String UserName = "";
        private String MachineName = "";
        private String UserDomainName = "";
        private bool InGetUsage = false;
        /// <summary>
        /// Day being shown; the arrow buttons step it by whole days and keep its time of day.
        /// </summary>
        private DateTime ReportDay = DateTime.Now;
        private String sReportDate = "";
        private XmlDocument doc = null;
        private String docFilepath = "";
        private XmlNode commentsNode = null;
        /// <summary>
        /// appFilenames, appFilepaths, appIcons, appIds, appTimes and appTotalTimes are indexed by
        /// app, so index i in each one describes the same application.
        /// </summary>
        private List<String> appFilepaths = new List<String>();
        private List<String> appFilenames = new List<String>();
        private List<Bitmap> appIcons = new List<Bitmap>();
        private List<int> appIds = new List<int>();
        /// <summary>
        /// For each app, the slot ids in which it was recorded.
        /// </summary>
        private ListOfLists<int> appTimes = new ListOfLists<int>();
        /// <summary>
        /// For each app, how many slots it was recorded in; one slot counts IdleTimeSecs seconds.
        /// </summary>
        List<int> appTotalTimes = new List<int>();
        /// <summary>
        /// Distinct slot ids in which any app was recorded, counted for the total usage row.
        /// </summary>
        List<int> appTotalUsage = new List<int>();
        /// <summary>
        /// The day file as read and decrypted; null when the day has no file.
        /// </summary>
        DataSet ds = null;
        private Button btnClose;
        private NiceLine niceLine1;
        /// <summary>
        /// Created in code, not by the designer; added to flowLayoutPanel1 on its first draw, and
        /// its image holds the whole report.
        /// </summary>
        private PictureBox pic = new PictureBox();
        /// <summary>
        /// Set while code changes the picker or the sort box, so their change handlers return at
        /// once.
        /// </summary>
        private bool InLoading = false;
        private int pStart = 0;
        private int pWidth = 0;
        /// <summary>
        /// Smallest and largest slot id seen for the day; -1 until a slot is found.
        /// </summary>
        private int StartTimeId = -1;
        private int EndTimeId = -1;

        private int iBarStart = 0;
        private int iBarWidth = 0;
        private ToolTip ToolTip = new ToolTip();
        private Button btnExportCSV;
        private Button btnExportExcel;
        /// <summary>
        /// CSV rows of the day as loaded, used by both export buttons.
        /// </summary>
        String csvStrDetails = "";
        private Label label1;
        private ComboBox cmbSort;
        /// <summary>
        /// Maps a pixel x (the left edge of a drawn slot) to that slot's seconds after the day
        /// start, for the hover tooltip.
        /// </summary>
        Dictionary<int, decimal> PixelTimes = new Dictionary<int, decimal>();


        #region Sorting
        /// <summary>
        /// Selection sort by String.CompareTo, which compares by the current culture: each pass
        /// takes the smallest name from i to the end (the largest when asc is false) and moves it
        /// to i. Since the tests use &lt;= and &gt;=, the last of several equal names wins, so
        /// equal names come out in reverse of their earlier order. Every list is moved the same
        /// way, keeping the per-app lists aligned by index.
        /// </summary>
        private void SortByFilename(bool asc)
        {
            // Start with the first element...
            String FilenameMin = "";
            int i = 0;
            int j = appFilenames.Count;

            while (i < appFilenames.Count)
            {
                // Set the element that we'll test to see if we can swap it with our base element, as a minimum size
                FilenameMin = appFilenames[i];

                // Because all elements that occur before the base element have been sorted, we'll start with the base 
                // element and start looking to the right.
                j = i;

                // This the the runner, or tester element, that will slip through and look to swap elements with the 
                // base element.
                for (int k = 0; k < appFilenames.Count; k++)
                {
                    // k >= j skips only the indexes before i, which are already placed; from i on,
                    // j is the last match and never exceeds k.
                    if (asc &&
                        appFilenames[k].CompareTo(FilenameMin) <= 0 &&
                        k >= j)
                    {
                        // We found a new minimum size...
                        FilenameMin = appFilenames[k];
                        j = k;
                    }
                    else if (!asc &&
                        appFilenames[k].CompareTo(FilenameMin) >= 0 &&
                        k >= j)
                    {
                        // We found a new minimum size...
                        FilenameMin = appFilenames[k];
                        j = k;

                    }
                }

                // Swap the selected values...
                String stemp = appFilenames[j];
                // RemoveAt then Insert is a rotation, not a swap: items from i to j-1 move right
                // by one. For example, names [c, a, b] at i 0 pick a at j 1 and become [a, c, b].
                appFilenames.RemoveAt(j);
                appFilenames.Insert(i, stemp);

                String stemp2 = appFilepaths[j];
                appFilepaths.RemoveAt(j);
                appFilepaths.Insert(i, stemp2);

                Bitmap btm = appIcons[j];
                appIcons.RemoveAt(j);
                appIcons.Insert(i, btm);

                int itemp = appIds[j];
                appIds.RemoveAt(j);
                appIds.Insert(i, itemp);

                var temp2 = appTimes[j];
                appTimes.RemoveAt(j);
                appTimes.Insert(i, temp2);

                var temp3 = appTotalTimes[j];
                appTotalTimes.RemoveAt(j);
                appTotalTimes.Insert(i, temp3);

                var temp4 = appTotalUsage[j];
                appTotalUsage.RemoveAt(j);
                appTotalUsage.Insert(i, temp4);
                i++;
            }
        }
        /// <summary>
        /// Same selection sort as SortByFilename, keyed on appTotalTimes slot counts. For example,
        /// counts [3, 5, 3] ascending pick index 2 first (the last 3), giving the third app, then
        /// the first, then the one with 5.
        /// </summary>
        private void SortByUsage(bool asc)
        {
            // Start with the first element...
            int UsageMin = 0;
            int i = 0;
            int j = appFilenames.Count;


            while (i < appFilenames.Count)
            {
                // Set the element that we'll test to see if we can swap it with our base element, as a minimum size
                UsageMin = appTotalTimes[i];

                // Because all elements that occur before the base element have been sorted, we'll start with the base 
                // element and start looking to the right.
                j = i;

                // This the the runner, or tester element, that will slip through and look to swap elements with the 
                // base element.
                for (int k = 0; k < appFilenames.Count; k++)
                {
                    // As in the filename sort, k >= j only leaves out the already placed indexes
                    // before i.
                    if (asc &&
                        appTotalTimes[k] <= UsageMin &&
                        k >= j)
                    {
                        // We found a new minimum size...
                        UsageMin = appTotalTimes[k];
                        j = k;
                    }
                    else if (!asc &&
                        appTotalTimes[k] >= UsageMin &&
                        k >= j)
                    {
                        // We found a new minimum size...
                        UsageMin = appTotalTimes[k];
                        j = k;

                    }
                }

                // Swap the selected values...
                String stemp = appFilenames[j];
                // Moves entry j to i in every list, shifting the entries between them right by
                // one.
                appFilenames.RemoveAt(j);
                appFilenames.Insert(i, stemp);

                String stemp2 = appFilepaths[j];
                appFilepaths.RemoveAt(j);
                appFilepaths.Insert(i, stemp2);

                Bitmap btm = appIcons[j];
                appIcons.RemoveAt(j);
                appIcons.Insert(i, btm);

                int itemp = appIds[j];
                appIds.RemoveAt(j);
                appIds.Insert(i, itemp);

                var temp2 = appTimes[j];
                appTimes.RemoveAt(j);
                appTimes.Insert(i, temp2);


                var temp3 = appTotalTimes[j];
                appTotalTimes.RemoveAt(j);
                appTotalTimes.Insert(i, temp3);

                var temp4 = appTotalUsage[j];
                appTotalUsage.RemoveAt(j);
                appTotalUsage.Insert(i, temp4);
                i++;

            }
        }
        #endregion

        /// <summary>
        /// Only stores the day and identity; the file is read in the Load handler.
        /// </summary>
        public frmAppsReport(DateTime curdate, String userName, String userDomainName, String machineName)
        {
            InitializeComponent();
            ReportDay = curdate;
            UserName = userName;
            UserDomainName = userDomainName;
            MachineName = machineName;
        }
        private void frmAppsReport_Load(object sender, EventArgs e)
        {
            try
            {
                // Setting SelectedIndex below raises SelectedIndexChanged, and GetReportUsage sets
                // dpReport.Value; with InLoading set, neither handler starts a second reload.
                InLoading = true;
                cmbSort.Items.Add(TranslateHelper.Translate("Filename Ascending"));
                cmbSort.Items.Add(TranslateHelper.Translate("Filename Descending"));
                cmbSort.Items.Add(TranslateHelper.Translate("Usage Ascending"));
                cmbSort.Items.Add(TranslateHelper.Translate("Usage Descending"));
                // Index 0 is filename ascending, the order GetReportUsage applies on this first
                // load.
                cmbSort.SelectedIndex = 0;
                pic.MouseMove += new MouseEventHandler(pic_MouseMove);
                GetReportUsage(true, ReportDay, UserDomainName, MachineName, UserName);

            }
            finally
            {
                InLoading = false;
            }
        }
        private void pic_MouseMove(object sender, MouseEventArgs e)
        {
            int X = e.X;
            int Y = e.Y;
            // While the button is held the mouse stays captured, so X and Y can lie outside the
            // image; only points inside it are looked up.
            if (pic.Image != null && X >= 0 && Y >= 0 && X < pic.Image.Width && Y < pic.Image.Height)
            {
                Bitmap bitmap = (Bitmap)pic.Image;
                Color color = bitmap.GetPixel(X, Y);
                // A tip shows only over a ForestGreen pixel at an x that is the left edge of a
                // recorded slot; other pixels inside a wider bar hide it. The key is x alone, so
                // every row shows the same time at that x.
                if (color.R == Color.ForestGreen.R && color.G == Color.ForestGreen.G && color.B == Color.ForestGreen.B && PixelTimes.ContainsKey(X))
                {
                    TimeSpan tDayStart = new TimeSpan(ComputerUsageTracker.Properties.Settings.Default.DayStartHours, ComputerUsageTracker.Properties.Settings.Default.DayStartMins, 0);
                    // PixelTimes holds seconds after the day start, so the start is added back.
                    // For example, a slot at 3600 s with an 08:00 day start shows 10:00:00.
                    String tooltipText = UsageToString((int)(PixelTimes[X] + (decimal)tDayStart.TotalSeconds));
                    ToolTip.SetToolTip(pic, tooltipText);
                }
                else
                {
                    ToolTip.Hide(pic);
                }
            }
        }
        private String GetReportDate(DateTime dtrep)
        {
            // Eight digits, year padded to four and month and day to two; used both in the file
            // name and in sReportDate.
            return dtrep.Year.ToString("D4") + dtrep.Month.ToString("D2") + dtrep.Day.ToString("D2");
        }
        /// <summary>
        /// Resets every per-day list, reads the day file into ds, fills the per-app lists, builds
        /// the CSV rows, sorts by the sort box and draws. Without a file it draws the no-data
        /// message.
        /// </summary>
        private void GetReportUsage(bool newDoc, DateTime dtstart, String userDomainName, String machineName, String username)
        {
            appFilepaths.Clear();
            appFilenames.Clear();
            // Each icon is a Bitmap made from the file below, so it is disposed before its list is
            // cleared.
            foreach (Bitmap icon in appIcons) if (icon != null) icon.Dispose();
            appIcons.Clear();
            appIds.Clear();
            appTimes.Clear();
            appTotalTimes.Clear();
            appTotalUsage.Clear();
            StartTimeId = -1;
            EndTimeId = -1;
            csvStrDetails = "";
            ds = null;
            // newDoc is set to true here, so the file is read and decrypted on every call,
            // whatever the caller passes.
            newDoc = true;

            // Setting the picker raises ValueChanged; callers set InLoading first, so that handler
            // returns early.
            dpReport.Value = dtstart;
            InGetUsage = true;
            ReportDay = dtstart;
            UserDomainName = userDomainName;
            MachineName = machineName;
            UserName = username;
            // The file name joins domain, machine, user and the eight-digit date with underscores
            // and ends in .xml.
            String stFilepath = userDomainName + "_" + machineName + "_" + username + "_" + GetReportDate(dtstart) + ".xml";
            stFilepath = System.IO.Path.Combine(Module.AppDataDirectory, stFilepath);
            docFilepath = stFilepath;
            sReportDate = GetReportDate(dtstart);
            // With no file, ds stays null and DrawReportUsage draws the no-data message if no
            // image is present.
            if (!File.Exists(stFilepath))
            {
                ds = null;
                DrawReportUsage();
            }
            else
            {
                if (newDoc)
                {
                    ds = new DataSet();
                    String tempXml = System.IO.File.ReadAllText(stFilepath);
                    // The file text is decrypted before it is parsed as XML.
                    tempXml = EncryptHelper.DecryptString(tempXml, "ENCRYPTION_KEY_PLACEHOLDER");
                    System.IO.TextReader trdr = new StringReader(tempXml);
                    ds.ReadXml(trdr);
                }

                // Without the apps table the method returns with all lists empty, before sorting
                // or drawing.
                if (ds.Tables["tableApps"] == null)
                    return;
                // Loop apps and get file paths and images 
                for (int i = 0; i < ds.Tables["tableApps"].Rows.Count; i++)
                {
                    int iAppid = int.Parse(ds.Tables["tableApps"].Rows[i]["appid"].ToString());
                    // Rows are deduplicated by appid; the first row seen for an id sets its name,
                    // path and icon.
                    if (appIds.IndexOf(iAppid) < 0)
                    {
                        appFilenames.Add(System.IO.Path.GetFileName(ds.Tables["tableApps"].Rows[i]["filepath"].ToString()));
                        appFilepaths.Add(ds.Tables["tableApps"].Rows[i]["filepath"].ToString());
                        try
                        {
                            // The icon text is turned into UTF-16 bytes and loaded as an image.
                            // Any failure adds null, so appIcons still gets one entry per app, and
                            // the drawing skips null icons.
                            byte[] imgBytes = System.Text.Encoding.Unicode.GetBytes(ds.Tables["tableApps"].Rows[i]["appimage"].ToString());
                            using (MemoryStream ms = new MemoryStream(imgBytes, 0, imgBytes.Length))
                            {
                                Bitmap imgApp = new Bitmap(ms);
                                imgApp.MakeTransparent();
                                appIcons.Add(imgApp);
                            }
                        }
                        catch
                        {
                            appIcons.Add(null);
                        }
                        appIds.Add(int.Parse(ds.Tables["tableApps"].Rows[i]["appid"].ToString()));
                    }
                }

                // One zero count and one empty slot list per app, at the same index as appIds.
                appTotalTimes.Clear();
                appTimes.Clear();
                for(int i = 0; i < appIds.Count; i++)
                {
                    appTotalTimes.Add(0);
                    appTimes.Add(new List<int>());
                }

                // Each time row is one slot: timeid is its number and appsids lists the apps seen
                // in it, split on "|". For example, timeid 5 with "3|7" adds slot 5 to apps 3 and
                // 7, and adds 5 to appTotalUsage once.
                for (int i = 0; i < ds.Tables["TableAppsTime"].Rows.Count; i++)
                {
                    try
                    {
                        String sAppsIds = ds.Tables["TableAppsTime"].Rows[i]["appsids"].ToString();
                        String[] arrStr = sAppsIds.Split(new string[] { "|" }, StringSplitOptions.None);
                        for (int j = 0; j < arrStr.Length; j++)
                        {
                            for (int k = 0; k < appIds.Count; k++)
                            {
                                // Ids are compared as text, so a part matches only when it is
                                // written exactly as int.ToString prints the id.
                                if (appIds[k].ToString() == arrStr[j].ToString())
                                {
                                    appTotalTimes[k]++;
                                    appTimes[k].Add(int.Parse(ds.Tables["TableAppsTime"].Rows[i]["timeid"].ToString()));
                                    int iTimeid = int.Parse(ds.Tables["TableAppsTime"].Rows[i]["timeid"].ToString());
                                    // appTotalUsage keeps each slot once even when several apps
                                    // share it, so its count is the day's distinct used slots.
                                    if (appTotalUsage.IndexOf(iTimeid) < 0)
                                    {
                                        appTotalUsage.Add(iTimeid);
                                    }
                                    // -1 means no slot yet, so the first slot found always becomes
                                    // the start.
                                    if (StartTimeId == -1 || iTimeid < StartTimeId)
                                    {
                                        StartTimeId = iTimeid;
                                    }
                                    if (iTimeid > EndTimeId)
                                    {
                                        EndTimeId = iTimeid;
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {

                        // A bad row is reported and skipped; the remaining rows still load.
                        Module.ShowError(ex);
                    }
                }

                String userInfo = UserName + "-" + UserDomainName + "-" + MachineName;
                for (int i = 0; i < appFilenames.Count; i++)
                {
                    // One CSV line per app, written in load order, before sorting: date, file
                    // name, user-domain-machine, time, slot count and full path.
                    csvStrDetails += dtstart.Year.ToString("D4") + "/" + dtstart.Month.ToString("D2") + "/" + dtstart.Day.ToString("D2") + "," + appFilenames[i] + "," + userInfo + "," + UsageToString(appTotalTimes[i] * frmMain.Instance.IdleTimeSecs) + "," + appTotalTimes[i].ToString() + "," + appFilepaths[i] + "\r\n";
                }

                // Ascending slot order; only the count and the positions are used when drawing.
                appTotalUsage.Sort();

                // Maps the sort box index to a sort; with no selection (-1) the lists stay in load
                // order.
                if (cmbSort.SelectedIndex == 0)
                {
                    SortByFilename(true);
                }
                else if (cmbSort.SelectedIndex == 1)
                {
                    SortByFilename(false);
                }
                else if (cmbSort.SelectedIndex == 2)
                {
                    SortByUsage(true);
                }
                else if (cmbSort.SelectedIndex == 3)
                {
                    SortByUsage(false);
                }
                InGetUsage = false;
                // This draw only runs when pic has no image; the navigation and sort handlers
                // dispose the image and draw again after this returns.
                DrawReportUsage();
            }
        }

        /// <summary>
        /// Start of the first used slot as a clock time: slot id × IdleTimeSecs + day start. For
        /// example, slot 120 with 60 s slots and an 08:00 start gives 7200 + 28800 = 36000 s, shown
        /// as 10:00:00.
        /// </summary>
        private String GetUsageStartTime()
        {
            decimal dIdleTime = (decimal)frmMain.Instance.IdleTimeSecs;

            decimal dTimeId = (decimal)StartTimeId;

            decimal dTimeSeconds = dTimeId * dIdleTime;

            int iDayStartSeconds = ComputerUsageTracker.Properties.Settings.Default.DayStartHours * 60 * 60 + ComputerUsageTracker.Properties.Settings.Default.DayStartMins * 60;

            decimal dValue = dTimeSeconds + iDayStartSeconds;
            return UsageToString((int)dValue);

        }
        /// <summary>
        /// Same formula with EndTimeId, so it shows when the last used slot begins, not when it
        /// ends.
        /// </summary>
        private String GetUsageEndTime()
        {
            decimal dIdleTime = (decimal)frmMain.Instance.IdleTimeSecs;

            decimal dTimeId = (decimal)EndTimeId;

            decimal dTimeSeconds = dTimeId * dIdleTime;

            int iDayStartSeconds = ComputerUsageTracker.Properties.Settings.Default.DayStartHours * 60 *60 + ComputerUsageTracker.Properties.Settings.Default.DayStartMins * 60;

            decimal dValue = dTimeSeconds + iDayStartSeconds;
            return UsageToString((int)dValue);

        }
        /// <summary>
        /// Formats seconds as HH:MM:SS, with a leading day count once the value reaches a day. For
        /// example, 90061 gives 1:01:01:01.
        /// </summary>
        private String UsageToString(int usage)
        {
            TimeSpan t = new TimeSpan(0, 0, usage);
            if (t.Days == 0)
            {
                return t.Hours.ToString("D2") + ":" + t.Minutes.ToString("D2") + ":" + t.Seconds.ToString("D2");
            }
            else
            {
                return t.Days.ToString() + ":" + t.Hours.ToString("D2") + ":" + t.Minutes.ToString("D2") + ":" + t.Seconds.ToString("D2");
            }
        }
        /// <summary>
        /// Paints the whole report into a new bitmap sized to the panel width: hour labels, a
        /// start/end line, a total usage row and one row per app with ForestGreen marks for its
        /// slots. It also refills PixelTimes for the tooltip.
        /// </summary>
        private void DrawReportUsage()
        {
            // Returns while an image exists; callers dispose and clear pic.Image first to force a
            // redraw.
            if (pic.Image != null)
                return;

            pic.Image = null;
            PixelTimes.Clear();
            pic.Width = flowLayoutPanel1.Width - 32;
            pic.Height = 100;
            pic.SizeMode = PictureBoxSizeMode.Normal;
            if (pic.Parent != flowLayoutPanel1)
            {
                flowLayoutPanel1.Controls.Add(pic);
            }

            int ROW_HEIGHT = 30;
            // Rows are 30 px: the start/end line at y 32, the total row at 62, and app rows from
            // 92 on; the hour labels sit above them at y 0.
            int totalHeight = ROW_HEIGHT * (appIds.Count + 1 + 1 + 1);
            if (totalHeight == 0)
            {
                totalHeight = this.Height;
            }

            int height = totalHeight;
            pic.Height = height;
            Bitmap bmp = new Bitmap(pic.Width, height);
            int width = pic.Width;


            using (Graphics gfx = Graphics.FromImage(bmp))
            {
                gfx.Clear(this.BackColor);
                // With no file, or a file without apps, only the centred no-data message is drawn.
                if (ds == null || appFilepaths.Count == 0)
                {
                    Font drawFont2 = new Font(this.Font.FontFamily, 16);
                    SizeF ss = gfx.MeasureString(TranslateHelper.Translate("No usage data was found for this Day !"), drawFont2);
                    gfx.DrawString(TranslateHelper.Translate("No usage data was found for this Day !"), drawFont2, Brushes.DarkBlue, new PointF(pic.Width / 2 - ss.Width / 2, 70));
                    drawFont2.Dispose();
                }
                else
                {
                    int MaxWidth = 0;
                    for (int i = 0; i < appFilenames.Count; i++)
                    {
                        SizeF tSize = gfx.MeasureString(appFilenames[i], this.Font);
                        if (tSize.Width > MaxWidth)
                        {
                            MaxWidth = (int)tSize.Width;
                        }
                    }
                    int hMargin = 32;
                    int vPadding = 12;

                    // A sample string's width reserves the time and percent column for every row.
                    String sTimeStr = "88:88:88 (00.00%)";
                    SizeF szMax = gfx.MeasureString(sTimeStr, this.Font);

                    int widthMax = (int)szMax.Width;

                    // Bars begin after the name column, both margins and the time column. For
                    // example, a width of 900, names 120 px wide and a time column of 110 give
                    // barsStart 274 and barsWidth 626.
                    int barsWidth = width - MaxWidth - hMargin - vPadding - widthMax;
                    int barsStart = MaxWidth + hMargin + vPadding + widthMax;

                    pStart = barsStart;
                    pWidth = barsWidth;

                    iBarStart = barsStart;
                    iBarWidth = barsWidth;

                    int vMargin = 30;
                    int currY = 32;

                    decimal TimeInDay = (decimal)(24 * 60 * 60);
                    decimal hour = 60 * 60;

                    decimal idleTime = (decimal)frmMain.Instance.IdleTimeSecs;

                    int numBars = (int)(TimeInDay / idleTime);

                    // timelineWidth is the pixel width of the timeline. A slot maps to barsStart +
                    // id × IdleTimeSecs × timelineWidth / 86400. For example, with timelineWidth
                    // 700 and 60 s slots, id 720 lands 350 px in.
                    decimal timelineWidth = bmp.Width - barsStart;
                    // Integer pixels per hour for placing the hour labels; it is truncated, so 700
                    // px gives 29 rather than 29.17.
                    int actualPerHourWidth = (int)(hour * timelineWidth / TimeInDay);



                    // One bar per slot width, but at least 1 px. For example, 60 s slots make 1440
                    // per day, and 626 / 1440 is 0, so bars are 1 px wide.
                    int actualBarWidth = Math.Max(1, barsWidth / numBars);

                    Pen dotLines = new Pen(Color.DarkGray);
                    dotLines.DashStyle = DashStyle.Dot;

                    // Eight labels, one every 3 hours, each reading DayStartHours + i followed by
                    // the start minutes.
                    for (int i = 0; i < 24; i += 3)
                    {
                        String str = (ComputerUsageTracker.Properties.Settings.Default.DayStartHours + i).ToString("D2") + ":" +
                            ComputerUsageTracker.Properties.Settings.Default.DayStartMins.ToString("D2");
                        iBarStart = barsStart;
                        gfx.DrawString(str, this.Font, Brushes.DarkBlue, (float)(barsStart + i * actualPerHourWidth), 0);
                    }
                    gfx.DrawString(TranslateHelper.Translate("Usage Start Time") + " : " + GetUsageStartTime() + " - " + TranslateHelper.Translate("Usage End Time") + " : " + GetUsageEndTime(), this.Font, Brushes.DarkBlue, new PointF(hMargin, currY + 4));

                    currY += vMargin;
                    gfx.DrawString(TranslateHelper.Translate("Total Usage"), this.Font, Brushes.DarkBlue, new PointF(hMargin, currY + 4));
                    // Total time is distinct slots × slot length. For example, 90 slots of 60 s
                    // are 5400 s, shown as 01:30:00.
                    decimal totalUsageSeconds = idleTime * appTotalUsage.Count;

                    int iTotalUsageTime = (int)totalUsageSeconds;


                    TimeSpan tspan = new TimeSpan(0, 0, 0, iTotalUsageTime);
                    // Only hours, minutes and seconds are shown.
                    String sTStr = tspan.Hours.ToString("D2") + ":" + tspan.Minutes.ToString("D2") + ":" + tspan.Seconds.ToString("D2");

                    gfx.DrawString(sTStr, this.Font, Brushes.DarkBlue, new PointF(MaxWidth + hMargin, currY + 4));
                    for (int j = 0; j < appTotalUsage.Count; j++)
                    {
                        int TimeId = appTotalUsage[j];

                        // Slot position scaled from the seconds of a day to the timeline width,
                        // measured from barsStart.
                        int iBarUsageTime = (int)(TimeId * idleTime * timelineWidth / TimeInDay);

                        gfx.FillRectangle(Brushes.ForestGreen, barsStart + iBarUsageTime, currY, actualBarWidth, 24);
                    }
                    currY += vMargin;
                    gfx.DrawLine(dotLines, hMargin, currY, width, currY);

                    // One row per app, in the sorted order: icon at the left edge, then name, then
                    // time and share, then its slot marks.
                    for (int i = 0; i < appIds.Count; i++)
                    {
                        if (appIcons[i] != null)
                        {
                            gfx.DrawImage(appIcons[i], new Rectangle(0, currY, 32, 32));
                        }
                        gfx.DrawString(appFilenames[i], this.Font, Brushes.DarkBlue, new PointF(hMargin, currY + 4));
                        decimal usageSeconds = idleTime * appTotalTimes[i];

                        int numSeconds = (int)usageSeconds;

                        // Share of the day's distinct used time. For example, 45 of 90 slots gives
                        // 50.00%; one slot can count for several apps.
                        decimal percentage = 100 * usageSeconds / totalUsageSeconds;

                        TimeSpan usageSpan = new TimeSpan(0, 0, 0, numSeconds);

                        String usageText = usageSpan.Hours.ToString("D2") + ":" + usageSpan.Minutes.ToString("D2") + ":" + usageSpan.Seconds.ToString("D2");
                        usageText += " ( " + percentage.ToString("#0.00") + "% )";
                        gfx.DrawString(usageText, this.Font, Brushes.DarkBlue, new PointF(MaxWidth + hMargin, currY + 4));
                        for (int k = 0; k < appTimes[i].Count; k++)
                        {
                            int TimeId = appTimes[i][k];
                            decimal slotSeconds = TimeId * idleTime;
                            int iBarUsageTime = (int)(slotSeconds * timelineWidth / TimeInDay);

                            // The first slot that lands on a pixel keeps that key; when slots are
                            // narrower than a pixel, later ones at the same x are not stored.
                            if (!PixelTimes.ContainsKey(barsStart + iBarUsageTime))
                            {
                                PixelTimes.Add(barsStart + iBarUsageTime, slotSeconds);
                            }
                            gfx.FillRectangle(Brushes.ForestGreen, barsStart + iBarUsageTime, currY, actualBarWidth, 24);

                        }
                        currY += vMargin;
                        gfx.DrawLine(dotLines, hMargin, currY, width, currY);
                    }

                    // Dotted lines frame the timeline from the top of the total row down to the
                    // last row.
                    gfx.DrawLine(dotLines, barsStart, 32 + vMargin, barsStart, currY);
                    gfx.DrawLine(dotLines, width - 1, 32 + vMargin, width - 1, currY);

                    dotLines.Dispose();

                    iBarWidth = bmp.Width - iBarStart;
                }
            }

            // The form keeps this bitmap until a handler disposes it before the next redraw.
            pic.Image = bmp;


        }

        /// <summary>
        /// The image is rebuilt at the new panel width, and the picker and title are centred again;
        /// this is skipped while the form is minimized.
        /// </summary>
        private void frmAppsReport_Resize(object sender, EventArgs e)
        {
            if (WindowState != FormWindowState.Minimized)
            {
                if (pic.Image != null) pic.Image.Dispose();
                pic.Image = null;
                DrawReportUsage();
                dpReport.Left = this.Width / 2 - dpReport.Width / 2;
                lblTitle.Left = this.Width / 2 - lblTitle.Width / 2;
            }
        }

        /// <summary>
        /// Shows the next day. InLoading stops the picker's change, made inside GetReportUsage,
        /// from reloading a second time.
        /// </summary>
        private void btnNext_Click(object sender, EventArgs e)
        {
            try
            {
                InLoading = true;
                ReportDay = ReportDay.AddDays(1);
                GetReportUsage(false, ReportDay, UserDomainName, MachineName, UserName);
                if (pic.Image != null) pic.Image.Dispose();
                pic.Image = null;
                DrawReportUsage();
            }
            finally
            {
                InLoading = false;
            }
        }

        /// <summary>
        /// Shows the previous day, as btnNext_Click does, but redraws after InLoading is cleared.
        /// </summary>
        private void btnPrevious_Click(object sender, EventArgs e)
        {
            try
            {
                InLoading = true;
                ReportDay = ReportDay.AddDays(-1);
                GetReportUsage(false, ReportDay, UserDomainName, MachineName, UserName);
                if (pic.Image != null) pic.Image.Dispose();
                pic.Image = null;
            }
            finally
            {
                InLoading = false;
            }
            DrawReportUsage();
        }

        /// <summary>
        /// Loads the day chosen in the picker, unless code is changing the picker while InLoading
        /// is set.
        /// </summary>
        private void dpReport_ValueChanged(object sender, EventArgs e)
        {
            if (InLoading)
                return;

            InLoading = true;
            // Keeps the picked date and sets the time to the configured day start.
            ReportDay = new DateTime(dpReport.Value.Year, dpReport.Value.Month, dpReport.Value.Day, ComputerUsageTracker.Properties.Settings.Default.DayStartHours, ComputerUsageTracker.Properties.Settings.Default.DayStartMins, 0);
            GetReportUsage(false, ReportDay, UserDomainName, MachineName, UserName);
            if (pic.Image != null) pic.Image.Dispose();
            pic.Image = null;
            DrawReportUsage();
            InLoading = false;
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            Close();
        }


        /// <summary>
        /// Saves the CSV rows of the day shown, after the user picks a file.
        /// </summary>
        private void btnExportCSV_Click(object sender, EventArgs e)
        {
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Filter = "CSV Files (*.csv)|*.csv";

            // The default name is the title text, then the picker date as year-month-day.
            dlg.FileName = lblTitle.Text + " " + dpReport.Value.Year.ToString("D4") + "-" + dpReport.Value.Month.ToString("D2") + "-" + dpReport.Value.Day.ToString("D2") + ".csv";
            if(dlg.ShowDialog()== DialogResult.OK)
            {
                // Writes the CSV rows of the day shown, with no header row.
                System.IO.File.WriteAllText(dlg.FileName, csvStrDetails);
            }

        }

        /// <summary>
        /// Passes the same CSV text to ExportToExcelHelper, which writes the chosen .xlsx file.
        /// </summary>
        private void btnExportExcel_Click(object sender, EventArgs e)
        {
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Filter = "Excel Files (*.xlsx)|*.xlsx";

            dlg.FileName = lblTitle.Text + " " + dpReport.Value.Year.ToString("D4") + "-" + dpReport.Value.Month.ToString("D2") + "-" + dpReport.Value.Day.ToString("D2") + ".xlsx";
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                ExportToExcelHelper.ExportToExcel(dlg.FileName, csvStrDetails);
            }

        }

        /// <summary>
        /// Reloads the day from its file so that GetReportUsage applies the newly chosen order,
        /// then redraws. It is skipped while InLoading is set, such as during the form's load.
        /// </summary>
        private void cmbSort_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (InLoading)
                return;

            try
            {
                InLoading = true;
                GetReportUsage(false, ReportDay, UserDomainName, MachineName, UserName);
                if (pic.Image != null) pic.Image.Dispose();
                pic.Image = null;
                DrawReportUsage();
            }
            finally
            {
                InLoading = false;
            }
        }
    }
}
