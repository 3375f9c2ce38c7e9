namespace ComputerUsageTracker
{
    partial class frmReport
    {
        /// <summary>
        /// Designerin tarvitsema muuttuja.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up that resources is being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmReport));
            this.label1 = new System.Windows.Forms.Label();
            this.btnClose = new System.Windows.Forms.Button();
            this.pic = new System.Windows.Forms.PictureBox();
            this.btnNext = new System.Windows.Forms.Button();
            this.btnPrevious = new System.Windows.Forms.Button();
            this.dpReport = new System.Windows.Forms.DateTimePicker();
            this.label2 = new System.Windows.Forms.Label();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.label3 = new System.Windows.Forms.Label();
            this.lblReportDay = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.txtComments = new System.Windows.Forms.RichTextBox();
            this.lblUsage = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.lblWeekUsage = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.lblMonthUsage = new System.Windows.Forms.Label();
            this.label10 = new System.Windows.Forms.Label();
            this.btnApplicationUsage = new System.Windows.Forms.Button();
            this.niceLine1 = new ComputerUsageTracker.NiceLine();
            ((System.ComponentModel.ISupportInitialize)(this.pic)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.BackColor = System.Drawing.Color.Transparent;
            this.label1.ForeColor = System.Drawing.Color.DarkBlue;
            this.label1.Name = "label1";
            // 
            // btnClose
            // 
            resources.ApplyResources(this.btnClose, "btnClose");
            this.btnClose.Image = global::ComputerUsageTracker.Properties.Resources.exit;
            this.btnClose.Name = "btnClose";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // pic
            // 
            resources.ApplyResources(this.pic, "pic");
            this.pic.Name = "pic";
            this.pic.TabStop = false;
            this.pic.MouseClick += new System.Windows.Forms.MouseEventHandler(this.pic_MouseClick);
            this.pic.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.pic_MouseDoubleClick);
            this.pic.MouseMove += new System.Windows.Forms.MouseEventHandler(this.pic_MouseMove);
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
            // btnPrevious
            // 
            this.btnPrevious.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnPrevious.Image = global::ComputerUsageTracker.Properties.Resources.arrow_left_blue1;
            resources.ApplyResources(this.btnPrevious, "btnPrevious");
            this.btnPrevious.Name = "btnPrevious";
            this.btnPrevious.UseVisualStyleBackColor = true;
            this.btnPrevious.Click += new System.EventHandler(this.btnPrevious_Click);
            // 
            // dpReport
            // 
            resources.ApplyResources(this.dpReport, "dpReport");
            this.dpReport.Name = "dpReport";
            this.dpReport.ValueChanged += new System.EventHandler(this.dpReport_ValueChanged);
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.BackColor = System.Drawing.Color.Transparent;
            this.label2.ForeColor = System.Drawing.Color.DarkBlue;
            this.label2.Name = "label2";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.BackColor = System.Drawing.Color.Transparent;
            this.label3.ForeColor = System.Drawing.Color.DarkBlue;
            this.label3.Name = "label3";
            // 
            // lblReportDay
            // 
            resources.ApplyResources(this.lblReportDay, "lblReportDay");
            this.lblReportDay.BackColor = System.Drawing.Color.Transparent;
            this.lblReportDay.ForeColor = System.Drawing.Color.DarkBlue;
            this.lblReportDay.Name = "lblReportDay";
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.BackColor = System.Drawing.Color.Transparent;
            this.label6.ForeColor = System.Drawing.Color.DarkBlue;
            this.label6.Name = "label6";
            // 
            // txtComments
            // 
            resources.ApplyResources(this.txtComments, "txtComments");
            this.txtComments.Name = "txtComments";
            this.txtComments.TextChanged += new System.EventHandler(this.txtComments_TextChanged);
            // 
            // lblUsage
            // 
            resources.ApplyResources(this.lblUsage, "lblUsage");
            this.lblUsage.BackColor = System.Drawing.Color.Transparent;
            this.lblUsage.ForeColor = System.Drawing.Color.DarkBlue;
            this.lblUsage.Name = "lblUsage";
            // 
            // label7
            // 
            resources.ApplyResources(this.label7, "label7");
            this.label7.BackColor = System.Drawing.Color.Transparent;
            this.label7.ForeColor = System.Drawing.Color.DarkBlue;
            this.label7.Name = "label7";
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.BackColor = System.Drawing.Color.Transparent;
            this.label4.ForeColor = System.Drawing.Color.DimGray;
            this.label4.Name = "label4";
            // 
            // lblWeekUsage
            // 
            resources.ApplyResources(this.lblWeekUsage, "lblWeekUsage");
            this.lblWeekUsage.BackColor = System.Drawing.Color.Transparent;
            this.lblWeekUsage.ForeColor = System.Drawing.Color.DarkBlue;
            this.lblWeekUsage.Name = "lblWeekUsage";
            // 
            // label8
            // 
            resources.ApplyResources(this.label8, "label8");
            this.label8.BackColor = System.Drawing.Color.Transparent;
            this.label8.ForeColor = System.Drawing.Color.DarkBlue;
            this.label8.Name = "label8";
            // 
            // lblMonthUsage
            // 
            resources.ApplyResources(this.lblMonthUsage, "lblMonthUsage");
            this.lblMonthUsage.BackColor = System.Drawing.Color.Transparent;
            this.lblMonthUsage.ForeColor = System.Drawing.Color.DarkBlue;
            this.lblMonthUsage.Name = "lblMonthUsage";
            // 
            // label10
            // 
            resources.ApplyResources(this.label10, "label10");
            this.label10.BackColor = System.Drawing.Color.Transparent;
            this.label10.ForeColor = System.Drawing.Color.DarkBlue;
            this.label10.Name = "label10";
            // 
            // btnApplicationUsage
            // 
            resources.ApplyResources(this.btnApplicationUsage, "btnApplicationUsage");
            this.btnApplicationUsage.Image = global::ComputerUsageTracker.Properties.Resources.window;
            this.btnApplicationUsage.Name = "btnApplicationUsage";
            this.btnApplicationUsage.UseVisualStyleBackColor = true;
            this.btnApplicationUsage.Click += new System.EventHandler(this.btnApplicationUsage_Click);
            // 
            // niceLine1
            // 
            resources.ApplyResources(this.niceLine1, "niceLine1");
            this.niceLine1.Name = "niceLine1";
            // 
            // frmReport
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.niceLine1);
            this.Controls.Add(this.btnApplicationUsage);
            this.Controls.Add(this.lblMonthUsage);
            this.Controls.Add(this.label10);
            this.Controls.Add(this.lblWeekUsage);
            this.Controls.Add(this.label8);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.lblUsage);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.txtComments);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.lblReportDay);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.dpReport);
            this.Controls.Add(this.btnPrevious);
            this.Controls.Add(this.btnNext);
            this.Controls.Add(this.pic);
            this.Controls.Add(this.label1);
            this.Name = "frmReport";
            this.Load += new System.EventHandler(this.frmReport_Load);
            this.Resize += new System.EventHandler(this.frmReport_Resize);
            ((System.ComponentModel.ISupportInitialize)(this.pic)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button btnClose;
        private System.Windows.Forms.PictureBox pic;
        private System.Windows.Forms.Button btnNext;
        private System.Windows.Forms.Button btnPrevious;
        private System.Windows.Forms.DateTimePicker dpReport;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ToolTip toolTip1;
        public string UserDomainName = "";
        public string MachineName = "";
        public string UserName = "";
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label lblReportDay;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.RichTextBox txtComments;
        private System.Windows.Forms.Label lblUsage;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label lblWeekUsage;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label lblMonthUsage;
        private System.Windows.Forms.Label label10;
        private System.DateTime[] ReportDates = new System.DateTime[7];
        private System.Windows.Forms.Button btnApplicationUsage;
        private string[] sReportDates = new string[7];
        private int[] ReportUsage = new int[7];
        private System.TimeSpan[] ReportUsageTimeSpan = new System.TimeSpan[7];
        private System.Drawing.Rectangle[] ReportRectangles = new System.Drawing.Rectangle[7];
        private string[] ReportShortDate = new string[7];
        private int SelectedDay = -1;
        private System.DateTime FirstReportDay = System.DateTime.Now;
        private System.Xml.XmlDocument doc = null;
        private string docFilepath = "";
        private System.Xml.XmlNode commentsNode = null;
        private int WeekUsage = 0;
        private int MonthUsage = 0;
        private int MaxHours = 12;
        private NiceLine niceLine1;
    }
}
