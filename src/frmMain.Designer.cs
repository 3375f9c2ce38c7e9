namespace ComputerUsageTracker
{
    partial class frmMain
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmMain));
            this.btnUsageReport = new System.Windows.Forms.Button();
            this.btnMonthStatistics = new System.Windows.Forms.Button();
            this.btnWeekStatistics = new System.Windows.Forms.Button();
            this.btnMonthStatisticsAllUsers = new System.Windows.Forms.Button();
            this.btnWeekStatisticsAllUsers = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // btnUsageReport
            // 
            resources.ApplyResources(this.btnUsageReport, "btnUsageReport");
            this.btnUsageReport.Name = "btnUsageReport";
            this.btnUsageReport.UseVisualStyleBackColor = true;
            this.btnUsageReport.Click += new System.EventHandler(this.btnUsageReport_Click);
            // 
            // btnMonthStatistics
            // 
            resources.ApplyResources(this.btnMonthStatistics, "btnMonthStatistics");
            this.btnMonthStatistics.Name = "btnMonthStatistics";
            this.btnMonthStatistics.UseVisualStyleBackColor = true;
            this.btnMonthStatistics.Click += new System.EventHandler(this.btnMonthStatistics_Click);
            // 
            // btnWeekStatistics
            // 
            resources.ApplyResources(this.btnWeekStatistics, "btnWeekStatistics");
            this.btnWeekStatistics.Name = "btnWeekStatistics";
            this.btnWeekStatistics.UseVisualStyleBackColor = true;
            this.btnWeekStatistics.Click += new System.EventHandler(this.btnWeekStatistics_Click);
            // 
            // btnMonthStatisticsAllUsers
            // 
            resources.ApplyResources(this.btnMonthStatisticsAllUsers, "btnMonthStatisticsAllUsers");
            this.btnMonthStatisticsAllUsers.Name = "btnMonthStatisticsAllUsers";
            this.btnMonthStatisticsAllUsers.UseVisualStyleBackColor = true;
            this.btnMonthStatisticsAllUsers.Click += new System.EventHandler(this.btnMonthStatisticsAllUsers_Click);
            // 
            // btnWeekStatisticsAllUsers
            // 
            resources.ApplyResources(this.btnWeekStatisticsAllUsers, "btnWeekStatisticsAllUsers");
            this.btnWeekStatisticsAllUsers.Name = "btnWeekStatisticsAllUsers";
            this.btnWeekStatisticsAllUsers.UseVisualStyleBackColor = true;
            this.btnWeekStatisticsAllUsers.Click += new System.EventHandler(this.btnWeekStatisticsAllUsers_Click);
            // 
            // frmMain
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.btnUsageReport);
            this.Controls.Add(this.btnMonthStatistics);
            this.Controls.Add(this.btnWeekStatistics);
            this.Controls.Add(this.btnMonthStatisticsAllUsers);
            this.Controls.Add(this.btnWeekStatisticsAllUsers);
            this.Name = "frmMain";
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Button btnUsageReport;
        private System.Windows.Forms.Button btnMonthStatistics;
        private System.Windows.Forms.Button btnWeekStatistics;
        private System.Windows.Forms.Button btnMonthStatisticsAllUsers;
        private System.Windows.Forms.Button btnWeekStatisticsAllUsers;
    }
}
